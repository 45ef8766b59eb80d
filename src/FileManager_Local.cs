using System.IO;
using UnityEngine;

/// <summary>
/// Where the game keeps its files on the device: the app's persistent data folder.
/// </summary>
public class FileManager_Local
{
	public FileManager_Local()
	{
	}

	public virtual string GetFilePath(string fileName)
	{
		return Path.Combine(Application.persistentDataPath, fileName);
	}
}
