/*
 * On enable, shows the logged-in player's id through a localized term, or blanks the label when
 * not logged in.
 */
using UnityEngine;

public class GUIPlayerIdLabel : MonoBehaviour
{
    public UILabel label   = null;
    public string  text    = "SETTINGS_PLAYER";

    void OnEnable()
    {
        if (OnlineManager.Instance && OnlineManager.Instance.IsLoggedIn)
        {
            GUIUtils.SetTerm(label, text, OnlineManager.Instance.LastPlayerId);
        }
        else
        {
            label.text = string.Empty;
        }
    }
}
