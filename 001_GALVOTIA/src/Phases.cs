/// <summary>
/// Stages of a room and of each attempt within it, in declared order.
/// </summary>
public enum Phases
{
    RoomNotStarted,
    RoomStart,
    AttemptStart,
    AttemptEnd,
    AttemptCooldown,
    RoomEnd,
}
