using UnityEngine;

/// <summary>
/// The sky, drawn by its own camera behind the world; the sky camera turns with the main camera.
/// </summary>
public class SkyDome : MonoBehaviour
{
	public static SkyDome Instance;

	public Camera skyCamera;

	//--- MonoBehaviour ---
	private void Awake()
	{
		Instance = this;
	}

	private void LateUpdate()
	{
		if (MainCamera.Instance && skyCamera)
		{
			skyCamera.transform.rotation = MainCamera.Instance.transform.rotation;
		}
	}
}
