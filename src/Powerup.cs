using UnityEngine;

/// <summary>
/// A power-up of the versus match: picked up by one player, used on another.
/// </summary>
public class Powerup : MonoBehaviour
{
	public string displayName;
	public string iconName;
}
