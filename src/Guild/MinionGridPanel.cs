using UnityEngine;

// The scrolling panel of a creature grid and the grid laying out its buttons.
public class MinionGridPanel : MonoBehaviour
{
    public UIGrid Grid;
}
