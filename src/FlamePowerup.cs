/// <summary>
/// Sets the rider alight as the combo grows: each level needs a longer combo.
/// </summary>
public class FlamePowerup : Powerup
{
	public enum Level
	{
		None,
		Small,
		Medium,
		Large
	}

	public int[] comboForLevel = new int[] { 5, 10, 20 };

	public Level IgnitionLevel
	{
		get
		{
			int combo = Singleton<StuntManager>.Instance.Combo;
			Level level = Level.None;
			for (int i = 0; i < comboForLevel.Length; i++)
			{
				if (combo >= comboForLevel[i])
				{
					level = (Level)(i + 1);
				}
			}
			return level;
		}
	}
}
