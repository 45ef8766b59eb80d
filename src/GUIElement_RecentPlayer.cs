/*
 * Holds a name label and a button, with no logic of its own.
 */
using UnityEngine;
using Ext;

public class GUIElement_RecentPlayer : GUIElement_Base
{
    public UILabel nameLabel;
    public GUIButton button;
}
