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
        /// <summary>The humanoid scene of <see cref="HumanoidTests"/>, started: the agent has initialized.</summary>
        private static GALVOTIAAgentController Started(out AgentRigHumanoid rig, bool recording = false, Action<AgentRigHumanoid> addToRig = null)
        {
            var agent = HumanoidTests.Scene(out rig, recording, root => addToRig?.Invoke(root.GetComponentInChildren<AgentRigHumanoid>(true)));
            HumanoidTests.Start(agent);
            return agent;
        }

        private static HumanoidLimb Get(AgentRigHumanoid rig, string name) => rig.transform.Find(name).GetComponent<HumanoidLimb>();

        // A ragdolled limb (as after the agent was disabled) still takes its slots, so the head reads its own.
        [Fact]
        public void ARagdolledLimbStillTakesItsActions()
        {
            var agent = Started(out var rig);
            Get(rig, "Foot_L").RagdollLimb();

            // In name order Chest takes none, Foot_L, Foot_R, Hand_L and Head three each: Head's swing is slot 9.
            agent.GetComponentInChildren<HumanoidJointController>().ActivateContinuous(new float[] { 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, 0 });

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
