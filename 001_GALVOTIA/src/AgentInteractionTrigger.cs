using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on a trigger collider of an agent (a hand, the front of a cube) and keeps the colliders
/// it touches, in the order they came in, so abilities can find what to grab or kick. Colliders of
/// the agent it belongs to are not kept.
/// </summary>
public class AgentInteractionTrigger : MonoBehaviour
{
    /// <summary>
    /// Which touching colliders are kept.
    /// </summary>
    public enum InteractionFilterType
    {
        /// <summary>Every collider.</summary>
        All,
        /// <summary>Only colliders attached to a Rigidbody.</summary>
        Rigidbody,
    }

    public InteractionFilterType interactionFilterType = InteractionFilterType.All;

    private readonly List<Collider> touchedColliders = new();
    private GALVOTIAAgentController ownAgent;

    private void Awake()
    {
        ownAgent = GetComponentInParent<GALVOTIAAgentController>();
    }

    private void OnDisable()
    {
        touchedColliders.Clear();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!IsKept(other) || touchedColliders.Contains(other))
            return;

        touchedColliders.Add(other);
    }

    private void OnTriggerExit(Collider other)
    {
        touchedColliders.Remove(other);
    }

    private bool IsKept(Collider other)
    {
        if (interactionFilterType == InteractionFilterType.Rigidbody && other.attachedRigidbody == null)
            return false;

        // Added later (AddComponent) the trigger may have missed its agent in Awake.
        if (ownAgent == null)
            ownAgent = GetComponentInParent<GALVOTIAAgentController>();

        return ownAgent == null || other.GetComponentInParent<GALVOTIAAgentController>() != ownAgent;
    }

    /// <summary>
    /// The first touched object that has a T on its collider or above it, or null when none has.
    /// Colliders destroyed or disabled since they came in are dropped first.
    /// </summary>
    public T GetFirstTouchedObjectOfType<T>() where T : Component
    {
        touchedColliders.RemoveAll(touched => touched == null || !touched.enabled || !touched.gameObject.activeInHierarchy);

        foreach (var touched in touchedColliders)
        {
            var found = touched.GetComponentInParent<T>();
            if (found != null)
                return found;
        }

        return null;
    }

    /// <summary>
    /// The first touched Grabbable, or null when none is touched.
    /// </summary>
    public Grabbable GetGrabbable()
    {
        return GetFirstTouchedObjectOfType<Grabbable>();
    }
}
