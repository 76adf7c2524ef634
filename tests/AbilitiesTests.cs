using System;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Agent.Cube;
using GALVOTIA.Examples;
using GALVOTIA.Modules;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static GALVOTIA.Tests.CubeBuild;

namespace GALVOTIA.Tests
{
    /// <summary>
    /// Abilities, cube agent and agent modules (issue 4): a one-cube room with an Albert cube
    /// standing on the ground, its abilities driven by keys through the agent's heuristic.
    /// </summary>
    public class AbilitiesTests : SceneTest
    {
        private readonly GALVOTIAAgentInfo albertInfo = Info("Albert");
        private RoomManager manager;
        private OneCubeRoom room;
        private GALVOTIAAgentController albert;
        private Rigidbody rb;
        private Keyboard keyboard;

        /// <summary>
        /// The room with its ground and one Albert cube: a rig with a ground detector under it, the
        /// abilities the equip step adds (in buffer order), and the action spec they need.
        /// </summary>
        private void BuildRoom(Action<GameObject, GameObject> equip, int[] branches, int continuous = 0,
            bool recording = false)
        {
            manager = FightPlatesBuild.Managers(recording, null, ("Albert", ScriptableObject.CreateInstance<RewardProfile>()));
            room = Room<OneCubeRoom>(manager);
            room.MaxTimerTime = 1000;

            var ground = Child("Ground", room.transform, new Vector3(0, -0.5f, 0));
            ground.tag = "ground";
            ground.layer = LayerMask.NameToLayer("Ground");
            ground.AddComponent<BoxCollider>().size = new Vector3(40, 1, 40);

            Spawn(albertInfo, room.transform, new Vector3(0, 0.5f, 0));
            albert = Cube(albertInfo, room.transform, Vector3.zero, out var abilities);
            var rig = albert.GetComponentInChildren<AgentRigSimple>(true).gameObject;
            rb = rig.GetComponent<Rigidbody>();
            var feet = Child("Ground Detector", rig.transform, new Vector3(0, -0.5f, 0));
            var feetBox = feet.AddComponent<BoxCollider>();
            feetBox.isTrigger = true;
            feetBox.size = new Vector3(0.9f, 0.2f, 0.9f);
            feet.AddComponent<DetectGroundedController>();

            equip(rig, abilities);
            albert.GetComponent<BehaviorParameters>().BrainParameters.ActionSpec = new ActionSpec(continuous, branches);

            keyboard = new Keyboard();
            Keyboard.current = keyboard;
            room.gameObject.SetActive(true);
            EngineLoop.Step(10);
        }

        public override void Dispose()
        {
            Keyboard.current = null;
            base.Dispose();
        }

        [Fact]
        public void Scaffold()
        {
            BuildRoom((rig, abilities) =>
            {
                abilities.AddComponent<CubeMovementAbility>();
                abilities.AddComponent<CubeRotateAbility>();
            }, new[] { 3, 3 });

            Assert.True(albert.HasInitialized);
            Assert.True(albert.isGrounded);
            Assert.Equal(0.5f, rb.position.y, 3);
            keyboard.wKey.SetPressed(true);
            EngineLoop.Step(1);
            Assert.Equal(albert.moveSpeed, rb.linearVelocity.z, 3);
        }
    }
}
