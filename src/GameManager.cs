using UnityEngine;

/// <summary>
/// Present in the scene while the game itself runs; code that needs the running game checks for
/// its Instance.
/// </summary>
public class GameManager : Singleton<GameManager>
{
}
