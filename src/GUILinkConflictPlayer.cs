/*
 * Fills one row of an account-link conflict with a player's avatar, name, rank, stars and coins.
 * It also rebuilds the player's list of linked accounts, marking one of them.
 */
using UnityEngine;

public class GUILinkConflictPlayer : MonoBehaviour
{
    public UISprite iconSprite = null;

    public UILabel nameLabel = null;
    public UILabel rankLabel = null;
    public UILabel starCountLabel = null;
    public UILabel coinCountLabel = null;

    public GUIButton button = null;

    public GUIElementList accountList = null;

    public void Setup(OnlinePlayer player, OnlineAccount strikeoutAccount)
    {
        // Setup avatar
        Item item = ItemManager.Instance.GetItem("avatar", player.avatar);
        if(item)
        {
            // When no avatar item is found, the sprite keeps whatever it showed before.
            iconSprite.spriteName = item.iconName;
        }

        nameLabel.text      = string.IsNullOrEmpty(player.name) ? SaveGameManager.DefaultPlayerName : player.name;
        rankLabel.text      = player.rank.ToString();
        starCountLabel.text = player.stars.ToString();
        coinCountLabel.text = player.coins.ToString("N0");

        accountList.ClearElements();

        foreach(OnlinePlayer.AccountInfo accountInfo in player.accounts)
        {
            GUIElement_AccountLinkConflictAccount listItem = accountList.AddElement<GUIElement_AccountLinkConflictAccount>();
            // Only the account equal to strikeoutAccount is shown struck out.
            listItem.Setup(accountInfo.name, accountInfo.account.iconName, accountInfo.account == strikeoutAccount);
        }

        // Runs once, after every element has been added, to lay out the whole list.
        accountList.UpdateElementPositions();
    }
}
