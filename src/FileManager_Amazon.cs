using UnityEngine;

/// <summary>
/// Manages file.
/// </summary>
public class FileManager_Amazon : FileManager_Local
{
	/// <summary>
	/// Adds nothing to the local file manager.
	/// </summary>
	public FileManager_Amazon ()
	{

	}

}
