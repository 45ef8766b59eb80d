/// <summary>
/// The rider after a threat has caught it: it takes no input and is carried off by the threat.
/// </summary>
public class Player_Dead : Player
{
	protected override void Awake()
	{
		base.Awake();

		IsDead = true;
	}
}
