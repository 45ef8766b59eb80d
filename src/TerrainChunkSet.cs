using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chunks a location's ground is built from: chunkCount random chunks of this set in a row, then one
/// of the next sets (or this one again when there is none).
/// </summary>
public class TerrainChunkSet : ScriptableObject
{
	public List<TerrainChunk> chunks = new List<TerrainChunk>();
	public List<TerrainChunkSet> nextChunkSets = new List<TerrainChunkSet>();
	public int chunkCount = 3;
}
