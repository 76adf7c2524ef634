/*
 * Collision categories as bit flags, so they combine, e.g. Ground | Wall = 3.
 */
using System;

[Flags]
public enum CollisionType
{
    None = 0,
    Ground = 1,
    Wall = 2,
    Obstacle = 4,
}
