/*
 * Drops a scripted series of objects into the scene, each handed to a thrower that places and
 * launches it. A coroutine walks the steps in order: it waits each step's startDelay, then throws
 * numberOfThrows instances, pausing throwDelay after each throw. After the last step it waits a
 * cooldown and destroys everything it spawned. The whole pass repeats retries times, and a retries
 * value of zero or less throws nothing. The isRunning flag stops a second PlaySequence call from
 * starting a parallel run, so both this component's Start and outside callers can trigger it
 * safely.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NewFallFromSkyController : MonoBehaviour
{
    public enum RotationMode
    {
        WorldSpace,
        RelativeToThrower,
        Random
    }

    [System.Serializable]
    public class FallDataStep
    {
        [Tooltip("Prefab to instantiate and throw")]
        public GameObject protoToThrow;
        [Tooltip("Delay before starting this step")]
        public float startDelay;
        [Tooltip("Thrower to use for this step")]
        public NewObjectThrower thrower;
        [Tooltip("Rotation mode for thrown objects")]
        public RotationMode rotationMode;
        [Tooltip("Delay between individual throws in this step")]
        public float throwDelay = 0.5f;
        [Tooltip("Number of objects to throw in this step")]
        public int numberOfThrows = 1;

        [Header("Rotation Settings")]
        [Tooltip("Initial rotation offset (Euler angles)")]
        public Vector3 rotationOffset = Vector3.zero;
        [Tooltip("Random rotation range per axis (only used if rotation mode is Random)")]
        public Vector3 randomRotationRange = Vector3.zero;
    }

    /// <summary>
    /// Steps run in array order, and the whole array is replayed once per retry.
    /// </summary>
    [SerializeField] private FallDataStep[] fallSequence;
    [SerializeField] private int retries = 1;

    [SerializeField] private float cooldownAfterInSeconds = 3;

    /// <summary>
    /// Set for the whole run of FallingSequence and cleared when it ends or when StopSequence is
    /// called.
    /// </summary>
    private bool isRunning;
    private Coroutine activeCoroutine;

    private readonly List<GameObject> spawnedObjects = new();

    private void Start()
    {
        PlaySequence();
    }

    public void PlaySequence()
    {
        if (isRunning) return;

        // Only reached when no run is in progress, so this just releases a leftover handle before
        // starting anew.
        if (activeCoroutine != null)
            StopCoroutine(activeCoroutine);

        activeCoroutine = StartCoroutine(FallingSequence());
    }

    private IEnumerator FallingSequence()
    {
        isRunning = true;
        
        for (int attempt = 0; attempt < retries; attempt++) {
            spawnedObjects.Clear(); // Clear for future cleanup/debug

            foreach (FallDataStep step in fallSequence)
            {
                // A step missing its prefab or its thrower is skipped entirely, including its
                // startDelay.
                if (step.protoToThrow == null || step.thrower == null)
                {
                    continue;
                }
                
                // Optional wait before starting this step
                yield return new WaitForSeconds(step.startDelay);

                // Perform the throws within this step
                for (int throwIndex = 0; throwIndex < step.numberOfThrows; throwIndex++)
                {
                    ThrowObject(step);
                    yield return new WaitForSeconds(step.throwDelay);
                }
            }
            
            // Objects from one pass stay in the scene for cooldownAfterInSeconds, then are
            // destroyed before the next retry begins.
            yield return new WaitForSeconds(cooldownAfterInSeconds);
            ClearSpawnedObjects();
        }
        
        isRunning = false;
    }

    private void ThrowObject(FallDataStep step)
    {
        Quaternion rotation = Quaternion.identity;

        switch (step.rotationMode)
        {
            case RotationMode.WorldSpace:
                rotation = Quaternion.Euler(step.rotationOffset);
                break;

            case RotationMode.RelativeToThrower:
                rotation = step.thrower.transform.rotation * Quaternion.Euler(step.rotationOffset);
                break;

            case RotationMode.Random:
                // Each axis gets a uniform random angle in [-range, range], added to
                // rotationOffset. For example, a range of (0, 90, 0) with zero offset yields a yaw
                // between -90 and 90 degrees.
                Vector3 randomRot = new Vector3(
                    Random.Range(-step.randomRotationRange.x, step.randomRotationRange.x),
                    Random.Range(-step.randomRotationRange.y, step.randomRotationRange.y),
                    Random.Range(-step.randomRotationRange.z, step.randomRotationRange.z)
                );
                rotation = Quaternion.Euler(step.rotationOffset + randomRot);
                break;
        }

        // Spawned at the origin; the thrower moves it to its launch point in MoveAndThrow.
        GameObject instance = Instantiate(step.protoToThrow, Vector3.zero, rotation);
        instance.name = step.protoToThrow.name + " (Falling)";
        spawnedObjects.Add(instance);

        if (!instance.TryGetComponent(out Rigidbody rb))
        {
            rb = instance.AddComponent<Rigidbody>(); // fallback if no Rigidbody assigned
        }

        rb.useGravity = true;
        rb.isKinematic = false;

        step.thrower.MoveAndThrow(rb);
    }

    public void ClearSpawnedObjects()
    {
        foreach (GameObject obj in spawnedObjects)
        {
            // The null check skips objects that were already destroyed elsewhere.
            if (obj != null)
                Destroy(obj);
        }
        spawnedObjects.Clear();
    }

    /// <summary>
    /// Stopping leaves already thrown objects in the scene; call ClearSpawnedObjects to remove
    /// them.
    /// </summary>
    public void StopSequence()
    {
        if (activeCoroutine != null)
        {
            StopCoroutine(activeCoroutine);
            activeCoroutine = null;
        }
        isRunning = false;
    }
}
