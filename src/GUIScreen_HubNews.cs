/*
 * Lists online news items in a scrolling list, loads them when the screen opens and refreshes it
 * when the online manager raises its loaded event. OnOpened shows the loading transition,
 * subscribes OnNewsItemsLoaded and requests a load, and OnClosing unsubscribes. On success
 * UpdateNewsItems reuses or adds one element per item by Id, marks each item viewed, drops
 * elements whose item is gone or invalid, and sorts the elements into the manager's order. On
 * failure it hides the list and shows a translated error message.
 */
using UnityEngine;

public class GUIScreen_HubNews : GUIScreen
{
	[Header("News")]
	public string titleText = "News";
	public GUITransition newsTransition;
	public GUIElementList newsItemList;
	public UIScrollView scrollView;

	[Header("Loading/Error Information")]
	public GUITransition loadingTransition;
	public GUITransition errorTransition;
	public UILabel errorReasonLabel;
	public string errorLabelText = "ERROR_CODE";
	public GUITransition noNewsTransition;

	public bool HasNewNews
	{
		get
		{
			return NewNewsCount > 0;
		}
	}

	/// <summary>
	/// Counts items in the manager's list whose Viewed flag is false, and HasNewNews is true when
	/// that count is above zero.
	/// </summary>
	public int NewNewsCount
	{
		get
		{
			int count = 0;

			foreach (OnlineNewsItem newsItem in OnlineManager.Instance.NewsItems)
			{
				if (!newsItem.Viewed)
					++count;
			}

			return count;
		}
	}

	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		return GUIScreen.Get<GUIScreen_HubSettings>().UpdateCameraTarget(deltaTime, elapsedTime, initialTarget, ref currentTarget);
	}

	public override bool OnBack()
	{
		return GUIScreenManager.PopScreen();
	}

	public override void OnOpening()
	{
		base.OnOpening();
		GUIPiece.Get<GUIPiece_HubScreenTitle>().SetTitleText(titleText);
	}

	public override void OnOpened()
	{
		base.OnOpened();
		AnalyticsManager.SendEvent("open_news");
		loadingTransition.Show();
		// The handler is subscribed before LoadNews is called, so a load that raises the event
		// before returning still reaches this screen.
		OnlineManager.Instance.NewsItemsLoaded += OnNewsItemsLoaded;
		OnlineManager.Instance.LoadNews(true);
	}

	public override void OnClosing()
	{
		base.OnClosing();
		GUIPiece.Get<GUIPiece_HubCoinCount>().Hide();
		// This pairs with the subscription in OnOpened. Without it, each reopening would add
		// another handler and UpdateNewsItems would run once per subscription.
		OnlineManager.Instance.NewsItemsLoaded -= OnNewsItemsLoaded;
	}

	private void UpdateNewsItems(OnlineClient.Result result)
	{
		loadingTransition.SnapHide();

		if (result == OnlineClient.Result.OK)
		{
			errorTransition.Hide();
			var newsItems = OnlineManager.Instance.NewsItems;

			foreach (OnlineNewsItem newsItem in newsItems)
			{
				// Matching by Id lets a reload reuse an existing element instead of adding a
				// duplicate, and Setup refreshes its contents.
				var guiNewsItem = newsItemList.FindElement<GUIElement_HubNewsItem>(n => n.NewsItem.Id == newsItem.Id);
				if (!guiNewsItem)
				{
					guiNewsItem = newsItemList.AddElement<GUIElement_HubNewsItem>();
				}
				guiNewsItem.Setup(newsItem);
				newsItem.MarkViewed();
			}

			// Invalid items still get an element in the loop above. This pass then removes them,
			// along with elements whose Id is no longer in the manager's list.
			newsItemList.RemoveAllElements<GUIElement_HubNewsItem>(CheckIfInvalid);
			// Sorts by each element's index in the manager's list. With the list A, B, C and the
			// elements C, A, the indexes are 2 and 0, so the result is A, C.
			newsItemList.SortElements<GUIElement_HubNewsItem>((a, b) => newsItems.FindIndex(n => n.Id == a.NewsItem.Id).CompareTo(newsItems.FindIndex(m => m.Id == b.NewsItem.Id)));
			newsItemList.UpdateElementPositions();

			if (newsItems.Count > 0)
			{
				// This is read before Show so the scroll position resets only when the list was
				// hidden, which keeps the user's position across refreshes.
				bool hidden = !newsTransition.IsShowing;
				newsTransition.Show();
				noNewsTransition.SnapHide();

				if (hidden)
					scrollView.ResetPosition();
			}
			else
			{
				noNewsTransition.Show();
				newsTransition.SnapHide();
			}
		}
		else
		{
			newsTransition.SnapHide();
			noNewsTransition.SnapHide();
			errorTransition.Show();
			string errorMessage = OnlineClient.GetDisplayErrorMessage(result);
			string translatedErrorMessage = GUIUtils.GetTermTranslation(errorMessage);
			GUIUtils.SetTerm(errorReasonLabel, errorLabelText, translatedErrorMessage);
		}
	}

	private bool CheckIfInvalid(GUIElement_HubNewsItem guiNewsItem)
	{
		OnlineNewsItem onlineNewsItem = OnlineManager.Instance.NewsItems.Find(n => n.Id == guiNewsItem.NewsItem.Id);

		if (onlineNewsItem == null)
			return true;

		return !onlineNewsItem.IsValid;
	}

	private void OnNewsItemsLoaded(OnlineClient.Result result)
	{
		// Results that arrive while the screen's object is inactive are ignored.
		if (gameObject.activeInHierarchy)
		{
			UpdateNewsItems(result);

			if (newsTransition.IsShowing && scrollView.gameObject.activeInHierarchy)
			{
				scrollView.RestrictWithinBounds(true);
			}
		}
	}
}
