using System;
using UnityEngine;

/// <summary>
/// A location's in-run camera: framings for ground and air, near and far from the threat, at the
/// start of the run, on the threat and while loading, and how the height above the terrain ahead
/// is sampled.
/// </summary>
[Serializable]
public class CameraSettings
{
	[Header("Threat distance")]
	public float threatCloseDistance = 10f;
	public float threatFarDistance = 30f;
	public float threatDistanceFilter = 2f;

	[Header("Framing")]
	public CameraTargetSettings groundThreatClose = new CameraTargetSettings();
	public CameraTargetSettings groundThreatFar = new CameraTargetSettings();
	public CameraTargetSettings airThreatClose = new CameraTargetSettings();
	public CameraTargetSettings airThreatFar = new CameraTargetSettings();
	public CameraTargetSettings groundIntro = new CameraTargetSettings();
	public CameraTargetSettings airIntro = new CameraTargetSettings();
	public CameraTargetSettings threat = new CameraTargetSettings();
	public CameraTargetSettings loading = new CameraTargetSettings();

	/// <summary>
	/// The intro framing is blended in fully at distance 0 and gone by max.
	/// </summary>
	public FloatRange introDistanceTransition = new FloatRange(0f, 50f);

	[Header("Terrain height")]
	public float terrainHeightMin = 2f;
	public float terrainHeightMax = 20f;
	public LayerMask terrainHeightLayerMask;
	public float heightAboveFloorFilter = 2f;

	[Header("Look ahead")]
	public int lookAheadSamples = 10;
	public float lookAheadTime = 1f;
	public float lookAheadCollisionRadius = 0.5f;
	public float lookAheadHeightStartRatio = 0.5f;
}
