using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static hub that routes room phase events to subscribers and keeps a rolling log of the last 10
/// events across all rooms.
/// </summary>
public static class PhasePublisher
{
    /// <summary>
    /// Holds at most 10 entries; AddToLog drops the oldest before adding once the count reaches 10.
    /// </summary>
    private static Queue<string> eventLogQueue = new Queue<string>(10);
    private static readonly Dictionary<Phases, Action<RoomEventArgs>> eventHandlers = new();
    /// <summary>
    /// The filtering wrappers stored for each subscribed handler, so Unsubscribe can remove them.
    /// </summary>
    private static readonly Dictionary<(Phases, Delegate), List<Action<RoomEventArgs>>> filteredHandlers = new();

    /// <summary>
    /// Raises an event with a specified Phase and RoomEventArgs, and adds the event to the log.
    /// </summary>
    /// <param name="phase">The Phase associated with the event.</param>
    /// <param name="eventArgs">The RoomEventArgs object containing information related to the event.</param>
    public static void RaiseEvent(Phases phase, RoomEventArgs eventArgs)
    {
        // The event is logged even when no handler is registered for the phase. AddToLog needs a
        // non-null RoomController on the args and an existing RoomManager.Instance.
        AddToLog(eventArgs);

        if (eventHandlers.TryGetValue(phase, out Action<RoomEventArgs> handler) && handler != null)
        {
            handler(eventArgs);
        }
    }

    /// <summary>
    /// Subscribes to a phase, without knowledge of the RoomEventArgs.
    /// </summary>
    /// <param name="phase"></param>
    /// <param name="handler"></param>
    /// <param name="roomController"></param>
    public static void Subscribe(Phases phase, Action handler, RoomController roomController = null)
    {
        // The filter room is captured once at subscription time, so re-parenting the subscriber
        // afterwards does not change which room it listens to.
        RoomController subscriberRoom = null;
        if (roomController)
            subscriberRoom = roomController;
        else
            subscriberRoom = GetParentRoomController(handler.Target as MonoBehaviour);

        // The handler is wrapped in a new lambda, so Unsubscribe with the original Action cannot
        // remove it.
        AddHandler(phase, (args) =>
        {
            if (args.RoomController == subscriberRoom)
            {
                handler();
            }
        });
    }

    /// <summary>
    /// Subscribe to a phase, with knowledge of the RoomEventArgs.
    /// </summary>
    /// <param name="phase"></param>
    /// <param name="handler"></param>
    /// <param name="autoCompare">if true, filters on own room controller events.  if false, receives all events (usually used with external room)</param>
    /// <param name="roomController">if not null, sets the room it will filter on, rather than the default parent room</param>
    public static void Subscribe(Phases phase, Action<RoomEventArgs> handler, bool autoCompare = true, RoomController roomController = null)
    {
        // An explicit roomController takes precedence over autoCompare; passing a room filters to
        // it even when autoCompare is false.
        RoomController subscriberRoom = null;
        if (roomController)
        {
            subscriberRoom = roomController;
            AddHandler(phase, (args) =>
            {
                if (args.RoomController == subscriberRoom)
                {
                    handler(args);
                }
            }, handler);
        }
        else if (autoCompare)
        {
            subscriberRoom = GetParentRoomController(handler.Target as MonoBehaviour);

            AddHandler(phase, (args) =>
            {
                if (args.RoomController == subscriberRoom)
                {
                    handler(args);
                }
            }, handler);
        }
        else
        {
            // Only this branch registers the handler itself; the filtered branches register a
            // wrapper and remember it under the handler.
            AddHandler(phase, handler);
        }
    }

    /// <summary>
    /// Logs an error and returns null when no RoomController is found. A subscriber with a null
    /// room then only matches events whose RoomController is null.
    /// </summary>
    private static RoomController GetParentRoomController(MonoBehaviour behaviour)
    {
        // Check if the behaviour or any of its parents have a RoomController component
        RoomController roomController = behaviour.GetComponentInParent<RoomController>();

        if (roomController == null)
        {
            Debug.LogError("No RoomController found in parent", behaviour.gameObject);
        }

        return roomController;
    }

    private static void AddHandler(Phases phase, Action<RoomEventArgs> handler, Delegate subscribedHandler = null)
    {
        if (subscribedHandler != null)
        {
            if (!filteredHandlers.TryGetValue((phase, subscribedHandler), out var wrappers))
                filteredHandlers[(phase, subscribedHandler)] = wrappers = new List<Action<RoomEventArgs>>();
            wrappers.Add(handler);
        }

        // The first handler for a phase is stored directly; later handlers are combined into the
        // same multicast delegate.
        if (!eventHandlers.ContainsKey(phase))
        {
            eventHandlers[phase] = handler;
        }
        else
        {
            eventHandlers[phase] += handler;
        }
    }

    /// <summary>
    /// Removes the handler from the phase, whether it was subscribed with filtering (its wrappers
    /// are removed) or without.
    /// </summary>
    public static void Unsubscribe(Phases phase, Action<RoomEventArgs> handler)
    {
        if (eventHandlers.ContainsKey(phase))
        {
            eventHandlers[phase] -= handler;

            if (filteredHandlers.Remove((phase, handler), out var wrappers))
            {
                foreach (var wrapper in wrappers)
                    eventHandlers[phase] -= wrapper;
            }
        }
    }

    // Public method to get the log queue
    public static string GetLog()
    {
        // Entries come out oldest first, one per line, each formatted as "room | attempt | phase".
        return string.Join("\n", eventLogQueue);
    }

    // Private method to add to the log queue
    private static void AddToLog(RoomEventArgs args)
    {
        // Reads AttemptCount at raise time, so events raised before ResetRoom increments it show
        // the previous attempt number.
        string roomName = args.RoomController.name;
        string attempt = args.RoomController.AttemptCount.ToString();
        string eventDetails = $"{roomName} | {attempt} | {args.Phase}";

        if (RoomManager.Instance.debugRoomPhases)
            DebugEditor.Log($"Room Phase Changed :: {roomName} >> {args.RoomController.CurrentPhase}", args.RoomController.gameObject);

        if (eventLogQueue.Count >= 10)
        {
            eventLogQueue.Dequeue();
        }

        eventLogQueue.Enqueue(eventDetails);
    }
}
