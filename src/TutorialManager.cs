using System;
using System.Collections.Generic;

/// <summary>
/// The tutorial page sets. A set shows once the rank reaches its minRank and is kept as viewed in
/// the save game; a set whose maxRank the player has passed unseen is counted as skipped.
/// </summary>
public class TutorialManager : Singleton<TutorialManager>
{
	private const int Viewed = 1;
	private const int Skipped = 2;

	[Serializable]
	public class Page
	{
		public string textureName;
		public string description;
		public TutorialButtonAction buttonAction;
		public string buttonText;
		public CommentMessage[] commentMessages;
	}

	[Serializable]
	public class PageSet
	{
		public string name;
		public int minRank;
		/// <summary>
		/// Past this rank an unseen set is skipped; 0 keeps it.
		/// </summary>
		public int maxRank;
		public Page[] pages;
	}

	public PageSet[] pageSets;

	private static string GetKey(PageSet pageSet)
	{
		return "tutorial_" + pageSet.name;
	}

	private bool IsViewed(PageSet pageSet)
	{
		return SaveGameManager.GetProperty(GetKey(pageSet)) != 0;
	}

	private bool IsReached(PageSet pageSet)
	{
		return Singleton<RankManager>.Instance.CurrentRank >= pageSet.minRank;
	}

	public bool HasUnviewedPageSets()
	{
		return GetPageSetsToShow().Count > 0;
	}

	public List<PageSet> GetPageSetsToShow()
	{
		return new List<PageSet>(pageSets).FindAll(p => IsReached(p) && !IsViewed(p));
	}

	public List<PageSet> GetViewedPageSets()
	{
		return new List<PageSet>(pageSets).FindAll(p => IsViewed(p));
	}

	public void MarkPageSetViewed(PageSet pageSet)
	{
		SaveGameManager.SetProperty(GetKey(pageSet), Viewed);
	}

	public void UpdateSkippedPageSets()
	{
		int rank = Singleton<RankManager>.Instance.CurrentRank;
		foreach (PageSet pageSet in pageSets)
		{
			if (pageSet.maxRank > 0 && rank > pageSet.maxRank && !IsViewed(pageSet))
			{
				SaveGameManager.SetProperty(GetKey(pageSet), Skipped);
			}
		}
	}
}
