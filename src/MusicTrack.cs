using System;

/// <summary>
/// A music track a location can play; its bundles hold the music.
/// </summary>
[Serializable]
public class MusicTrack
{
	public string displayName;
	public Bundle[] bundles;
}
