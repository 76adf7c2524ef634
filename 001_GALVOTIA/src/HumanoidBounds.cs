/*
 * Builds one world-space axis-aligned box around every enabled collider on the limbs of the
 * AgentRigHumanoid on the same GameObject. Awake finds the rig, and the box is computed on the
 * first TotalBounds read and cached until InvalidateBounds clears the flag. The play-mode gizmo
 * callbacks recompute it each time they draw. Each collider is sized by shape, then merged in with
 * Encapsulate, and every derived property and point query reads TotalBounds.
 */
using UnityEngine;
using GALVOTIA.Agent.Humanoid;

public class HumanoidBounds : MonoBehaviour
{
    [Header("Bounds Configuration")]
    [SerializeField] private bool debugDrawBounds = false;
    [SerializeField] private Color boundsColor = Color.green;
    [SerializeField] private float boundsLineWidth = 2f;
    
    private AgentRigHumanoid agentRig;
    private Bounds totalBounds;
    /// <summary>
    /// Stays false until a pass completes; a pass skipped because the rig is missing or
    /// uninitialized leaves it false, so the next TotalBounds read tries again.
    /// </summary>
    private bool boundsCalculated = false;
    
    public Bounds TotalBounds 
    { 
        get 
        { 
            // If the rig is not ready, the calculation returns early and the previously stored box
            // is returned, before any successful pass the default zero-size box at the origin.
            if (!boundsCalculated)
            {
                CalculateTotalBounds();
            }
            return totalBounds; 
        } 
    }
    
    public Vector3 BoundsCenter => TotalBounds.center;
    public Vector3 BoundsSize => TotalBounds.size;
    public Vector3 BoundsExtents => TotalBounds.extents;
    public Vector3 BoundsMin => TotalBounds.min;
    public Vector3 BoundsMax => TotalBounds.max;
    
    private void Awake()
    {
        agentRig = GetComponent<AgentRigHumanoid>();
        if (agentRig == null)
        {
            Debug.LogError("HumanoidBounds requires an AgentRigHumanoid component on the same GameObject", this);
        }
    }
    
    // Calculate the total bounds of the humanoid
    public void CalculateTotalBounds()
    {
        if (agentRig == null || !agentRig.Initialized)
        {
            Debug.LogWarning("Cannot calculate bounds: AgentRigHumanoid is null or not initialized", this);
            return;
        }
        
        // The first collider's box seeds the total instead of encapsulating into new Bounds(),
        // whose zero-size box at the origin would be stretched: a lone unit box centred at (5, 1,
        // 0) would become (0, 0, -0.5) to (5.5, 1.5, 0.5).
        bool firstBound = true;
        totalBounds = new Bounds();
        
        // Iterate through all limbs and their colliders
        foreach (var limb in agentRig.Limbs)
        {
            if (limb == null) continue;
            
            var colliders = limb.Colliders;
            if (colliders == null || colliders.Length == 0) continue;
            
            foreach (var collider in colliders)
            {
                // Disabled colliders are left out; if no usable collider is found at all, the
                // total stays the zero-size box at the origin and is still marked calculated.
                if (collider == null || !collider.enabled) continue;
                
                // Get the world space bounds of the collider
                Bounds colliderBounds = GetColliderWorldBounds(collider);
                
                if (firstBound)
                {
                    totalBounds = colliderBounds;
                    firstBound = false;
                }
                else
                {
                    totalBounds.Encapsulate(colliderBounds);
                }
            }
        }
        
        boundsCalculated = true;
    }
    
    // Get world space bounds for different collider types
    private Bounds GetColliderWorldBounds(Collider collider)
    {
        // Each shape is sized from its local dimensions and lossyScale; box and capsule sizes are
        // then turned with the collider's rotation into the world axis-aligned box around them.
        if (collider is BoxCollider boxCollider)
        {
            return GetBoxColliderWorldBounds(boxCollider);
        }
        else if (collider is SphereCollider sphereCollider)
        {
            return GetSphereColliderWorldBounds(sphereCollider);
        }
        else if (collider is CapsuleCollider capsuleCollider)
        {
            return GetCapsuleColliderWorldBounds(capsuleCollider);
        }
        else if (collider is MeshCollider meshCollider)
        {
            return GetMeshColliderWorldBounds(meshCollider);
        }
        else
        {
            // Fallback to default bounds
            return collider.bounds;
        }
    }
    
    private Bounds GetBoxColliderWorldBounds(BoxCollider boxCollider)
    {
        Vector3 worldCenter = boxCollider.transform.TransformPoint(boxCollider.center);
        // Local size is scaled axis by axis before rotating, e.g. size (1, 2, 1) with lossyScale
        // (2, 1, 1) becomes (2, 2, 1).
        Vector3 worldSize = Vector3.Scale(boxCollider.size, boxCollider.transform.lossyScale);
        
        return new Bounds(worldCenter, RotatedSize(boxCollider.transform, worldSize));
    }
    
