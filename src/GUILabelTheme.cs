using UnityEngine;

/// <summary>
/// A label look shared by several labels (e.g. a button's label in each state).
/// </summary>
public class GUILabelTheme : ScriptableObject
{
	public Color color = Color.white;
	public UILabel.Effect effectStyle = UILabel.Effect.None;
	public Color effectColor = Color.black;
}
