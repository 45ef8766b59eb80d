/*
 * Scrolls a sequence of prefab entries past the player. Each frame, UpdateSpawning places the next
 * entry a fixed distance beyond the camera's right edge once the view has advanced past that
 * entry's offset, and destroys entries that fall far enough behind the left edge. The mission
 * finishes when all entries have been spawned and culled, or when the player is killed. A finish
 * opens the credits screen instead of the base stop handling. Score, powerups, stunt points and
 * distance signs are turned off.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Mission_Credits : Mission
{
    [Header("Credits")]
    public Entry[] entries;
    

    private int m_nextEntryIndex;
    /// <summary>
    /// World x at which the next entry may spawn; it starts at 0, so the first entry's own offset
    /// is never used.
    /// </summary>
    private int m_nextSpawnPos;
    private List<GameObject> m_entryInstances = new List<GameObject>();

    public int spawnDistance = 100;
    public int cullDistance = 100;
    public float heightOffset = 20;
    public float depthOffset = -10;
    public float maxSlope = 45;

    /// <summary>
    /// offset is the x gap from the previous entry's spawn point to this one's; radius is how far
    /// ahead the second ground sample is taken.
    /// </summary>
    [Serializable]
    public class Entry
    {
        public GameObject prefab;
        public int offset;
        public int radius = 20;
    }

    public override int Score
    {
        get { return 0; }
    }

    public override bool IsMultiplayer
    {
        get { return false; }
    }

    public override bool EnablePowerups
    {
        get { return false; }
    }

    public override bool AllowStuntPoints
    {
        get { return false; }
    }

    public override bool ShowDistanceSigns
    {
        get { return false; }
    }
    
    public override bool ShowBestDistanceSign
    {
        get { return false; }
    }

    public override bool AllowRestart
    {
        get { return true; }
    }
        
    protected override void OnStartMission()
    {
        m_nextEntryIndex = 0;
        m_nextSpawnPos = 0; 
    }

    protected override void OnStopMission(StopMissionResult result)
    {
        GUIPiece.Get<GUIPiece_GameNotification>().Hide();
        GUIPiece.Get<GUIPiece_GameScore>().Hide();

        foreach (GameObject entry in m_entryInstances)
        {
            Destroy(entry);
        }
        m_entryInstances.Clear();
        
        if (result == StopMissionResult.Finish)
        {
            GUIScreenManager.SetScreens(
                GUIScreen.Get<GUIScreen_GameCredits>());
        }
        else
        {
            base.OnStopMission(result);
        }
    }

    protected override void OnUpdateMission()
    {
        UpdateSpawning();
        
        // Waiting for the instance list to empty lets the last entries scroll off before
        // finishing.
        if (m_nextEntryIndex >= entries.Length && m_entryInstances.Count == 0)
        {
            Finish();
        }
    }

    protected override void OnPauseMission()
    {
        if (GUIScreen.Get<GUIScreen_Game>().IsOpen)
        {
            GUIScreenManager.PushScreen<GUIScreen_GamePause>();
        }
    }

    protected override void OnResumeMission()
    {
        if (GUIScreen.Get<GUIScreen_GamePause>().IsOpen)
        {
            GUIScreenManager.PopScreen();
        }
    }

    protected override void OnGameLoaded()
    {
        InvokeSpawnPlayer();
    }

    protected override void OnPlayerSpawned()
    {
        GUIScreenManager.SetScreen<GUIScreen_Game>();
    }

    protected override void OnPlayerKilled()
    {
        Finish();
    }

    protected override void OnGameScreenOpening(GUIScreen screen)
    {
        base.OnGameScreenOpening(screen);
    }

    private void UpdateSpawning()
    {
        // Positions of the camera edges
        int rightEdge = MainCamera.Instance.GetCameraRightPosX();
        int leftEdge = MainCamera.Instance.GetCameraLeftPosX(transform.position.z);

        // Cull old entries
        for (int i = 0; i < m_entryInstances.Count; )
        {
            GameObject instance = m_entryInstances[i];
            // How far the entry lies behind the left edge: left edge 500 and entry x 350.7 give
            // 500 - 350 = 150, which exceeds the default cullDistance of 100.
            int cull = leftEdge - Mathf.FloorToInt(instance.transform.position.x);

            if (cull > cullDistance)
            {
                Destroy(instance);
                m_entryInstances.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        // Spawn new entries
        if (m_nextEntryIndex < entries.Length)
        {
            float spawnPos = rightEdge + spawnDistance;
            if (spawnPos >= m_nextSpawnPos)
            {
                // Get next entry
                Entry entry = entries[m_nextEntryIndex];

                // Is position underground/cave?
                if (Singleton<PhysicsManager>.Instance.IsPositionInOrAboveCave(Mathf.RoundToInt(spawnPos)))
                {
                    return;
                }
                
                // Calculate height
                float h1 = 0f, h2 = 0f;
                // If the ground ahead cannot be sampled, nothing spawns this frame and the same
                // entry is retried later.
                if (Singleton<PhysicsManager>.Instance.GetGroundHeight(spawnPos + entry.radius, ref h2))
                {
                    Singleton<PhysicsManager>.Instance.GetGroundHeight(spawnPos, ref h1);
                    
                    // Calculate spawn position and rotation
                    Quaternion spawnRot = Quaternion.identity;
                    // Height is the average of the ground at the spawn x and at radius ahead,
                    // raised by heightOffset and placed at depthOffset in z.
                    float height = (h1 + h2) * 0.5f;
                    Vector3 spawnPoint = new Vector3(spawnPos, height + heightOffset, depthOffset);

                    // Spawn entry
                    GameObject entryInstance = Instantiate(entry.prefab, spawnPoint, spawnRot);
                    m_entryInstances.Add(entryInstance);

                    // Advance
                    m_nextEntryIndex++;
                    if (m_nextEntryIndex < entries.Length)
                    {
                        // Spawning at 300 with a next offset of 50 sets the next spawn at 350,
                        // reached once the right edge passes 250 with the default spawnDistance of
                        // 100.
                        m_nextSpawnPos = Mathf.RoundToInt(spawnPos) + entries[m_nextEntryIndex].offset;
                    }
                }
            }
        }
    }
}
