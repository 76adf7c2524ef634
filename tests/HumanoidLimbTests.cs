using System;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Humanoid;
using Unity.MLAgents.Policies;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Humanoid limbs: their drives, joint angles and dismemberment, the joint controller's actions, bounds and debris.</summary>
    public class HumanoidLimbTests : SceneTest
    {
        /// <summary>
        /// A RoomManager with a OneCubeRoom holding one humanoid agent: a Chest (Body) whose joint has
        /// no connected body, and a Head, a Hand_L and a Foot_L joined to it, each limited about X
        /// (-30..60) and Y (±20), and a HumanoidJointController. Started: the agent has initialized.
        /// </summary>
        private static GALVOTIAAgentController Started(out AgentRigHumanoid rig, bool recording = false, Action<AgentRigHumanoid> addToRig = null)
        {
            var managers = new GameObject("RoomManager");
            managers.SetActive(false);
            managers.AddComponent<RoomManager>().GlobalRecordingSettings.Recording = recording;
            var rewards = new GameObject("RewardManager");
            rewards.transform.SetParent(managers.transform);
            rewards.AddComponent<RewardManager>().rewardProfiles.Add(new RewardManager.AgentRewardProfile
                { agentName = "Humanoid", rewardProfile = ScriptableObject.CreateInstance<RewardProfile>() });
            var room = new GameObject("Room");
            room.transform.SetParent(managers.transform);
            room.AddComponent<OneCubeRoom>();

            var root = new GameObject("Humanoid");
            root.transform.SetParent(room.transform);
            root.AddComponent<BehaviorParameters>();
            var agent = root.AddComponent<GALVOTIAAgentController>();
            agent.AgentInfo = ScriptableObject.CreateInstance<GALVOTIAAgentInfo>();
            agent.AgentInfo.AgentName = "Humanoid";
            agent.AgentInfo.RigType = RigType.Humanoid;
            var rigGo = new GameObject("Rig");
            rigGo.transform.SetParent(root.transform);
            rig = rigGo.AddComponent<AgentRigHumanoid>();
            rig.forwardSpawnAngleX = rig.backwardSpawnAngleX = rig.halfAngleY = rig.maxSpawnVelocity = 0f;
            var chest = Limb(rigGo.transform, "Chest", LimbType.Body, new Vector3(0, 1.2f, 0), null);
            Limb(rigGo.transform, "Head", LimbType.Head, new Vector3(0, 1.6f, 0), chest);
            Limb(rigGo.transform, "Hand_L", LimbType.Hand, new Vector3(-0.5f, 1.2f, 0), chest);
            Limb(rigGo.transform, "Foot_L", LimbType.Foot, new Vector3(-0.2f, 0.1f, 0), chest);
            var abilities = new GameObject("Abilities");
            abilities.transform.SetParent(root.transform);
            abilities.AddComponent<AgentAbilityController>();
            abilities.AddComponent<HumanoidJointController>();
            addToRig?.Invoke(rig);

            managers.SetActive(true);
            EngineLoop.Step(3);
            Assert.True(agent.HasInitialized);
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
            joint.xMotion = joint.yMotion = joint.zMotion = joint.angularZMotion = ConfigurableJointMotion.Locked;
            joint.angularXMotion = joint.angularYMotion = ConfigurableJointMotion.Limited;
            joint.lowAngularXLimit = new SoftJointLimit { limit = -30 };
            joint.highAngularXLimit = new SoftJointLimit { limit = 60 };
            joint.angularYLimit = new SoftJointLimit { limit = 20 };
            var limb = go.AddComponent<HumanoidLimb>();
            limb.LimbType = type;
            limb.IsMainLimb = type == LimbType.Body || type == LimbType.Head;
            return rb;
        }

        private static HumanoidLimb Get(AgentRigHumanoid rig, string name) => rig.transform.Find(name).GetComponent<HumanoidLimb>();

        // A ragdolled limb (as after the agent was disabled) still takes its slots, so the head reads its own.
        [Fact]
        public void ARagdolledLimbStillTakesItsActions()
        {
            var agent = Started(out var rig);
            Get(rig, "Foot_L").RagdollLimb();

            // In name order Chest takes none, Foot_L, Hand_L and Head three each: Head's swing is slot 6.
            agent.GetComponentInChildren<HumanoidJointController>().ActivateContinuous(new float[] { 0, 0, 0, 0, 0, 0, 1, 0, 0 });

            Assert.Equal(60f, Get(rig, "Head").Joint.targetRotation.eulerAngles.x, 2);
        }

        // A limb whose joint drives in X and YZ mode (the joints' default) goes limp when the disabled agent ragdolls it.
        [Fact]
        public void RagdollingZeroesTheXAndYZDrives()
        {
            var agent = Started(out var rig);
            var joint = Get(rig, "Head").Joint;
            Assert.Equal(10000f, joint.angularXDrive.maximumForce); // half strength from the zero heuristic

            agent.DebugDisabled();
            EngineLoop.Step(1);

            Assert.Equal(0f, joint.angularXDrive.maximumForce);
            Assert.Equal(0f, joint.angularYZDrive.maximumForce);
        }

        // An axis left unset keeps its current target rotation, even a negative one.
        [Fact]
        public void AnUnsetAxisKeepsItsTargetRotation()
        {
            Started(out var rig);
            var head = Get(rig, "Head");
            head.Joint.targetRotation = Quaternion.Euler(0, -10, 0);

            head.SetJointTargetRotation(1f);

            Assert.Equal(Quaternion.Euler(60, -10, 0), head.Joint.targetRotation);
        }

        [Fact]
        public void JointAngleIsTheRotationRelativeToTheConnectedBody()
        {
            Started(out var rig);
            rig.transform.rotation = Quaternion.Euler(0, 90, 0);
            Get(rig, "Head").transform.localRotation = Quaternion.Euler(30, 0, 0);

            Assert.Equal(Quaternion.Euler(30, 0, 0), Get(rig, "Head").JointAngle);
        }

        // Dismembering the chest marks the limbs joined to it; the reset lets them drive again.
        [Fact]
        public void AResetRestoresTheLimbsDismemberedWithTheirParent()
        {
            var agent = Started(out var rig, addToRig: r =>
            {
                var profile = new GameObject("SoundProfile").AddComponent<SoundProfile>();
                profile.limbPopOff = profile.handHit1 = profile.handHit2 = profile.gameObject.AddComponent<AudioSource>();
            });
            var head = Get(rig, "Head");
            Get(rig, "Chest").Dismember();
            EngineLoop.Step(1);
            Assert.True(head.IsDismembered);
            Assert.Equal(0f, head.Strength);

            agent.ResetAgent(new AgentSpawnData());
            EngineLoop.Step(1);

            Assert.False(head.IsDismembered);
            Assert.Equal(10000f, head.Strength);
        }

        // A limb turned off the world axes, as an arm held out sideways, spreads the bounds along its length.
        [Fact]
        public void BoundsFollowARotatedLimb()
        {
            Started(out var rig, addToRig: r => r.gameObject.AddComponent<HumanoidBounds>());
            var hand = Get(rig, "Hand_L");
            hand.GetComponent<BoxCollider>().size = new Vector3(0.1f, 1f, 0.1f);
            hand.transform.rotation = Quaternion.Euler(0, 0, 90);

            var bounds = rig.GetComponent<HumanoidBounds>().TotalBounds;

            Assert.Equal(-1f, bounds.min.x, 4); // the arm from -1 to 0 along X
            Assert.Equal(1.65f, bounds.max.y, 4); // the head's top
        }

        // A scaled limb whose mesh lies off its pivot is cut into a full grid of debris.
        [Fact]
        public void AScaledOffCentreLimbIsCutIntoAFullGrid()
        {
            Started(out var rig, recording: true, addToRig: r =>
            {
                new GameObject("SoundProfile").AddComponent<SoundProfile>();
                r.gameObject.AddComponent<HumanoidExplodeController>();
                var head = Get(r, "Head").gameObject;
                head.transform.localScale = Vector3.one * 2;
                head.AddComponent<MeshFilter>().mesh = new Mesh { bounds = new Bounds(new Vector3(0, 0.2f, 0), Vector3.one * 0.1f) };
                head.AddComponent<MeshRenderer>();
            });

            Assert.Equal(27, rig.transform.Find("Exploded_Head").childCount); // 0.2 cut into 0.07 cells: 3 x 3 x 3
        }
    }
}
