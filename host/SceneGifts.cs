// The scene's data for the rating prompt, news, support and notifications: the store page, the push sender id,
// the support categories with the text box's change handler, the news error text and the link buttons of a
// news item.
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		/// <summary>
		/// A new process starts with no ad managers, ad state or queued deep links of the world before (tests run
		/// several worlds in one process): their static lists are emptied, the rest cleared, and the ads get the
		/// config they start with.
		/// </summary>
		private static void ClearGiftStatics()
		{
			foreach (System.Type type in new System.Type[] { typeof(AdManager), typeof(NotificationManager) })
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
				{
					if (field.GetValue(null) is IList)
					{
						((IList)field.GetValue(null)).Clear();
					}
					else if (!field.IsLiteral)
					{
						field.SetValue(null, null);
					}
				}
			}
			AdManager.SetConfig(new OnlineAdsConfig());
		}

		private static void FinishGifts(GameObject managers, GameObject gui)
		{
			managers.GetComponentInChildren<StoreManager>().storeUrl = "market://details?id=game";
			managers.GetComponentInChildren<NotificationManager_Android>().projectNumber = "100000000001";

			GUIScreen_HubSupport support = gui.GetComponentInChildren<GUIScreen_HubSupport>(true);
			support.categories = new GUIScreen_HubSupport.Category[]
			{
				new GUIScreen_HubSupport.Category { name = "general", text = "SUPPORT_CATEGORY_GENERAL" },
				new GUIScreen_HubSupport.Category { name = "purchase", text = "SUPPORT_CATEGORY_PURCHASE" },
			};
			support.bodyInput.onChange.Add(new EventDelegate(support, "OnBodyChanged"));

			// No language source ships (a term shows as itself), so the error term carries the reason's place.
			GUIScreen_HubNews news = gui.GetComponentInChildren<GUIScreen_HubNews>(true);
			news.errorLabelText = "ERROR_CODE {0}";
			GameObject newsItem = news.newsItemList.elementPrefab;
			newsItem.GetComponent<GUIElement_HubNewsItem>().linkButtons = new GUIButton[] { Add<GUIButton>("linkButton1", newsItem), Add<GUIButton>("linkButton2", newsItem) };
		}
	}
}
