using System.Linq;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Humanoid;
using Unity.MLAgents.Policies;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Issue 5: the humanoid rig, its joints and fatigue, the chest rewards and the legacy segment rig.</summary>
    public class HumanoidTests : SceneTest
    {
        /// <summary>
        /// A RoomManager with a OneCubeRoom holding one humanoid agent: a Chest (Body) with a Head,
        /// a Hand and two Feet joined to it, each joint limited about X (-30..60) and Y (±20), and a
        /// HumanoidJointController. Returns the agent still inactive so handlers can be added.
        /// </summary>
        private static GALVOTIAAgentController Scene(out AgentRigHumanoid rig, params RewardModule[] modules)
        {
            var managers = new GameObject("RoomManager");
            managers.SetActive(false);
            managers.AddComponent<RoomManager>();
            var rewards = new GameObject("RewardManager");
            rewards.transform.SetParent(managers.transform);
            var rewardManager = rewards.AddComponent<RewardManager>();
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.AddRange(modules);
            rewardManager.rewardProfiles.Add(new RewardManager.AgentRewardProfile { agentName = "Humanoid", rewardProfile = profile });

            var room = new GameObject("Room");
            room.transform.SetParent(managers.transform);
            room.AddComponent<OneCubeRoom>();

            var root = new GameObject("Humanoid");
            root.transform.SetParent(room.transform);
            root.AddComponent<BehaviorParameters>();
            var agent = root.AddComponent<GALVOTIAAgentController>();
            var info = ScriptableObject.CreateInstance<GALVOTIAAgentInfo>();
            info.AgentName = "Humanoid";
            info.RigType = RigType.Humanoid;
            agent.AgentInfo = info;

            var rigGo = new GameObject("Rig");
            rigGo.transform.SetParent(root.transform);
            rig = rigGo.AddComponent<AgentRigHumanoid>();
            var chest = Limb(rigGo.transform, "Chest", LimbType.Body, new Vector3(0, 1.2f, 0), null);
            Limb(rigGo.transform, "Head", LimbType.Head, new Vector3(0, 1.6f, 0), chest);
            Limb(rigGo.transform, "Hand_L", LimbType.Hand, new Vector3(-0.5f, 1.2f, 0), chest);
            Limb(rigGo.transform, "Foot_L", LimbType.Foot, new Vector3(-0.2f, 0.1f, 0), chest);
            Limb(rigGo.transform, "Foot_R", LimbType.Foot, new Vector3(0.2f, 0.1f, 0), chest);

            var abilities = new GameObject("Abilities");
            abilities.transform.SetParent(root.transform);
            abilities.AddComponent<AgentAbilityController>();
            abilities.AddComponent<HumanoidJointController>();
            root.SetActive(true);
            return agent;
        }

        private static Rigidbody Limb(Transform rig, string name, LimbType type, Vector3 position, Rigidbody parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(rig);
            go.transform.localPosition = position;
            var rb = go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            var joint = go.AddComponent<ConfigurableJoint>();
            joint.connectedBody = parent;
            joint.xMotion = joint.yMotion = joint.zMotion = ConfigurableJointMotion.Locked;
            joint.angularXMotion = ConfigurableJointMotion.Limited;
            joint.angularYMotion = ConfigurableJointMotion.Limited;
            joint.angularZMotion = ConfigurableJointMotion.Locked;
            joint.lowAngularXLimit = new SoftJointLimit { limit = -30 };
            joint.highAngularXLimit = new SoftJointLimit { limit = 60 };
            joint.angularYLimit = new SoftJointLimit { limit = 20 };
            var limb = go.AddComponent<HumanoidLimb>();
            limb.LimbType = type;
            limb.IsMainLimb = type == LimbType.Body || type == LimbType.Head;
            go.AddComponent<LimbFatigue>();
            return rb;
        }

        private static void Start(GALVOTIAAgentController agent)
        {
            agent.transform.root.gameObject.SetActive(true);
            EngineLoop.Step(3);
        }

        [Fact]
        public void JointControllerDrivesEachControllableLimb()
        {
            var agent = Scene(out var rig);
            agent.Randomized = true;
            Start(agent);
            Assert.True(agent.HasInitialized);
            EngineLoop.Step(5);

            // The chest's joint has no connected body: no actions, no strength, all motion free.
            var chest = rig.GetLimbOfType(LimbType.Body);
            Assert.Equal(0f, chest.Strength);
            Assert.Equal(ConfigurableJointMotion.Free, chest.Joint.angularXMotion);

            var driven = rig.ControllableLimbs().Where(l => l != chest).ToArray();
            Assert.Equal(4, driven.Length);
            Assert.Equal(4 * 3, agent.GetComponentInChildren<HumanoidJointController>().MultiAbilityInfo.NumContinuousActions);
            foreach (var limb in driven)
            {
                Assert.NotEqual(Quaternion.identity, limb.Joint.targetRotation);
                Assert.InRange(limb.Strength, 0f, limb.SetMaxJointForce);
                Assert.True(limb.HasLimbFatigue(out var fatigue));
                Assert.True(fatigue.Fatigue > 0f);
            }
        }
    }
}
