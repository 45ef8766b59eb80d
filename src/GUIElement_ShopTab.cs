/*
 * Exposes a write-only IsSelected that just forwards to its button's selection state.
 */
using UnityEngine;

public class GUIElement_ShopTab : GUIElement_Base
{
    public UISprite iconSprite;
    public GUIButton button;

    public bool IsSelected
    {
        set
        {
            button.IsSelected = value;
        }
    }
}
