/*
 * Makes this object's ConfigurableJoint copy a target humanoid limb's joint on every physics step,
 * and can tint the mesh by that limb's fatigue. Awake caches this object's joint and the copycat
 * rig found in its parents. FixedUpdate then copies the target's target rotation, along with
 * either its angular motion limits or fully free motion, as the parent's matchLimits flag decides.
 * After that it sets the emission colour. Nothing runs until targetLimb is assigned.
 */
using GALVOTIA.Agent.Humanoid;
using UnityEngine;

namespace GALVOTIA.Video.V012
{
    public class AgentHumanoidRigCopycatLimb : MonoBehaviour
    {
        public bool shouldShowColors = true;
        public ConfigurableJoint Joint;
        public HumanoidLimb targetLimb;
        /// <summary>
        /// Read only when shouldShowColors is true, so it must be set in that case.
        /// </summary>
        public LimbFatigue targetLimbFatigue;
        private V011.AgentHumanoidRigCopycat rigCopycat;

        void Awake()
        {
            Joint = GetComponent<ConfigurableJoint>();
            rigCopycat = GetComponentInParent<V011.AgentHumanoidRigCopycat>();
        }

        void FixedUpdate()
        {
            if (!targetLimb) { return; }
            
            MatchRotation();
            
            if (!shouldShowColors) { return; }
            
            ShowFatigueColors();
        }
        
        private void MatchRotation()
        {
            if (rigCopycat.matchLimits)
            {
                Joint.angularXMotion = targetLimb.Joint.angularXMotion;
                Joint.angularYMotion = targetLimb.Joint.angularYMotion;
                Joint.angularZMotion = targetLimb.Joint.angularZMotion;
            }
            else
            {
                Joint.angularXMotion = ConfigurableJointMotion.Free;
                Joint.angularYMotion = ConfigurableJointMotion.Free;
                Joint.angularZMotion = ConfigurableJointMotion.Free;
            }

            Joint.targetRotation = targetLimb.Joint.targetRotation;
        }

        private void ShowFatigueColors()
        {
            Color limbColour = targetLimbFatigue.GetFatigueColor();

            // Reading .material gives this renderer its own material instance, so the emission
            // change tints only this limb.
            GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", limbColour);
        }
    }
}
