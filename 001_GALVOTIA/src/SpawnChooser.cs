using System;
using System.Collections.Generic;
using GALVOTIA.Agent;
using GALVOTIA.Scene;
using GALVOTIA.Utils.Scene;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Class for choosing spawn on one agent
/// </summary>
[Serializable]
public class SpawnChooser : MonoBehaviour, IResettable
{ 
    [field: SerializeField] public GALVOTIAAgentInfo GalvotiaAgentInfo { get; set; }

    /// <summary>
    /// When set, areas are handed out in array order, each used once before any repeats. Otherwise
    /// each spawn picks a random area.
    /// </summary>
    [SerializeField] private bool onePer;
    public SpawnArea[] spawnAreas;
    List<SpawnArea> availableSpawnAreas = new();
    [SerializeField] private float SpawnYMinRot;
    [SerializeField] private float SpawnYMaxRot;

    private void OnInspectorInit()
    {
        spawnAreas = GetComponentsInChildren<SpawnArea>();
    }

    private void Awake()
    {
        // Only active SpawnArea components on this object and its children are collected. An empty
        // result makes both position methods fail, since each one indexes the array.
        spawnAreas = GetComponentsInChildren<SpawnArea>();
    }

    private void ValidateNullReferences()
    {
        if (spawnAreas == null || spawnAreas.Length == 0)
        {
            throw new Exception("SpawnChooser has no SpawnAreas assigned");
        }
    }

    private void AddNewSpawnButton()
    {
        GameObject newSpawn = new("New Spawn Area")
        {
            transform =
            {
                localScale = new(x: 1, y: 0.2f, z: 1)
            }
        };

        newSpawn.transform.SetParent(transform);
        newSpawn.AddComponent<SpawnArea>();
    }

    /// <summary>
    /// Moves an objects transform to a random position and rotation within the spawn chooser
    /// </summary>
    /// <param name="transform"></param>
    public void MoveObjectToRandomPositionAndRotation(Transform transform)
    {
        transform.position = GetRandomPosition();
        // The Y angle is in degrees, from GetRandomYRotation.
        transform.rotation = Quaternion.Euler(new Vector3(transform.rotation.x, GetRandomYRotation(), transform.rotation.z));
    }

    /// <summary>
    /// Returns a random position from the spawn chooser
    /// </summary>
    public Vector3 GetRandomPosition()
    {
        if (onePer)
        {
            return GetRandomPositionOnePer();
        }

        return GetRandomPositionBalanced();
    }

    /// <summary>
    /// Returns a random y rotation within the range specified in the inspector
    /// </summary>
    public float GetRandomYRotation()
    {
        // Both bounds are inclusive for floats. Equal values give a fixed facing.
        return Random.Range(SpawnYMinRot, SpawnYMaxRot);
    }
    
    /// <summary>
    /// Returns the spawnAreas outside in a "round robin" type 
    /// </summary>
    private Vector3 GetRandomPositionOnePer()
    {
        if (availableSpawnAreas.Count == 0)
        {
            // Refilled from the whole array once every area has been used, so the cycle restarts
            // at the first area.
            availableSpawnAreas = new(spawnAreas);
        }
        
        var selectedArea = availableSpawnAreas[0];
        availableSpawnAreas.RemoveAt(0);
        
        // The area is taken in order, but the point inside it is still random.
        return selectedArea.GetRandomPosition();
    }

    private Vector3 GetRandomPositionBalanced()
    {
        // Every area has equal odds whatever its size. The integer upper bound is exclusive, so
        // every index is valid.
        int rnd = Random.Range(0, spawnAreas.Length);
        return spawnAreas[rnd].GetRandomPosition();
    }

    public void OnReset()
    {
        void ResetOnePer()
        {
            // Restarts the cycle on each reset, so every episode begins from the first area.
            availableSpawnAreas = new(spawnAreas);
        }
        
        if (onePer)
        {
            ResetOnePer();
        }
    }
}
