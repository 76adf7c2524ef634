/*
 * Holds the HumanoidLimb and ConfigurableJoint found on its own GameObject. Initialize looks them
 * up once; later calls return early.
 */
using GALVOTIA.Agent.Humanoid;
using UnityEngine;

namespace GALVOTIA.Video.V013
{
    public class WheelFoot : MonoBehaviour
    {
        public HumanoidLimb Limb;
        public ConfigurableJoint Joint;
        
        private bool hasInitialized;

        public void Initialize()
        {
            if (hasInitialized) { return; }
            Limb = GetComponent<HumanoidLimb>();
            Joint = GetComponent<ConfigurableJoint>();
            hasInitialized = true;
        }
    }
}
