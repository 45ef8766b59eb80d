using UnityEngine;

/// <summary>
/// Base of the scene's managers. Instance is the most recently woken one of T, and is cleared
/// again when that one is destroyed. T may be abstract: the subclass in the scene answers for it.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	public static T Instance { get; private set; }

	protected virtual void Awake()
	{
		Instance = this as T;
	}

	protected virtual void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
