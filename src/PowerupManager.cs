using System;

/// <summary>
/// The versus match's power-ups by name, and the news of one used on a player.
/// </summary>
public class PowerupManager : Singleton<PowerupManager>
{
	public Powerup[] powerups;

	public Action<int, Powerup> ClientPowerupUsed;

	public Powerup FindPowerup(string powerupName)
	{
		foreach (Powerup powerup in powerups)
		{
			if (powerup.name == powerupName)
			{
				return powerup;
			}
		}
		return null;
	}

	/// <summary>
	/// Called when the blackboard reports a power-up used on the target player.
	/// </summary>
	public void HandleClientPowerupUsed(int targetPlayerUID, string powerupName)
	{
		Powerup powerup = FindPowerup(powerupName);
		if (powerup && ClientPowerupUsed != null)
		{
			ClientPowerupUsed(targetPlayerUID, powerup);
		}
	}
}
