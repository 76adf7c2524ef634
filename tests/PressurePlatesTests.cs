/*
 * Scene tests for the humanoid abilities, pressure plates, bombs, mines, thrusters and the room
 * modifiers that run at each attempt start. Each test builds its objects in code, advances the
 * engine with EngineLoop.Step or EngineLoop.Run, and then checks physics or room state. The Room
 * helpers put a room component of the requested type under a manager along with two humanoids,
 * Albert at the origin and Kai at x = 3. The manager stays inactive until the caller's extra
 * objects are added. AgentWithAbility and Thrusters likewise fill fields before the object is
 * activated. Private fields are written by name through Set.
 */
using System.Reflection;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Scene;
using GALVOTIA.Scene.Helpers;
using GALVOTIA.Video.ObnozoTesting;
using TMPro;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using GALVOTIA.Video.V013;
using GALVOTIA.Video.V014;
using GALVOTIA.Video.V016;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Issue 12: pressure plates, ball and wheel abilities, mines, thrusters and bombs.</summary>
    public class PressurePlatesTests : SceneTest
    {
        /// <summary>
        /// Forwards to CubeBuild.Set. Every field these tests fill by name rather than by member
        /// access goes through here.
        /// </summary>
        private static void Set(object target, string field, object value) => CubeBuild.Set(target, field, value);

        /// <summary>A training room of the given type under a RoomManager, with one humanoid agent.</summary>
        private static T Room<T>(out GALVOTIAAgentController agent, out AgentRigHumanoid rig) where T : RoomController
            => Room<T>(out agent, out rig, out _, out _);

        /// <summary>The same with a second agent, Kai, three units along x.</summary>
        private static T Room<T>(out GALVOTIAAgentController agent, out AgentRigHumanoid rig,
            out GALVOTIAAgentController kai, out AgentRigHumanoid kaiRig, System.Action<GameObject> addToRoom = null,
            bool recording = false, RewardProfile profile = null) where T : RoomController
        {
            // With no profile, the manager is built from the recording flag alone. With a profile,
            // both agent names are paired with that same profile, which the Obnozo test relies on
            // to read reward totals.
            var manager = profile == null ? FightPlatesBuild.Managers(recording)
                : FightPlatesBuild.Managers(recording, null, ("Albert", profile), ("Kai", profile));
            // The manager is kept inactive while the room, the agents and the callback's objects
            // are added beneath it, and it is switched on only at the end. This way nothing under
            // it starts with the scene half built.
            manager.gameObject.SetActive(false);
            var roomGo = new GameObject("Room");
            roomGo.transform.SetParent(manager.transform, false);
            // The room component is added while its parent chain is inactive, so its start-up
            // waits for the manager's activation at the end.
            var room = roomGo.AddComponent<T>();
            agent = FightPlatesBuild.Humanoid("Albert", roomGo.transform, Vector3.zero, out rig);
            // Kai stands three units along x. Tests that need him elsewhere, such as off the
            // Obnozo plate, move him inside the callback.
            kai = FightPlatesBuild.Humanoid("Kai", roomGo.transform, new Vector3(3, 0, 0), out kaiRig);
            foreach (var a in new[] { agent, kai })
            {
                // Each humanoid gets a BombAgentHandler child at its own origin. The bomb test
                // later expects a held bomb to sit exactly at this child's position.
                var bombHolder = new GameObject("BombHandler");
                bombHolder.transform.SetParent(a.transform, false);
                bombHolder.AddComponent<BombAgentHandler>();
            }
            // The callback runs while everything is still inactive, so the objects and fields it
            // sets are already in place when the components under the manager wake.
            addToRoom?.Invoke(roomGo);
            agent.gameObject.SetActive(true);
            // Kai is activated only when a callback is given. In the short overload only Albert is
            // switched on, so Albert is the one agent in play there.
            if (addToRoom != null) kai.gameObject.SetActive(true);
            manager.gameObject.SetActive(true);
            return room;
        }

        [Fact]
        public void V013RoomEndsTheAttemptWhenEveryAgentIsDead()
        {
            var room = Room<V013RoomController>(out var agent, out _);
            EngineLoop.Step(20);
            // After 20 steps the room is expected to be in AttemptStart. AttemptCount is read here
            // as the baseline for the next attempt.
            Assert.Equal(Phases.AttemptStart, room.CurrentPhase);
            int attempts = room.AttemptCount;

            // With Kai left inactive by the short overload, Albert's death alone must end the
            // attempt. It should do so within the 100 steps that follow.
            agent.KillAgent();
            EngineLoop.Step(100);

            Assert.True(room.AttemptCount > attempts);
            Assert.False(agent.isDead); // the next attempt brought the agent back
        }
    
        /// <summary>A free humanoid agent with the given ability on its ability controller, initialised.</summary>
        private static T AgentWithAbility<T>(out AgentRigHumanoid rig, System.Action<T> configure = null) where T : Component
        {
            // Managers is called only for its effect on the scene; its return value is not kept.
            FightPlatesBuild.Managers();
            var agent = FightPlatesBuild.Humanoid("Albert", null, Vector3.zero, out rig);
            // The controller is found with includeInactive, so the ability is added while the
            // agent is still off. This lets the configure callback run before anything wakes.
            var ability = agent.GetComponentInChildren<GALVOTIA.Agent.AgentAbilityController>(true).gameObject.AddComponent<T>();
            configure?.Invoke(ability);
            agent.gameObject.SetActive(true);
            // One step lets the agent and the ability start before the caller activates the
            // ability.
            EngineLoop.Step(1);
            return ability;
        }

        [Fact]
        public void BallRollPushesTheBallSidewaysByTheActions()
        {
            var roll = AgentWithAbility<BallRollAbility>(out var rig);
            var ball = rig.Limbs[0].Rigidbody;

            // Action 0 drives x and action 1 drives z, while y receives nothing.
            roll.ActivateContinuous(new[] { 1f, -0.5f });
            // One physics step applies the force. Using Δv = F·Δt/m gives 10 × 0.02 / 1 = 0.2 on x
            // and −5 × 0.02 / 1 = −0.1 on z, checked to three decimals.
            EngineLoop.Step(1);

            // strengthMultiplier 10: a force of (10, 0, -5) on a 1 kg body for one 0.02 s step
            Assert.Equal(0.2f, ball.linearVelocity.x, 3);
            Assert.Equal(0f, ball.linearVelocity.y, 3);
            Assert.Equal(-0.1f, ball.linearVelocity.z, 3);
        }

        [Fact]
        public void BallJumpOnlyJumpsFromTheGround()
        {
            // Before the agent wakes, the action spec is set to one discrete branch of size 2, so
            // Activate(1) is a valid choice for the jump.
            var jump = AgentWithAbility<BallJumpAbility>(out var rig, j =>
                j.GetComponentInParent<BehaviorParameters>(true).BrainParameters.ActionSpec = new ActionSpec(0, new[] { 2 }));
            var ball = rig.Limbs[0].Rigidbody;

            // The first jump is tried with nothing under the ball.
            jump.Activate(1);
            EngineLoop.Step(1);
            Assert.Equal(0f, ball.linearVelocity.y, 3); // in the air: no jump

            // The ground object carries both the "ground" tag and the Ground layer and is centred
            // on the ball, so the ball touches it at once. Two steps are given for IsGrounded to
            // register the contact.
            var ground = new GameObject("Ground") { tag = "ground" };
            ground.layer = LayerMask.NameToLayer("Ground");
            ground.AddComponent<BoxCollider>().size = new Vector3(5, 0.1f, 5);
            ground.transform.position = rig.Limbs[0].transform.position;
            EngineLoop.Step(2);
            Assert.True(rig.Limbs[0].IsGrounded);

            jump.Activate(1);
            EngineLoop.Step(1);
            Assert.True(ball.linearVelocity.y > 0);
        }

        [Fact]
        public void WheelFeetDriveTheFeetJointsOnTheChosenAxis()
        {
            var wheels = AgentWithAbility<WheelFeetAbility>(out var rig, w =>
            {
                // axisToSpinOn holds a value of the non-public nested enum Axis, so the value is
                // parsed by name through reflection rather than written as a literal.
                Set(w, "axisToSpinOn", System.Enum.Parse(w.GetType().GetNestedType("Axis", BindingFlags.NonPublic), "Y"));
                // Each foot limb is excluded from the joint controller before the agent wakes,
                // leaving the wheel ability's targets as the values read below.
                foreach (var limb in w.GetComponentInParent<GALVOTIAAgentController>(true).GetComponentsInChildren<HumanoidLimb>(true))
                    if (limb.LimbType == LimbType.Foot) limb.DisableLimbFromJointControllerControl = true;
            });

            // The left foot takes action 0 and the right foot takes action 1. Scaled by 10, they
            // give 0.5 × 10 = 5 and −1 × 10 = −10 on the chosen axis.
            wheels.ActivateContinuous(new[] { 0.5f, -1f });

            // Feet in name order: Foot_L then Foot_R; allStrengthMultiplier 10
            var left = rig.Limbs[14].GetComponent<WheelFoot>();
            var right = rig.Limbs[15].GetComponent<WheelFoot>();
            Assert.Equal(new Vector3(0, 5, 0), left.Joint.targetAngularVelocity);
            Assert.Equal(new Vector3(0, -10, 0), right.Joint.targetAngularVelocity);
            // When spinning on Y, the spring is read from angularYZDrive. The default-axis test
            // reads it from angularXDrive instead.
            Assert.Equal(50000f, left.Joint.angularYZDrive.positionSpring);

            // On Z each foot spins about the joint's z.
            Set(wheels, "axisToSpinOn", System.Enum.Parse(wheels.GetType().GetNestedType("Axis", BindingFlags.NonPublic), "Z"));
            // No step is taken here. ActivateContinuous has already written the joint targets by
            // the time the assertions read them.
            wheels.ActivateContinuous(new[] { 0.5f, -1f });
            Assert.Equal(new Vector3(0, 0, 5), left.Joint.targetAngularVelocity);
            Assert.Equal(new Vector3(0, 0, -10), right.Joint.targetAngularVelocity);
        }

        [Fact]
        public void WheelFeetOnTheDefaultAxisSpinEachFootByItsOwnAction()
        {
            AgentWithAbility<WheelFeetAbility>(out var rig, w =>
            {
                w.GetComponentInParent<GALVOTIAAgentController>(true).Randomized = true; // random actions in [-1, 1]
                foreach (var limb in w.GetComponentInParent<GALVOTIAAgentController>(true).GetComponentsInChildren<HumanoidLimb>(true))
                    if (limb.LimbType == LimbType.Foot) limb.DisableLimbFromJointControllerControl = true;
            });
            // Two steps let the randomized agent act. Since each foot gets its own random action,
            // the two targets are expected to differ.
            EngineLoop.Step(2);

            var left = rig.Limbs[14].GetComponent<WheelFoot>().Joint;
            var right = rig.Limbs[15].GetComponent<WheelFoot>().Joint;
            Assert.Equal(50000f, left.angularXDrive.positionSpring);
            Assert.NotEqual(0f, left.targetAngularVelocity.x); // X spins about the joint's x, the axis its drive turns
            Assert.NotEqual(left.targetAngularVelocity.x, right.targetAngularVelocity.x);
        }

        [Fact]
        public void ThrustersPushAgainstTheirDirectionByTheMappedAction()
        {
            var body = new GameObject("Body").AddComponent<Rigidbody>();
            var thrusterGo = new GameObject("Thruster");
            // The thruster is a child of the body whose velocity is checked.
            thrusterGo.transform.SetParent(body.transform, false);
            var thruster = thrusterGo.AddComponent<ThrusterEntity>();
            Set(thruster, "forceDirection", Vector3.down);
            var controller = Thrusters(thruster);

            controller.ActivateContinuous(new[] { 0f }); // maps to 0.5: 50 of maxForce 100
            // On the default 1 kg rigidbody, 50 N for one 0.02 s step gives 50 × 0.02 = 1 m/s.
            EngineLoop.Step(1);

            Assert.Equal(1f, body.linearVelocity.y, 3); // pushed up, against the downward thruster
        }

        [Fact]
        public void PistonLegsSetEachJointsDriveAndTargetFromTwoActions()
        {
            var piston = new GameObject("Piston").AddComponent<ConfigurableJoint>();
            // There is one joint with a linear limit of 0.4, and it is the only entry in
            // pistonJoints.
            piston.linearLimit = new SoftJointLimit { limit = 0.4f };
            var legsGo = new GameObject("Legs");
            var legs = legsGo.AddComponent<PistonLegsAbility>();
            Set(legs, "pistonJoints", new[] { piston });

            // No step follows. The joint's target position and y drive are read straight after the
            // call.
            legs.ActivateContinuous(new[] { 1f, 0f });

            Assert.Equal(0.4f, piston.targetPosition.y, 4); // full extension: the linear limit
            Assert.Equal(10000f, piston.yDrive.maximumForce, 1); // half of maxStrength 20000
        }
    
        [Fact]
        public void PressingTheDefaultPlateEndsTheRoom()
        {
            var room = Room<V013RoomController>(out var agent, out var rig);
            var plate = new GameObject("Plate");
            plate.transform.SetParent(room.transform, false);
            // The plate starts ten units from Albert with a solid box collider. The 20 steps that
            // follow must pass without the room starting to end.
            plate.transform.position = new Vector3(10, 0, 0);
            plate.AddComponent<BoxCollider>();
            plate.AddComponent<PressurePlateDefault>();
            EngineLoop.Step(20);
            Assert.False(room.PhaseController.IsEndingRoom);

            // Moving the plate onto the hips limb makes them overlap. Two steps should be enough
            // for the press to start ending the room.
            plate.transform.position = rig.Limbs[0].transform.position;
            EngineLoop.Step(2);

            Assert.True(room.PhaseController.IsEndingRoom);
        }

        [Fact]
        public void BombIsHandedOutCountsDownAndKillsItsHolder()
        {
            // bomb is captured by the callback so the test can read it after the room is built.
            Bomb bomb = null;
            var room = Room<V013RoomController>(out var albert, out var albertRig, out var kai, out _, roomGo =>
            {
                var managerGo = new GameObject("Bombs");
                managerGo.transform.SetParent(roomGo.transform, false);
                // initialTime of 3 s is the countdown that the final assertions time against.
                Set(managerGo.AddComponent<BombManager>(), "initialTime", 3f);
                var bombGo = new GameObject("Bomb");
                bombGo.transform.SetParent(managerGo.transform, false);
                bombGo.transform.position = new Vector3(0.5f, 0, 0); // nearer Albert
                bomb = bombGo.AddComponent<Bomb>();
            });

            // 5 s hold at the attempt start, then the 0.3 s hand-over
            EngineLoop.Run(5.5f);
            // The bomb at x = 0.5 is 0.5 from Albert and 2.5 from Kai. Albert, the nearer one, is
            // expected to hold it.
            Assert.Equal(albert, bomb.AgentCurrentlyAttachedTo.agent);
            Assert.False(albert.isDead);
            albert.transform.position += Vector3.forward; // the bomb rides on its holder, which has no attach point
            EngineLoop.Step(1);
            // One step after the move, the bomb is expected at the handler child's position rather
            // than where it was.
            Assert.Equal(albert.GetComponentInChildren<BombAgentHandler>().transform.position, bomb.transform.position);

            // This run reaches about 7.5 s and the next about 8.5 s. Counting from the hand-over
            // at about 5.3 s, that is roughly 2.2 s and 3.2 s of holding, on either side of
            // initialTime's 3 s.
            EngineLoop.Run(2f);
            Assert.False(albert.isDead);
            EngineLoop.Run(1f); // initialTime (3 s) runs out within the 10 s attempt
            Assert.True(albert.isDead);
            Assert.False(kai.isDead);
        }

        [Fact]
        public void TheBombHolderPassesTheBombToTheHumanoidItTouches()
        {
            Bomb bomb = null;
            var room = Room<V013RoomController>(out var albert, out var albertRig, out var kai, out var kaiRig, roomGo =>
            {
                var managerGo = new GameObject("Bombs");
                managerGo.transform.SetParent(roomGo.transform, false);
                // The BombManager keeps its defaults, and the bomb at the origin is nearer Albert
                // (0) than Kai (3).
                managerGo.AddComponent<BombManager>();
                var bombGo = new GameObject("Bomb");
                bombGo.transform.SetParent(managerGo.transform, false);
                bomb = bombGo.AddComponent<Bomb>();
            });
            EngineLoop.Run(5.5f);
            Assert.Equal(albert, bomb.AgentCurrentlyAttachedTo.agent);

            kaiRig.transform.position = albertRig.transform.position; // Kai walks into Albert
            // Half a second of overlap is given for the touch to move the bomb to Kai.
            EngineLoop.Run(0.5f);

            Assert.Equal(kai, bomb.AgentCurrentlyAttachedTo.agent);
        }
    
        /// <summary>A thruster controller with its thrusters set in the inspector, before it wakes.</summary>
        private static ThrusterController Thrusters(params ThrusterEntity[] thrusters)
        {
            var go = new GameObject("Thrusters");
            // The object is switched off before AddComponent, so the controller wakes on
            // SetActive(true) with thrusters already set.
            go.SetActive(false);
            var controller = go.AddComponent<ThrusterController>();
            Set(controller, "thrusters", thrusters);
            go.SetActive(true);
            return controller;
        }

        [Fact]
        public void ThrustersIgnoreAnActionArrayOfTheWrongLength()
        {
            var body = new GameObject("Body").AddComponent<Rigidbody>();
            // Here the thruster sits on the body itself rather than on a child.
            var thruster = body.gameObject.AddComponent<ThrusterEntity>();
            Set(thruster, "forceDirection", Vector3.down);
            var controller = Thrusters(thruster);
            // ExpectError declares the message the call below is expected to log, because it
            // passes two actions for one thruster.
            ExpectError("Expected 1 actions, got 2");

            controller.ActivateContinuous(new[] { 1f, 1f });
            EngineLoop.Step(1);

            // Zero velocity shows that no force was applied at all, not even from the first value.
            Assert.Equal(Vector3.zero, body.linearVelocity);
        }

        [Fact]
        public void AnAbsentTrainingParameterReadsAsNull()
        {
            // A parameter that was never passed to the environment comes back null rather than as
            // a default value.
            Assert.Null(GALVOTIA.TrainingServer.TrainingParams.GetEnvironmentParameter("--pressure_plate_side"));
        }
    
        [Fact]
        public void EachAttemptStartReshapesThePressurePlateRooms()
        {
            GameObject left = null, right = null, bridge = null, wall = null, floor = null;
            Room<V013RoomController>(out _, out _, out _, out _, roomGo =>
            {
                // Each piece is parented to the room first, and its world position is set
                // afterwards.
                GameObject Piece(string name, Vector3 position)
                {
                    var go = new GameObject(name);
                    go.transform.SetParent(roomGo.transform, false);
                    go.transform.position = position;
                    return go;
                }
                left = Piece("Left", new Vector3(-2, 0, 0));
                right = Piece("Right", new Vector3(2, 0, 0));
                bridge = Piece("Bridge", Vector3.zero);
                wall = Piece("Wall", new Vector3(0, 1, 5));
                floor = Piece("Floor", new Vector3(0, -1, 0));
                var room1 = roomGo.AddComponent<Room1TrainingModifiers>();
                Set(room1, "leftObject", left);
                Set(room1, "rightObject", right);
                // With maxOuterAmount 1, the sides at ±2 are expected to move out to between 2 and
                // 3 on the right and between −3 and −2 on the left.
                room1.maxOuterAmount = 1f;
                var room2 = roomGo.AddComponent<Room2TrainingModifiers>();
                Set(room2, "bridge", bridge);
                room2.minWidth = 2f;
                room2.maxWidth = 3f;
                var room3 = roomGo.AddComponent<Room3TrainingModifiers>();
                Set(room3, "wall", wall);
                room3.minHeight = 0.5f;
                room3.maxHeight = 1f;
                var room4 = roomGo.AddComponent<Room4TrainingModifiers>();
                Set(room4, "floor", floor);
                room4.maxHeightToMoveUp = 0.5f;
                // Room5TrainingModifiers is added with its defaults and nothing assigned.
                roomGo.AddComponent<Room5TrainingModifiers>();
            });
            EngineLoop.Step(20);

            // The two sides move apart by the same amount, 0 to 1 outwards.
            float spread = right.transform.position.x - 2f;
            Assert.InRange(spread, 0f, 1f);
            Assert.Equal(-2f - spread, left.transform.position.x, 4);
            // The bridge's z scale is drawn from 2 to 3. The wall's y is expected between 1 + 0.5
            // and 1 + 1, and the floor's between −1 and −1 + 0.5. The wall's x scale is only
            // bounded between 0.5 and 1.5.
            Assert.InRange(bridge.transform.localScale.z, 2f, 3f);
            Assert.InRange(wall.transform.localScale.x, 0.5f, 1.5f);
            Assert.InRange(wall.transform.position.y, 1.5f, 2f);
            Assert.InRange(floor.transform.position.y, -1f, -0.5f);

            // The next attempt draws again from the first placement.
            float bridgeWidth = bridge.transform.localScale.z;
            // Twelve seconds carries the room past the current attempt into the next one. An
            // unchanged bridge width would mean nothing was drawn again.
            EngineLoop.Run(12f);
            Assert.NotEqual(bridgeWidth, bridge.transform.localScale.z);
            // Had the wall's offset been added onto the previous draw, its y could now exceed 2.
            Assert.InRange(wall.transform.position.y, 1.5f, 2f);
        }

        [Fact]
        public void AnInwardRangeSavedWithTheRoomMovesTheSidesInwards()
        {
            Transform left = null;
            Room<V013RoomController>(out _, out _, out _, out _, roomGo =>
            {
                var saved = new GameObject("Sides");
                // The template is built inactive and then cloned with Instantiate. maxInnerAmount,
                // set by name, must carry over into the copy that actually wakes.
                saved.SetActive(false);
                var side = new GameObject("Left");
                side.transform.SetParent(saved.transform, false);
                side.transform.position = new Vector3(-2, 0, 0);
                var modifiers = saved.AddComponent<Room1TrainingModifiers>();
                Set(modifiers, "leftObject", side);
                Set(modifiers, "maxInnerAmount", 1f);
                var loaded = Object.Instantiate(saved, roomGo.transform); // as the scene loads it
                loaded.SetActive(true);
                // The side that moves is looked up in the clone, not in the inactive template.
                left = loaded.transform.Find("Left");
            });
            EngineLoop.Step(20);

            // Moving inward from −2 by up to 1 puts x between −2 and −1. The bound of −1.999
            // rejects a side that did not move at all.
            Assert.InRange(left.position.x, -1.999f, -1f);
        }

        [Fact]
        public void InRecordingTheV014RoomExplodesItsAgentsOnItsAttemptAndRunsItsEndCameras()
        {
            GameObject startCams = null, endCams = null;
            var room = Room<V014RoomController>(out var albert, out var rig, out _, out _, roomGo =>
            {
                new GameObject("SoundProfile").AddComponent<SoundProfile>();
                foreach (var humanoid in roomGo.GetComponentsInChildren<AgentRigHumanoid>(true))
                {
                    humanoid.gameObject.AddComponent<HumanoidExplodeController>();
                    foreach (var limb in humanoid.GetComponentsInChildren<HumanoidLimb>(true))
                    {
                        // Every limb is given a mesh with 0.1-unit bounds and a MeshRenderer
                        // before the room wakes.
                        limb.gameObject.AddComponent<MeshFilter>().mesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one * 0.1f) };
                        limb.gameObject.AddComponent<MeshRenderer>();
                    }
                }
                var room = roomGo.GetComponent<V014RoomController>();
                // A 1 s timer ends each attempt quickly. Setting AttemptNumberAgentsExplodeOn to 1
                // makes the first attempt the one that explodes.
                room.MaxTimerTime = 1f;
                Set(room, "AttemptNumberAgentsExplodeOn", 1);
                roomGo.AddComponent<V014RoomEndSequencer>();
                var cameras = new GameObject("Cameras");
                cameras.transform.SetParent(roomGo.transform, false);
                startCams = new GameObject("Start Cameras");
                endCams = new GameObject("End Cameras");
                var helper = cameras.AddComponent<RoomCameraHelper>();
                Set(helper, "roomStartCameraContainer", startCams);
                Set(helper, "roomEndCameraContainer", endCams);
            }, recording: true);
            var head = System.Array.Find(rig.Limbs, l => l.name == "Head");

            // The timer kills both agents each attempt; the cooldown with attempt count 1 blows them up.
            for (int i = 0; i < 1000 && head.GetComponent<Collider>().enabled; i++) EngineLoop.Step(1);
            Assert.Equal(1, room.AttemptCount);
            Assert.True(albert.isDead);
            Assert.False(head.GetComponent<Collider>().enabled);
            Assert.True(rig.transform.Find("Exploded_Head").gameObject.activeSelf);

            // The loop waits for RoomEnd, then one more step runs before the camera containers are
            // checked.
            room.Helper.EndRoom(RoomControllerHelper.EndType.AfterAttempt);
            for (int i = 0; i < 1000 && room.CurrentPhase != Phases.RoomEnd; i++) EngineLoop.Step(1);
            EngineLoop.Step(1);
            Assert.False(startCams.activeSelf);
            Assert.True(endCams.activeSelf);

            // At 40% of ExtraTime plus 0.1 s, the start cameras are expected back on and the end
            // cameras off.
            EngineLoop.Run(room.ExtraTime * 0.4f + 0.1f);
            Assert.True(startCams.activeSelf);
            Assert.False(endCams.activeSelf);
        }

        [Fact]
        public void AMineIgnoringALimbsColliderLeavesThatLimbAlive()
        {
            FightPlatesBuild.Managers();
            var agent = FightPlatesBuild.Humanoid("Albert", null, Vector3.zero, out var rig);
            agent.gameObject.SetActive(true);
            EngineLoop.Step(2);
            var hips = rig.Limbs[0];

            var mine = new GameObject("Mine");
            // The mine stays inactive until IgnoreOtherCollider holds the hips collider, so it
            // wakes overlapping the hips with that pair already ignored.
            mine.SetActive(false);
            mine.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
            mine.transform.position = hips.transform.position;
            mine.AddComponent<Mine>();
            mine.AddComponent<IgnoreOtherCollider>().other = hips.GetComponent<Collider>();
            mine.SetActive(true);
            EngineLoop.Step(2);
            Assert.False(agent.isDead);

            mine.transform.position = rig.Limbs[3].transform.position; // another limb
            EngineLoop.Step(2);
            Assert.True(agent.isDead);
        }

        [Fact]
        public void TheObnozoRoomShowsItsArgumentsObservesThePlateAndRewardsItsPress()
        {
            GameObject plate = null;
            TextMeshProUGUI debugText = null;
            // One profile holding ObnozoTestingRewards is shared by both agents. That is where
            // Albert's "Button Press" total later comes from.
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(ScriptableObject.CreateInstance<ObnozoTestingRewards>());
            var room = Room<ObnozoTestingRoomController>(out var albert, out var rig, out _, out _, roomGo =>
            {
                var room = roomGo.GetComponent<ObnozoTestingRoomController>();
                plate = new GameObject("Pressure Plate");
                plate.transform.SetParent(roomGo.transform, false);
                // The plate's collider is a trigger, and HumanoidPP is given the room as rc.
                plate.AddComponent<BoxCollider>().isTrigger = true;
                plate.AddComponent<HumanoidPP>().rc = room;
                var plateTop = new GameObject("Top");
                plateTop.transform.SetParent(plate.transform, false);
                plateTop.AddComponent<MeshRenderer>();
                room.pressurePlate = plate;
                var debug = new GameObject("Debug");
                debugText = debug.AddComponent<TextMeshProUGUI>();
                room.debugScreenTest = debug.AddComponent<TestingDebug>();
                foreach (var agentGo in roomGo.GetComponentsInChildren<GALVOTIAAgentController>(true))
                {
                    if (agentGo.AgentName == "Kai") agentGo.transform.position = new Vector3(0, 0, -3); // off the plate
                    agentGo.gameObject.AddComponent<ObnozoTestingHandler>();
                    foreach (var limb in agentGo.GetComponentsInChildren<HumanoidLimb>(true))
                        limb.tag = "bodypart";
                }
            }, profile: profile);
            EngineLoop.Step(20);

            // No training arguments: the default text, and the plate on the right.
            Assert.Equal("dafaultdebuginput", debugText.text);
            Assert.Equal(new Vector3(3.5f, 1.5f, 0), plate.transform.localPosition);
            var handler = albert.GetHandlerOfType<ObnozoTestingHandler>();
            // The handler measures from the plate to the rig's average position. Observation index
            // 3 is the distance from the room's origin to the rig's main transform.
            Assert.Equal(Vector3.Distance(plate.transform.position, rig.AvgPosition), handler.currentDistToTarget, 3);
            Assert.Equal(Vector3.Distance(room.transform.position, rig.MainTransform.position), albert.LastObservations.Observations[3], 3);

            int attempts = room.AttemptCount;
            var plateColor = plate.GetComponentInChildren<MeshRenderer>().material.color;
            string totalsAtCooldown = ""; // the press ends the attempt, whose totals are cleared as the next one starts
            // The cooldown callback copies Albert's totals at that moment, before the next attempt
            // clears them.
            PhasePublisher.Subscribe(Phases.AttemptCooldown, _ => totalsAtCooldown = albert.GetRewardTotalsString(), false);
            plate.transform.position = rig.Limbs[0].transform.position;
            EngineLoop.Step(2);
            Assert.NotEqual(plateColor, plate.GetComponentInChildren<MeshRenderer>().material.color); // pressed
            // A hundred steps let the press end the attempt and the next attempt begin.
            EngineLoop.Step(100);

            Assert.Equal(attempts + 1, room.AttemptCount);
            // The copied totals must contain the exact line "total Button Press: 1", newline
            // included, so the press counts exactly once.
            Assert.Contains("total Button Press: 1\n", totalsAtCooldown);
        }
    }
}
