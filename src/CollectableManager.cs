using System;

/// <summary>
/// The pick-ups of a run. Coins go to the mission; a collectable that needs a server config flag
/// spawns only while the flag is on.
/// </summary>
public class CollectableManager : Singleton<CollectableManager>
{
	[Serializable]
	public class Collectable
	{
		public string name;
		public string configFlag;
		[NonSerialized]
		public bool canSpawn = true;
	}

	public Collectable[] collectables;

	public void RefreshCanSpawnStates()
	{
		foreach (Collectable collectable in collectables)
		{
			collectable.canSpawn = string.IsNullOrEmpty(collectable.configFlag) || OnlineManager.Instance.GetConfigFlag(collectable.configFlag);
		}
	}

	public bool CanSpawn(string collectableName)
	{
		foreach (Collectable collectable in collectables)
		{
			if (collectable.name == collectableName)
			{
				return collectable.canSpawn;
			}
		}
		return true;
	}

	public void CollectCoins(int count)
	{
		if (Mission.Instance)
		{
			Mission.Instance.IncrementCoinCount(count);
		}
	}
}
