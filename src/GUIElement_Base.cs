using UnityEngine;

/// <summary>
/// Base of the elements that a GUIElementList creates from its prefab and lays out.
/// </summary>
public class GUIElement_Base : MonoBehaviour
{
}
