/*
 * Holds an icon, a label, and the themes and sprite names for positive and negative states, with
 * no logic.
 */
using UnityEngine;
using Ext;

public class GUIElement_ShopItemStat : GUIElement_Base
{
    public UISprite iconSprite;
    public UILabel descriptionLabel;
    public GUILabelTheme positiveLabelTheme;
    public GUILabelTheme negativeLabelTheme;
    
    public string positiveIconSpriteName = "gui_icon_tick";
    public string negativeIconSpriteName = "gui_icon_cross";
}
