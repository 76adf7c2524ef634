/*
 * Drops copies of configured prototype objects from throwers in a timed sequence, repeats it as
 * many times as the global recording settings ask, and then calls the caller's action.
 * PlaySequence starts _FallFromSkySequence, which hides the prototypes and then runs each pass. A
 * pass spawns clones through SpawnAndThrow into spawnedObjects, waits out the cooldown, destroys
 * the clones and resets the room attempt. hasStarted lets the sequence run at most once per
 * instance, and currentCallback carries the action to the end of the last pass.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Utilities;

[HelpURL("https://docs.example/development/recording?id=roommanager-recording-settings")]
public abstract class FallFromSkyController : MonoBehaviour
{
    #region Field

    /// <summary>
    /// Steps run in array order; each waits its StartDelay, then throws its prototype
    /// NumberOfThrows times.
    /// </summary>
    [SerializeField] protected FallDataStep[] FallDataSequence;

    /// <summary>
    /// Wait after the last throw of a pass before its clones are destroyed and the attempt is
    /// reset.
    /// </summary>
    [SerializeField] public float cooldownAfterInSeconds = 3f;

    #endregion

    #region Property

    /// <summary>
    /// When set, the room's agents are deactivated before the first throw.
    /// </summary>
    public bool isOnIntro;

    #endregion

    #region Private Fields

    private bool hasStarted;
    
    private Action currentCallback;

    private IReadOnlyList<GALVOTIAAgentController> agents;

    #endregion

    #region Private Fields

    /// <summary>
    /// Clones of the current pass; replaced by a new list at the start of each pass and destroyed
    /// at its end.
    /// </summary>
    private List<GameObject> spawnedObjects = new List<GameObject>();

    #endregion

    #region Public Methods

    public virtual void PlaySequence(Action callback = null)
    {
        if (hasStarted) return;

        // A null callback leaves any earlier stored action in place.
        if (callback != null)
        {
            currentCallback = callback;
        }

        Timing.RunCoroutine(_FallFromSkySequence());
    }
    
    #endregion

    #region Protected Methods

    protected virtual IEnumerator<float> _FallFromSkySequence()
    {
        hasStarted = true;

        if (isOnIntro)
        {
            agents = GetComponentInParent<RoomController>().Agents;
            agents.ForEach(a => a.gameObject.SetActive(false));
        }

        PrepareObjectsToThrow();
        
        // Loop the Fall from sky the set number of times 
        int retries = RoomManager.Instance.GlobalRecordingSettings.RetryFallFromSkyAmt;
        // Zero or a negative setting still gives one pass; 3 gives three full passes, -2 gives
        // one.
        if (retries <= 0)
        {
            retries = 1;
        }

        for (int j = 0; j < retries; j++)
        {
            DebugEditor.Log($"FallFromSkyController retrying. {retries} total retries before scene will progress!");
            spawnedObjects = new List<GameObject>();
            foreach (FallDataStep step in FallDataSequence)
            {
                var gameObjectProto = step.ProtoToThrow;
                yield return Timing.WaitForSeconds(step.StartDelay);
                for (var i = 0; i < step.NumberOfThrows; i++)
                {
                    SpawnAndThrow(gameObjectProto, step.ObjectThrower);
                    // The delay follows every throw, the last one too: 4 throws with ThrowDelay
                    // 0.5 take 2 seconds after StartDelay.
                    yield return Timing.WaitForSeconds(step.ThrowDelay);
                }
            }

            yield return Timing.WaitForSeconds(cooldownAfterInSeconds);

            // Destroy all objects we spawned
            foreach (GameObject spawnedObject in spawnedObjects)
            {
                Destroy(spawnedObject);
            }

            // Reset the room
            GetComponentInParent<RoomController>().Helper.ResetAttempt(true);
            // We wait here to give the program time to reset the attempt
            yield return float.NegativeInfinity;
        }

        currentCallback?.Invoke();
        // Cleared after the call so the action is not kept or run again.
        currentCallback = null;
    }

    protected virtual GameObject SpawnAndThrow(GameObject proto, NewObjectThrower thrower)
    {
        // Clones spawn at the thrower's position, parented to this controller.
        GameObject spawnedProto = Instantiate(proto, thrower.gameObject.transform.position, Quaternion.identity, transform);
        spawnedProto.name = spawnedProto.name + " | (Fall From Sky Clone)";
        // PrepareObjectsToThrow deactivated the prototypes, so each clone stays inactive until
        // this call.
        spawnedProto.SetActive(true);

        if (spawnedProto.TryGetComponent<GALVOTIAAgentController>(out var controller))
        {
            // An agent clone has its modules set up, its incoming actions bypassed and its
            // rigidbody unfrozen before the thrower launches it.
            controller.InitializeModules();
            controller.Helper.BypassIncomingActions(true);
            controller.Helper.UnfreezeRigidbody();
        }

        Rigidbody rigidBody = spawnedProto.GetComponent<Rigidbody>();
        thrower.MoveAndThrow(rigidBody);

        spawnedObjects.Add(spawnedProto);
        return spawnedProto;
    }
    
    /// <summary>
    /// For removing the agent's model at agent select page
    /// </summary>
    protected virtual void PrepareObjectsToThrow()
    {
        foreach (var dataStep in FallDataSequence)
        {
            dataStep.ProtoToThrow.SetActive(false);
        }
    }
    #endregion

    [Serializable]
    protected class FallDataStep
    {
        [FallDataStep.Boxed] [SerializeField] public GameObject ProtoToThrow;

        [FallDataStep.Boxed] [Tooltip("Time in seconds to wait before starting this throw")]
        public float StartDelay;

        [FallDataStep.Boxed] [Tooltip("Time in seconds to wait in between throws")]
        public float ThrowDelay;

        [FallDataStep.Boxed] [Tooltip("The Object Thrower to throw the agents from")]
        public NewObjectThrower ObjectThrower;

        [FallDataStep.Boxed] [Tooltip("The number of agents that will be thrown")] [Range(1, 1000)]
        public int NumberOfThrows = 1;

        [IncludeMyAttributes]
        private class Boxed : Attribute
        {
        }
    }
}
