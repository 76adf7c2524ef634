using GALVOTIA.Physic;
using UnityEngine;

/// <summary>
/// An object an agent can hold (GrabAbility, DodgeballGrabAndThrowAbility join it to the agent
/// with a joint). One agent holds it at a time: a grab while it is held is refused. The
/// IInteractables on the object (Dodgeball, SoccerBall, FreezableObject) hear of each grab and
/// release.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class Grabbable : MonoBehaviour
{
    /// <summary>
    /// The colour the object shows while it is harmless.
    /// </summary>
    public Color safeColor = Color.white;

    [Tooltip("Scales this object's mass as the grab joint sees it; above 1 the held object follows the agent more firmly.")]
    [SerializeField]
    private float connectedMassScale = 1f;

    /// <summary>
    /// The connected mass scale the grab joint uses for this object.
    /// </summary>
    public float ConnectedMassScale => connectedMassScale;

    public bool isGrabbed { get; private set; }

    /// <summary>
    /// Marks the object as held by the agent and tells its IInteractables. Returns false, and
    /// changes nothing, when it is already held.
    /// </summary>
    public bool Grab(GALVOTIAAgentController agent)
    {
        if (isGrabbed)
            return false;

        isGrabbed = true;

        foreach (var interactable in GetComponents<IInteractable>())
            interactable.OnInteracted(agent);

        return true;
    }

    /// <summary>
    /// Lets go of the object and tells its IInteractables. Nothing happens when it is not held, so
    /// a second release is harmless.
    /// </summary>
    public void Release()
    {
        if (!isGrabbed)
            return;

        isGrabbed = false;

        foreach (var interactable in GetComponents<IInteractable>())
            interactable.OnReleased();
    }

    /// <summary>
    /// Tints the object's renderer, when it has one.
    /// </summary>
    public void ChangeColor(Color color)
    {
        var objectRenderer = GetComponent<Renderer>();
        if (objectRenderer != null)
            objectRenderer.material.color = color;
    }
}
