using System;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Class for storing data relating to each agent's spawn position and rotation
/// </summary>
[Serializable]
public class AgentSpawnData
{
    public SpawnChooser SpawnChooser;
    [HideInInspector]
    public string AgentName;
    [HideInInspector]
    public Vector3 SpawnPosition;
    [HideInInspector]
    public Vector3 SpawnRotation;
    
    /// <summary>
    /// Empty constructor (for instantiation through UI)
    /// </summary>
    public AgentSpawnData(){}
    
    /// <summary>
    /// Constructor for randomizing spawn positions on episode resets
    /// </summary>
    /// <param name="spawnChooser"></param>
    public AgentSpawnData(SpawnChooser spawnChooser)
    {
        // Kept even when null, so NewSpawnPosition can later be called safely and does nothing.
        this.SpawnChooser = spawnChooser;

        // Getting random spawn position and rotation
        if (spawnChooser != null)
        {
            // Fetching the agent name (removing the serialized numbers)
            AgentName = Regex.Replace(spawnChooser.GalvotiaAgentInfo.AgentName, @"\d", "");
            
            // Set by spawn chooser
            NewSpawnPosition();
        }
    }

    // Gets a new spawn position and rotation
    public void NewSpawnPosition()
    {
        if (SpawnChooser != null)
        {
            SpawnPosition = SpawnChooser.GetRandomPosition();
            
            SpawnRotation.y = SpawnChooser.GetRandomYRotation();
            // Only yaw is randomised. Pitch and roll are forced to zero so the agent always spawns
            // upright.
            SpawnRotation.x = 0;
            SpawnRotation.z = 0;
        }
    }

    /// <summary>
    /// Applies the stored spawn without re-rolling it. Call NewSpawnPosition first to get a fresh
    /// spot.
    /// </summary>
    public void MoveObjectToSpawn(Transform transform)
    {
        transform.position = SpawnPosition;
        transform.rotation = Quaternion.Euler(SpawnRotation);
    }
}
