using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Remembers which unit grid tiles of the room the agent has reached this attempt, for the
/// exploration reward of MazeRewards. The set is cleared at the start of every attempt.
/// </summary>
public class MazeHandler : AgentHandler
{
    /// <summary>
    /// Tiles in room-local grid coordinates (x, z); a key is present once the tile was reached.
    /// </summary>
    public Dictionary<Vector2Int, bool> tilesExplored = new Dictionary<Vector2Int, bool>();

    public override int GetPriority() => 0;

    public override void HandleAttemptStart()
    {
        tilesExplored.Clear();
    }
}