    private Bounds GetSphereColliderWorldBounds(SphereCollider sphereCollider)
    {
        Vector3 worldCenter = sphereCollider.transform.TransformPoint(sphereCollider.center);
        // A sphere takes the largest scale axis as its radius factor and needs no rotation step:
        // radius 0.5 with lossyScale (1, 3, 1) gives radius 1.5 and a cube of side 3.
        float worldRadius = sphereCollider.radius *
                            Mathf.Max(sphereCollider.transform.lossyScale.x,
                                      sphereCollider.transform.lossyScale.y,
                                      sphereCollider.transform.lossyScale.z);
        
        Vector3 worldSize = Vector3.one * (worldRadius * 2);
        
        return new Bounds(worldCenter, worldSize);
    }
    
    private Bounds GetCapsuleColliderWorldBounds(CapsuleCollider capsuleCollider)
    {
        Vector3 worldCenter = capsuleCollider.transform.TransformPoint(capsuleCollider.center);
        // Radius is scaled by the larger of the x and z scales and height by the y scale, before
        // the direction picks which axis the height lies on.
        float worldRadius = capsuleCollider.radius *
                            Mathf.Max(capsuleCollider.transform.lossyScale.x,
                                      capsuleCollider.transform.lossyScale.z);
        float worldHeight = capsuleCollider.height * capsuleCollider.transform.lossyScale.y;
        
        Vector3 worldSize;
        // Direction 0 puts the height on X, 1 on Y and any other value on Z, with the diameter on
        // the other two axes: radius 0.1, height 0.5 along Y gives (0.2, 0.5, 0.2) before
        // rotation.
        if (capsuleCollider.direction == 0) // X-axis
        {
            worldSize = new Vector3(worldHeight, worldRadius * 2, worldRadius * 2);
        }
        else if (capsuleCollider.direction == 1) // Y-axis
        {
            worldSize = new Vector3(worldRadius * 2, worldHeight, worldRadius * 2);
        }
        else // Z-axis
        {
            worldSize = new Vector3(worldRadius * 2, worldRadius * 2, worldHeight);
        }
        
        return new Bounds(worldCenter, RotatedSize(capsuleCollider.transform, worldSize));
    }
    
    // The world size of a box of the given local size turned with the transform: each local axis
    // adds its length along every world axis, e.g. size (0.1, 0.5, 0.1) turned 90° about Z gives
    // (0.5, 0.1, 0.1).
    private static Vector3 RotatedSize(Transform t, Vector3 size)
    {
        Vector3 x = t.right * size.x, y = t.up * size.y, z = t.forward * size.z;
        return new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                           Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
                           Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
    }
    
    private Bounds GetMeshColliderWorldBounds(MeshCollider meshCollider)
    {
        return meshCollider.bounds;
    }
    
    // Method to force recalculation of bounds
    public void InvalidateBounds()
    {
        // Only clears the flag; the cached box stays stale after limbs move until this is called
        // and TotalBounds is read again.
        boundsCalculated = false;
    }
    
    // Check if a point is within the bounds
    public bool IsPointInBounds(Vector3 point)
    {
        return TotalBounds.Contains(point);
    }
    
    // Get squared distance from point to bounds
    public float SqrDistanceToBounds(Vector3 point)
    {
        return TotalBounds.SqrDistance(point);
    }
    
    // Get closest point on bounds
    public Vector3 ClosestPointOnBounds(Vector3 point)
    {
        return TotalBounds.ClosestPoint(point);
    }
    
    // Gizmos for visualization
    private void OnDrawGizmos()
    {
        // Draws only in play mode with debugDrawBounds on, and recomputes first so the box follows
        // the current pose; that recompute also refreshes the cache later TotalBounds reads
        // return.
        if (!debugDrawBounds || !Application.isPlaying) return;
        
        if (agentRig != null && agentRig.Initialized)
        {
            CalculateTotalBounds();
            
            Gizmos.color = boundsColor;
            Gizmos.DrawWireCube(TotalBounds.center, TotalBounds.size);
            
            // Draw center point
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(TotalBounds.center, 0.1f);
        }
    }
    
    private void OnDrawGizmosSelected()
    {
        // Unlike OnDrawGizmos this ignores debugDrawBounds, so a selected object shows its box in
        // play mode with an initialized rig.
        if (!Application.isPlaying) return;
        
        if (agentRig != null && agentRig.Initialized)
        {
            CalculateTotalBounds();
            
            // Draw total bounds
            Gizmos.color = boundsColor;
            Gizmos.DrawWireCube(TotalBounds.center, TotalBounds.size);
            
            // Draw center point
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(TotalBounds.center, 0.1f);
            
            // Draw min and max points
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(TotalBounds.min, 0.05f);
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(TotalBounds.max, 0.05f);
        }
    }
}
