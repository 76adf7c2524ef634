using UnityEngine;

/// <summary>
/// Marks a digital timer display of a room. The room helper finds the timers below the room, and
/// rooms such as BoxingRoom keep references to theirs.
/// </summary>
public class DigitalTimer : MonoBehaviour
{
}
