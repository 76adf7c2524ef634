/*
 * Sets all three angular or all three linear motion axes of a ConfigurableJoint to one shared mode
 * in a single call.
 */
using UnityEngine;

namespace GALVOTIA.Physic
{
    public static class JointExtensions
    {
        public static void SetAllAngularMotion(this ConfigurableJoint cj, ConfigurableJointMotion motion)
        {
            // A null or destroyed joint is skipped without throwing, so callers need not check
            // first.
            if (cj == null)
                return;

            cj.angularXMotion = motion;
            cj.angularYMotion = motion;
            cj.angularZMotion = motion;
        }

        public static void SetAllLinearMotion(this ConfigurableJoint cj, ConfigurableJointMotion motion)
        {
            if (cj == null)
                return;

            cj.xMotion = motion;
            cj.yMotion = motion;
            cj.zMotion = motion;
        }
    }
}
