using UnityEngine;

/// <summary>
/// Manages payments.
/// </summary>
public class StoreManager_Amazon : StoreManager_None
{

    public GameObject pluginManagerPrefab;

    /// <summary>
    /// Adds only a prefab field to the no-op store.
    /// </summary>
    public StoreManager_Amazon ()
	{

	}

}
