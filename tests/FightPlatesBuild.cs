using System.Collections.Generic;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Humanoid;
using Unity.MLAgents.Policies;
using UnityEngine;

namespace GALVOTIA.Tests
{
    /// <summary>
    /// Builds what a fighting or pressure-plate scene holds: the managers and humanoid agents with
    /// the limb names the fighting handler looks up.
    /// </summary>
    internal static class FightPlatesBuild
    {
        public static readonly string[] LimbNames =
        {
            "Hips", "Waist", "Chest", "Head", "Bicep_L", "Bicep_R", "Forearm_L", "Forearm_R", "Hand_L", "Hand_R",
            "Thigh_L", "Thigh_R", "Shin_L", "Shin_R", "Foot_L", "Foot_R"
        };

        /// <summary>A RoomManager (training unless recording) and a RewardManager with the given profiles.</summary>
        public static RoomManager Managers(bool recording = false, Transform roomManagerParent = null,
            params (string name, RewardProfile profile)[] profiles)
        {
            var go = new GameObject("Managers");
            go.SetActive(false);
            var roomManager = go.AddComponent<RoomManager>();
            roomManager.GlobalRecordingSettings.Recording = recording;
            var rewardManager = new GameObject("RewardManager").AddComponent<RewardManager>();
            // Every agent has a profile in a scene; an empty one unless the test gives its own.
            if (profiles.Length == 0)
                profiles = new[] { ("Albert", ScriptableObject.CreateInstance<RewardProfile>()), ("Kai", ScriptableObject.CreateInstance<RewardProfile>()) };
            foreach (var (name, profile) in profiles)
                rewardManager.rewardProfiles.Add(new RewardManager.AgentRewardProfile { agentName = name, rewardProfile = profile });
            go.SetActive(true);
            return roomManager;
        }

        /// <summary>
        /// A humanoid agent: the controller with its behaviour, a rig of named limbs chained by
        /// joints (each limb joined to the one before it), and an ability controller. The returned
        /// object is inactive, so the caller adds handlers and abilities before activating it.
        /// </summary>
        public static GALVOTIAAgentController Humanoid(string agentName, Transform parent, Vector3 position,
            out AgentRigHumanoid rig, params string[] limbNames)
        {
            if (limbNames.Length == 0) limbNames = LimbNames;

            var root = new GameObject(agentName);
            root.SetActive(false);
            root.transform.SetParent(parent, false);
            root.transform.position = position;
            root.AddComponent<BehaviorParameters>();
            var agent = root.AddComponent<GALVOTIAAgentController>();
            var info = ScriptableObject.CreateInstance<GALVOTIAAgentInfo>();
            info.AgentName = agentName;
            info.RigType = RigType.Humanoid;
            agent.AgentInfo = info;

            var rigGo = new GameObject("Rig");
            rigGo.transform.SetParent(root.transform, false);
            rig = rigGo.AddComponent<AgentRigHumanoid>();

            Rigidbody previous = null;
            var bodies = new List<Rigidbody>();
            for (int i = 0; i < limbNames.Length; i++)
            {
                var limbGo = new GameObject(limbNames[i]);
                limbGo.transform.SetParent(rigGo.transform, false);
                limbGo.transform.localPosition = new Vector3(0, 0.1f * (i + 1), 0);
                var rb = limbGo.AddComponent<Rigidbody>();
                var box = limbGo.AddComponent<BoxCollider>();
                box.size = new Vector3(0.05f, 0.05f, 0.05f);
                limbGo.AddComponent<ConfigurableJoint>();
                var limb = limbGo.AddComponent<HumanoidLimb>();
                limb.IsMainLimb = true;
                limb.LimbType = limbNames[i].StartsWith("Foot") ? LimbType.Foot : limbNames[i] == "Chest" ? LimbType.Body : limbNames[i] == "Head" ? LimbType.Head : limb.LimbType;
                bodies.Add(rb);
                previous = rb;
            }

            // Each limb is joined to the one before it; the first to the second.
            for (int i = 0; i < bodies.Count; i++)
                bodies[i].GetComponent<ConfigurableJoint>().connectedBody = bodies[i == 0 ? 1 % bodies.Count : i - 1];

            var abilities = new GameObject("Abilities");
            abilities.transform.SetParent(root.transform, false);
            abilities.AddComponent<AgentAbilityController>();
            return agent;
        }
    }
}
