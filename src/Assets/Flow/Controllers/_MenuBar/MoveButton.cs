/*
 * Menu-bar button behaviour whose OnClick handler has an empty body.
 */
using UnityEngine;

public class MoveButton : MonoBehaviour
{
    //-------------------------------------------------------------------------
    void OnClick()
    {
    }
}
