using System;
using UnityEngine;

/// <summary>
/// A model asset: the mesh prefab a ModelRenderer shows, and the voice lines it speaks.
/// </summary>
public class Model : ScriptableObject
{
	[Serializable]
	public class VOSounds
	{
		public VOEvent voEvent;
		public Sound[] sounds;
		/// <summary>
		/// Chance of speaking when the event is sent without ignoreChance.
		/// </summary>
		public float chance = 1f;
	}

	public ModelMesh meshPrefab;
	public VOSounds[] voSounds;
}
