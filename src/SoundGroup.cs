/// <summary>
/// Channel a sound plays on; each group has its own source and volume.
/// </summary>
public enum SoundGroup
{
	World,
	UI,
	VO,
}
