using System;
using UnityEngine;

/// <summary>
/// Something a starting mount puts on its rider: a prefab placed on a node of the rider's model.
/// </summary>
[Serializable]
public class Attachment
{
	public string nodeName;
	public GameObject prefab;

	/// <summary>
	/// Places a copy on the node, or on the player itself when the node is not found.
	/// </summary>
	public GameObject Attach(Player player)
	{
		Transform node = null;
		if (player.Actor && player.Actor.model)
		{
			node = player.Actor.model.FindNode(nodeName);
		}
		return TransformUtils.Instantiate(prefab, node ? node : player.transform, true, true);
	}
}
