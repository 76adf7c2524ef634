using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses trail objects. The pool grows past poolSize when it is empty and never shrinks.
/// </summary>
public class TrailPoolManager : MonoBehaviour
{
    public GameObject trailPrefab;
    public int poolSize = 10;

    private Queue<GameObject> trailPool;
    private List<GameObject> activeTrails;

    private int trailCounter = 1;     // Counter to create unique names for each trail

    public static TrailPoolManager Instance { get; private set; }     // Singleton instance

    void Awake()
    {
        if (Instance == null)                     // Ensure this object is a singleton
        {
            Instance = this;
            // The surviving instance persists across scene loads, and later duplicates destroy
            // their whole GameObject.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // The pool is built in Start, so GetTrail called from another Awake would find trailPool
        // null.
        trailPool = new Queue<GameObject>();
        activeTrails = new List<GameObject>();

        for (int i = 0; i < poolSize; i++)       // Pre-instantiate trail objects and add them to the pool
        {
            GameObject trail = Instantiate(trailPrefab, transform);
            trail.SetActive(false);
            AssignName(trail);
            trailPool.Enqueue(trail);
        }
    }

    public GameObject GetTrail()                 // Get a trail object from the pool
    {
        GameObject trail;

        if (trailPool.Count > 0)
        {
            trail = trailPool.Dequeue();
        }
        else
        {
            trail = Instantiate(trailPrefab, transform);
            AssignName(trail);
        }

        TrailRenderer trailRenderer = trail.GetComponent<TrailRenderer>();
        if (trailRenderer != null)
        {
            trailRenderer.emitting = true;
            trailRenderer.enabled = true;
            trailRenderer.time = trailRenderer.time;
        }

        trail.SetActive(true);
        activeTrails.Add(trail);
        return trail;
    }

    private void AssignName(GameObject trail)              // Assign a unique name to the trail object
    {
        // D4 pads to four digits, giving AgentTrail_0001. Numbers past 9999 simply grow longer.
        string trailName = $"AgentTrail_{trailCounter:D4}";  // Use a counter to create unique names
        trail.name = trailName;
        trailCounter++;
    }

    public void ReturnTrail(GameObject trail)        // Return a trail object to the pool
    {
        TrailRenderer trailRenderer = trail.GetComponent<TrailRenderer>();
        if (trailRenderer != null)
        {
            trailRenderer.emitting = false;
            trailRenderer.enabled = false;
        }

        // Reset the parent to the original parent
        if (trail.transform.parent != null && trail.transform.parent.parent != null)
        {
            trail.transform.SetParent(trail.transform.parent.parent);
        }

        activeTrails.Remove(trail);
        // Nothing guards against a second return, so calling ReturnTrail twice queues the same
        // object twice.
        trailPool.Enqueue(trail);
    }

    void FixedUpdate()
    {
        // Check all active trails to see if they are done and should be returned to the pool
        for (int i = 0; i < activeTrails.Count; i++)
        {
            GameObject trail = activeTrails[i];
            TrailRenderer trailRenderer = trail.GetComponent<TrailRenderer>();

            if (trailRenderer != null && trailRenderer.time <= 0)
            {
                ReturnTrail(trail);
                // ReturnTrail removes the element at i, so stepping back keeps the next trail from
                // being skipped.
                i--;     // Adjust index due to removal from list
            }
        }
    }
}
