using UnityEngine;

/// <summary>
/// Base for platform statistics (counted events); Load and Unload guard against doing their work
/// twice, as OnlineAchievement's do.
/// </summary>
public abstract class OnlineStatistic : MonoBehaviour
{
	public System.Action<OnlineStatistic, int> Incremented;

	private bool m_isLoaded;

	public string Id
	{
		get;
		set;
	}

	public OnlineAccount Account
	{
		get;
		set;
	}

	public void Load()
	{
		if (!m_isLoaded)
		{
			m_isLoaded = true;
			DoLoad();
		}
	}

	public void Unload()
	{
		if (m_isLoaded)
		{
			m_isLoaded = false;
			DoUnload();
		}
	}

	public abstract void DoLoad();
	public abstract void DoUnload();
}
