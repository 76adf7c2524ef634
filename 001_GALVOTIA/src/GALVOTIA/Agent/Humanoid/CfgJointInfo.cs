/*
 * Wraps a ConfigurableJoint and reports which of its axes are Limited. The angular checks read
 * InitialMotionData, built from the joint in the constructor, while the linear checks read the
 * joint's current settings. DegreesOfFreedomCount counts the limited angular axes, 0 to 3, and
 * gives 0 when the joint or its connected body is missing.
 */
using UnityEngine;

namespace GALVOTIA.Agent.Humanoid {
    [System.Serializable]
    public class CfgJointInfo {
        [SerializeField]
        private ConfigurableJoint joint;

        public CfgJointInfo(ConfigurableJoint joint) {
            this.joint = joint;
            InitialMotionData = new ConfigurableJointMotionData(joint);
        }

        public ConfigurableJointMotionData InitialMotionData { get; private set; }

        /// <summary>
        /// Only Limited counts as used; Free and Locked axes both report false.
        /// </summary>
        public bool UsesXAngularMotion =>
            joint != null && InitialMotionData.UsesXAngularMotion == ConfigurableJointMotion.Limited;

        public bool UsesYAngularMotion =>
            joint != null && InitialMotionData.UsesYAngularMotion == ConfigurableJointMotion.Limited;

        public bool UsesZAngularMotion =>
            joint != null && InitialMotionData.UsesZAngularMotion == ConfigurableJointMotion.Limited;

        public bool UsesXLinearMotion =>
            joint != null && joint.xMotion == ConfigurableJointMotion.Limited;

        public bool UsesYLinearMotion =>
            joint != null && joint.yMotion == ConfigurableJointMotion.Limited;

        public bool UsesZLinearMotion =>
            joint != null && joint.zMotion == ConfigurableJointMotion.Limited;

        public int DegreesOfFreedomCount() {
            // If no joint, has no degrees of freedom
            if (joint == null) return 0;
            // If there is no connected body, it is not moveable
            if (joint.connectedBody == null) return 0;

            var sum = 0;

            // Linear axes are not counted. For example, a connected joint limited on angular X and
            // Z returns 2.
            if (UsesXAngularMotion) sum++;
            if (UsesYAngularMotion) sum++;
            if (UsesZAngularMotion) sum++;

            return sum;
        }
    }
}
