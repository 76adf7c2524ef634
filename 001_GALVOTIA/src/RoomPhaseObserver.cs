/*
 * Invokes an inspector-assigned UnityEvent when PhasePublisher raises the chosen phase,
 * subscribing while enabled and unsubscribing when disabled. With room discrimination off it fires
 * for every room; with it on it fires only when the event's RoomController is the one assigned
 * here or, if that option is set, the one found in this object's parents. It also reports a
 * deprecation warning through the Odin self-validator.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

[Obsolete("RoomPhaseObserver should not be used as it clutters the scene with unity events. It will be removed 11/01/24. Please subscribe to room phases directly from a bespoke script instead of using RoomPhaseObserver.", false)]
public class RoomPhaseObserver : MonoBehaviour, ISelfValidator
{
    [SerializeField] private Phases eventType;
    [SerializeField] private UnityEvent eventToInvoke;
    [SerializeField] private bool discriminateByRoom = true;
    [SerializeField] private bool shouldFindRoomControllerInParent;
    [SerializeField] private RoomController RoomControllerToObserve;

    private void OnEnable()
    {
        PhasePublisher.Subscribe(eventType, Invoke);
    }

    private void OnDisable()
    {
        PhasePublisher.Unsubscribe(eventType, Invoke);
    }

    public void Validate(SelfValidationResult result)
    {
        result.AddWarning("RoomPhaseObserver is deprecated and will be removed on 11/01/24. Please subscribe to room phases directly.").SetSelectionObject(gameObject);
    }

    private void Invoke(RoomEventArgs args)
    {
        if (!discriminateByRoom)
        {
            eventToInvoke.Invoke();
        }

        // Both checks require discrimination, so the event fires at most once per call even when
        // both rooms match.
        bool shouldInvoke = false;
        
        if (discriminateByRoom && shouldFindRoomControllerInParent && GetComponentInParent<RoomController>() == args.RoomController)
        {
            shouldInvoke = true;
        }

        if (discriminateByRoom && args.RoomController == RoomControllerToObserve)
        {
            shouldInvoke = true;
        }

        if (shouldInvoke)
        {
            eventToInvoke.Invoke();
        }
    }
}
