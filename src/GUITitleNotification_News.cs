/*
 * Title notification shown while the news screen has unread news, showing their count with group
 * separators.
 */
using UnityEngine;

public class GUITitleNotification_News : GUITitleNotification {

	public UILabel newsCountLabel;

	public override bool ShouldShow { get { 
			return GUIScreen.Get<GUIScreen_HubNews>().HasNewNews;
		} }

	protected override void OnShow()
	{
		newsCountLabel.text = GUIScreen.Get<GUIScreen_HubNews>().NewNewsCount.ToString("N0");
	}
	
	protected override void OnButtonClicked() {
	}
}
