using System;

/// <summary>
/// One line said by the commentator: a localisation term, how long it stays up, and an optional
/// voice sound.
/// </summary>
[Serializable]
public class CommentMessage
{
	public string term;
	public float duration = 3f;
	public Sound sound;
}
