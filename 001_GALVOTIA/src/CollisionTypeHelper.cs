/// <summary>
/// Maps a collider tag onto the CollisionType flag that stands for it.
/// </summary>
public static class CollisionTypeHelper
{
    /// <summary>
    /// "ground", "wall" and "obstacle" give their own flag; any other tag gives None, so it sets
    /// and clears nothing.
    /// </summary>
    public static CollisionType TagToCollisionType(string tag)
    {
        switch (tag)
        {
            case "ground": return CollisionType.Ground;
            case "wall": return CollisionType.Wall;
            case "obstacle": return CollisionType.Obstacle;
            default: return CollisionType.None;
        }
    }
}
