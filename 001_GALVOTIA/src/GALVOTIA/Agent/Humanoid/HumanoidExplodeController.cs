using System.Collections;
using System.Collections.Generic;
using GALVOTIA.Scene;
using UnityEngine;

namespace GALVOTIA.Agent.Humanoid
{
/// <summary>
/// Splits each limb into a pool of cube debris once, then reuses the same cubes on every explosion
/// and reset, so nothing is created or destroyed after Initialize.
/// </summary>
public class HumanoidExplodeController : MonoBehaviour, IResettable
{
    [SerializeField]
    private Material explodeMaterial;
    private int explodeLayer;
    private PhysicsMaterial physicsMaterial;
    [SerializeField]
    float cubeSizeForGrid = 0.07f;
    [SerializeField]
    float cubeScale = 0.5f * 0.12f;
    Dictionary<HumanoidLimb, List<GameObject>> debrisPool = new Dictionary<HumanoidLimb, List<GameObject>>();
    Dictionary<HumanoidLimb, GameObject> explosionParents = new Dictionary<HumanoidLimb, GameObject>();
    Dictionary<HumanoidLimb, List<Vector3>> initialLocalPositions = new Dictionary<HumanoidLimb, List<Vector3>>();
    Dictionary<HumanoidLimb, (Collider collider, Renderer renderer)> limbComponents = new Dictionary<HumanoidLimb, (Collider, Renderer)>();
    public void Initialize(AgentRigHumanoid agentRig)
    {
        foreach (var limb in agentRig.Limbs)
        {
            InitializeDebrisForLimb(limb);
        }
    }
    private void InitializeDebrisForLimb(HumanoidLimb limb)
    {
        var meshFilter = limb.GetComponent<MeshFilter>();
        if (meshFilter == null || meshFilter.mesh == null)
        {
            return;
        }

        var mesh = meshFilter.mesh;
        var bounds = mesh.bounds;

        //get collider and renderer
        var collider = limb.GetComponent<Collider>();
        var renderer = limb.GetComponent<Renderer>();
        limbComponents[limb] = (collider, renderer);

        // These fields are overwritten for every limb, so cubes take the material, layer and
        // physics material of the limb currently being processed.
        explodeMaterial = renderer.material;
        explodeLayer = renderer.gameObject.layer;
        physicsMaterial = collider.material;

        // Cell counts use the mesh size times local scale, and cell positions below are compared
        // against the mesh bounds scaled the same way and centred where the explosion parent sits.
        int xDivCount = Mathf.CeilToInt(bounds.size.x * limb.transform.localScale.x / cubeSizeForGrid);
        int yDivCount = Mathf.CeilToInt(bounds.size.y * limb.transform.localScale.y / cubeSizeForGrid);
        int zDivCount = Mathf.CeilToInt(bounds.size.z * limb.transform.localScale.z / cubeSizeForGrid);
        var gridBounds = new Bounds(Vector3.zero, Vector3.Scale(bounds.size, limb.transform.localScale));

        var explosionParent = new GameObject("Exploded_" + limb.name);
        explosionParent.transform.SetParent(transform);
        explosionParent.SetActive(false);

        var cubeList = new List<GameObject>();
        var initialPositions = new List<Vector3>();
        for (int x = 0; x < xDivCount; x++)
        {
            for (int y = 0; y < yDivCount; y++)
            {
                for (int z = 0; z < zDivCount; z++)
                {
                    // Centers the grid on the origin, the mesh bounds' centre where ExplodeLimb puts
                    // the explosion parent, e.g. 3 cells of 0.07 give x positions -0.07, 0, 0.07.
                    Vector3 pos = new Vector3(
                        (x + 0.5f - xDivCount * 0.5f) * cubeSizeForGrid,
                        (y + 0.5f - yDivCount * 0.5f) * cubeSizeForGrid,
                        (z + 0.5f - zDivCount * 0.5f) * cubeSizeForGrid
                    );
                    // Only cells whose center lies inside the scaled mesh bounds get a cube; a limb with
                    // no such cell gets an empty pool.
                    if (gridBounds.Contains(pos))
                    {
                        var cube = CreateExplodeCube(pos, explosionParent.transform);
                        cubeList.Add(cube);
                        initialPositions.Add(pos);
                    }
                }
            }
        }

        debrisPool[limb] = cubeList;
        explosionParents[limb] = explosionParent;
        initialLocalPositions[limb] = initialPositions;
    }
    /// <summary>
    /// Force and radius both default to zero, which only swaps the limb for the cubes at rest with
    /// no push.
    /// </summary>
    public void ExplodeLimb(HumanoidLimb limb, float explosionForce = 0f, float explosionRadius = 0f)
    {
        if (!debrisPool.ContainsKey(limb))
        {
            Debug.LogWarning($"No debris pool found for limb {limb.name}. Make sure Initialize() was called.");
            return;
        }

        var meshFilter = limb.GetComponent<MeshFilter>();
        if (meshFilter == null || meshFilter.mesh == null)
        {
            return;
        }
        var bounds = meshFilter.mesh.bounds;

        // Get the limb's transform information
        var limbTransform = limb.transform;
        var explosionParent = explosionParents[limb];
        var cubeList = debrisPool[limb];

        // Position the explosion parent at the limb's center of mass
        Vector3 limbCenterOfMass = limbTransform.TransformPoint(bounds.center);
        explosionParent.transform.position = limbCenterOfMass;
        // Cube local positions are measured from this parent, so it must match the limb's pose
        // before cubes are placed.
        explosionParent.transform.rotation = limbTransform.rotation;
        explosionParent.SetActive(true);

        // Disable the collider and renderer of the original limb
        if (limbComponents.ContainsKey(limb))
        {
            var (collider, renderer) = limbComponents[limb];
            if (collider != null)
                collider.enabled = false;
            if (renderer != null)
                renderer.enabled = false;
        }

        // For each cube, make it visible and add physics
        for (int i = 0; i < cubeList.Count; i++)
        {
            var cube = cubeList[i];

            var cubeRb = cube.GetComponent<Rigidbody>();
            if (cubeRb != null)
            {
                // Reset velocity before applying forces
                cubeRb.linearVelocity = Vector3.zero;
                cubeRb.angularVelocity = Vector3.zero;
                // Cubes are moved back to their grid slot each time, so a limb can explode again
                // after earlier debris has scattered.
                cube.transform.localPosition = initialLocalPositions[limb][i];

                var localPos = cube.transform.localPosition;

                // Apply explosion force if specified
                if (explosionForce > 0f && explosionRadius > 0f)
                {
                    // Force falls off linearly with distance, e.g. force 1000, radius 0.2 and
                    // distance 0.05 give 1 * 0.75 = 0.75; cubes beyond the radius get a negative
                    // value and are pushed inward.
                    var scaledForce = explosionForce * 0.001f;
                    var dirFromCenter = localPos.normalized;
                    var distance = localPos.magnitude;
                    var forceScale = scaledForce * (1 - distance / explosionRadius);
                    // VelocityChange ignores the tiny cube mass, so every cube gets the same speed
                    // for the same distance.
                    cubeRb.AddForce(dirFromCenter * forceScale + Vector3.up * forceScale * 0.5f, ForceMode.VelocityChange);
                    cubeRb.AddTorque(Random.insideUnitSphere * forceScale * 0.1f, ForceMode.VelocityChange);
                }
            }
        }
    }
    void CleanupAllExplosions()
    {
        // Turn off all explosion parents
        foreach (var parent in explosionParents.Values)
        {
            if (parent != null)
            {
                parent.SetActive(false);
            }
        }
    }
    IEnumerator CleanupExplosion(GameObject explosionParent, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (explosionParent != null)
        {
            // Instead of destroying, just turn off the explosion parent
            explosionParent.SetActive(false);
        }
    }
    GameObject CreateExplodeCube(Vector3 position, Transform parent)
    {
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // Position is set before parenting without keeping the local value, so the world position
        // at creation is kept.
        cube.transform.localPosition = position;
        cube.transform.localScale = Vector3.one * cubeScale;
        cube.transform.SetParent(parent);

        var cubeRb = cube.AddComponent<Rigidbody>();
        // Mass grows with the cube of its edge, e.g. an edge of 0.06 gives 0.000216.
        cubeRb.mass = cubeScale * cubeScale * cubeScale;

        // Optionally copy the material from the original limb
        if (explodeMaterial != null)
        {
            var cubeRenderer = cube.GetComponent<Renderer>();
            if (cubeRenderer != null)
            {
                cubeRenderer.material = explodeMaterial;
                cubeRenderer.gameObject.layer = explodeLayer;
            }
        }
        if (physicsMaterial != null)
        {
            var cubeCollider = cube.GetComponent<Collider>();
            if (cubeCollider != null)
            {
                cubeCollider.material = physicsMaterial;
            }
        }

        return cube;
    }

    /// <summary>
    /// Hides all debris and shows the limbs again; cube positions are restored on the next
    /// explosion, not here.
    /// </summary>
    public void OnReset()
    {
        // Don't destroy objects, just clean up the explosions
        CleanupAllExplosions();
        
        // Re-enable all limb components
        foreach (var kvp in limbComponents)
        {
            var (collider, renderer) = kvp.Value;
            if (collider != null)
                collider.enabled = true;
            if (renderer != null)
                renderer.enabled = true;
        }
    }
}
}
