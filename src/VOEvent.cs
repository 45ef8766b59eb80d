/// <summary>
/// Voice-over events a model can be asked to speak.
/// </summary>
public enum VOEvent
{
	Select,
}
