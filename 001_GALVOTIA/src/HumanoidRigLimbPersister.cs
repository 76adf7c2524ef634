/*
 * Leaves copies of a humanoid agent's limbs in the scene when it dies and removes them when an
 * attempt starts. On death each rig limb is cloned under a container parented to the agent. The
 * clones lose their joint, limb, fatigue, grabber and interaction components, so they no longer
 * act as part of the rig.
 */
using System;
using GALVOTIA.Physic;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Modules;
using GALVOTIA.Video.V012;
using UnityEngine;

public class HumanoidRigLimbPersister : Module
{
    private AgentRigHumanoid rig;
    private Transform limbsContainer;
    private FightingRoomController fightingRoom;

    protected override ModuleType GetModuleType() => ModuleType.Agent;

    protected override void Initialize() 
    {
        base.Initialize();

        rig = Agent.Rig as AgentRigHumanoid;
        fightingRoom = Agent.roomController as FightingRoomController;
        Agent.OnAgentKilled += () => { DuplicateLimbs(); };
        PhasePublisher.Subscribe(Phases.AttemptStart, () =>
        {
            // Destroying every child of the container removes all limb copies left by earlier
            // deaths.
            foreach (Transform child in limbsContainer)
            {
                Destroy(child.gameObject);
            }
        });

        limbsContainer = new GameObject("Limbs Container").transform;
        limbsContainer.SetParent(Agent.transform);
    }

    private void DuplicateLimbs()
    {
        // fightingRoom is the agent's room, so the persister needs a FightingRoomController as
        // its room.
        if (fightingRoom.AgentOnAStreak == Agent)
            return;

        foreach (HumanoidLimb limb in rig.Limbs)
        {
            // The true flag keeps the copy's world position, rotation and scale, so it appears
            // exactly where the limb was at death.
            GameObject limbCopy = Instantiate(limb.gameObject, limbsContainer, true);

            ConfigurableJoint limbCopyJoint = limbCopy.GetComponent<ConfigurableJoint>();
            // The joint is freed before it is removed, since Destroy only takes effect at the end
            // of the frame.
            limbCopyJoint.SetAllAngularMotion(ConfigurableJointMotion.Free);
            limbCopyJoint.SetAllLinearMotion(ConfigurableJointMotion.Free);

            Destroy(limbCopyJoint);
            Destroy(limbCopy.GetComponent<HumanoidLimb>());
            Destroy(limbCopy.GetComponent<LimbFatigue>());
            
            if (limbCopy.TryGetComponent(out Grabber grabber))
                Destroy(grabber);
            
            var trigger = limbCopy.GetComponentInChildren<AgentInteractionTrigger>();
            if (trigger) Destroy(trigger);
        }
    }
}
