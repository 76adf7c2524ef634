/*
 * Links each copycat limb under this object to the same-named limb of a target agent's rig. Start
 * gathers the child copycat limbs and the parent room, then subscribes to the RoomStart phase.
 * Only when that phase fires is the target agent found by name. For each copycat, a breadth-first
 * search of the target rig finds the child whose name matches the copycat's GameObject name and
 * hands over that child's HumanoidLimb and LimbFatigue.
 */
using GALVOTIA.Agent;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Video.V012;
using MoreMountains.Tools;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.InputSystem;
using Input = UnityEngine.Input;

namespace GALVOTIA.Video.V011
{
    public class AgentHumanoidRigCopycat : MonoBehaviour
    {
        [SerializeField] public  bool             matchLimits;
        private                  GALVOTIAAgentController targetAgent;
        private                  RoomController     room;
        [SerializeField] private GALVOTIAAgentInfo       targetAgentInfo;
        
        private AgentHumanoidRigCopycatLimb[] copycatLimbs;
        private void Start()
        {
            copycatLimbs = GetComponentsInChildren<AgentHumanoidRigCopycatLimb>();

            room = GetComponentInParent<RoomController>();
            PhasePublisher.Subscribe
            (
                Phases.RoomStart,
                () =>
                {
                    targetAgent = room.Helper.GetAgentByName(targetAgentInfo.AgentName, true);

                    //match target limbs to this object's limbs
                    foreach (var copycat in copycatLimbs)
                    {
                        var targetLimb = targetAgent.Rig.transform.MMFindDeepChildBreadthFirst(copycat.name).GetComponent<HumanoidLimb>();
                        copycat.targetLimb        = targetLimb;
                        copycat.targetLimbFatigue = targetLimb.GetComponent<LimbFatigue>();
                    }
                }
            );

        }
    }
}
