/*
 * Immutable pair of the phase that fired and the room it belongs to, handed to phase handlers.
 */
using System;

public class RoomEventArgs : EventArgs
{
    public Phases Phase { get; }
    public RoomController RoomController { get; }

    public RoomEventArgs(Phases phase, RoomController roomController)
    {
        Phase = phase;
        RoomController = roomController;
    }
}
