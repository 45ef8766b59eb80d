/*
 * Holds spawn settings for a starting mount, its NPC and the player, and exposes the last woken
 * instance statically. On Awake it tweens its rotation in over half a second, from a 90-degree
 * turn about its up axis, with a QuintOut ease.
 */
using System.Collections.Generic;
using UnityEngine;

public class StartingMount : MonoBehaviour
{
	public static StartingMount Instance;
	
	public Model model;
	public string displayName = "Penguin";
	public GameObject npc;
	public Vector2 npcOffset = new Vector2(-10, 0);
	public bool useDefaultPlayerNPC;
	public float npcSpawnDelay = 0.0f;
	public Player playerPrefab;
	public float playerSpawnDelay = 2.8f;
	public Attachment[] playerAttachments;

	public List<SpawnParams> excludeTitleSpawnParams;

	private void UpdatePosition()
	{
	}

	private void Awake()
	{
		Instance = this;

		UpdatePosition();
		Go.from(transform, 0.5f, new GoTweenConfig().setEaseType(GoEaseType.QuintOut).rotation(Quaternion.AngleAxis(90.0f, transform.up).eulerAngles, true));
	}

	private void Update()
	{
		UpdatePosition();
	}
}
