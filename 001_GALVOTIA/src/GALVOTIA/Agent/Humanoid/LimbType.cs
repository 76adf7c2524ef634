/*
 * Enums for left/right side, limb kind and forward/backward position. LimbType values are powers
 * of two, so masks combine, e.g. Hand | Foot = 12.
 */
using System;

namespace GALVOTIA.Agent.Humanoid
{
    [Serializable]
    public enum LimbSide
    {
        Left = 0,
        Right = 1,
        Center = 2,
    };

    public enum LimbType
    {
        Body = 1,
        Head = 2,
        Hand = 4,
        Foot = 8,
    };

    [Serializable]
    public enum zLimbSide
    {
        Forward = 0,
        Backward = 1,
        Center = 2,
    };
}
