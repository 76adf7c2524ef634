// Stand-in for UnityEngine's physics enums: ForceMode, RigidbodyConstraints, QueryTriggerInteraction, joint and material modes.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
    }

    // UseGlobal behaves as Unity's default (queries hit triggers).
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1 }

    public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }

    public enum RotationDriveMode { XYAndZ = 0, Slerp = 1 }

    public enum JointProjectionMode { None = 0, PositionAndRotation = 1 }

    public enum PhysicsMaterialCombine { Average = 0, Maximum = 3 }
}
