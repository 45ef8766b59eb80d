using UnityEngine;

/// <summary>
/// The social manager for builds without a social platform: it does nothing.
/// </summary>
public class SocialManager_None : MonoBehaviour
{
}
