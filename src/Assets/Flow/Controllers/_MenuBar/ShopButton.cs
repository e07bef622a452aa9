/*
 * On click, sends a shop-open request for the current player and then opens the shop.
 */
using UnityEngine;

public class ShopButton : MonoBehaviour
{
    //-------------------------------------------------------------------------
    void OnClick()
    {
        DkUtil.PlayhavenRequest_ShopOpen(GameManager.CurrentPlayer);
        BuildUIController.OpenShopClicked();
    }
}
