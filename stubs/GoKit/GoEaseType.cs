// Stand-in for GoKit's GoEaseType: the ease curves the game names. The *Ease* names are the
// game's spellings of the same curves.

public enum GoEaseType
{
	Linear,
	Linear50,
	SineInOut,
	QuadIn,
	QuadOut,
	QuadInOut,
	CubicIn,
	CubicOut,
	CubicInOut,
	QuartOut,
	QuintIn,
	QuintOut,
	BackIn,
	BackOut,
	BounceOut,
	Punch,
	ElasticPunch,

	BackEaseIn = BackIn,
	BackEaseOut = BackOut,
	QuadEaseOut = QuadOut,
}
