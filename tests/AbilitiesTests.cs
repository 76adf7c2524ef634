/*
 * Tests the cube's abilities and agent modules in a room with one cube standing on a ground box.
 * The cube is driven either by keys on a fresh Input System keyboard, which the agent's heuristic
 * reads during engine steps, or by action buffers handed straight to OnActionReceived. Each test
 * first calls BuildRoom, which fills the shared fields the test body reads. Its equip callback
 * runs before the action spec is set and before the room is activated, so anything it adds is
 * present on the first step. Tests that switch Application.isEditor on or create folders beside
 * the active scene undo this in finally blocks.
 */
using System;
using System.Reflection;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Agent.Cube;
using GALVOTIA.Examples;
using GALVOTIA.Modules;
using GALVOTIA.Video.V009;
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
        /// <summary>
        /// A single info object is used for both the spawn point and the cube, so the cube is
        /// placed where this info's spawn says.
        /// </summary>
        private readonly GALVOTIAAgentInfo albertInfo = Info("Albert");
        /// <summary>
        /// These fields are null until BuildRoom runs, and every test calls BuildRoom before it
        /// touches them.
        /// </summary>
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
            // The recording flag is passed through, and one reward profile is registered under the
            // same name the agent info uses.
            manager = FightPlatesBuild.Managers(recording, null, ("Albert", ScriptableObject.CreateInstance<RewardProfile>()));
            room = Room<OneCubeRoom>(manager);
            room.MaxTimerTime = 1000;

            // The 40 x 1 x 40 box is centred at y -0.5, so it spans y -1 to 0 and its top face is
            // the floor at height 0.
            var ground = Child("Ground", room.transform, new Vector3(0, -0.5f, 0));
            ground.tag = "ground";
            ground.layer = LayerMask.NameToLayer("Ground");
            ground.AddComponent<BoxCollider>().size = new Vector3(40, 1, 40);

            // The spawn point sits half a unit above that floor; the cube itself is created at the
            // room origin.
            Spawn(albertInfo, room.transform, new Vector3(0, 0.5f, 0));
            albert = Cube(albertInfo, room.transform, Vector3.zero, out var abilities);
            // The true argument searches inactive children too, which is needed because the room
            // is still inactive until the end of this method.
            var rig = albert.GetComponentInChildren<AgentRigSimple>(true).gameObject;
            rb = rig.GetComponent<Rigidbody>();
            // The thin trigger sits half a unit below the rig's centre and is 0.2 tall, so it
            // reaches from 0.6 to 0.4 below that centre; its 0.9-wide footprint is what touches
            // the floor.
            var feet = Child("Ground Detector", rig.transform, new Vector3(0, -0.5f, 0));
            var feetBox = feet.AddComponent<BoxCollider>();
            feetBox.isTrigger = true;
            feetBox.size = new Vector3(0.9f, 0.2f, 0.9f);
            feet.AddComponent<DetectGroundedController>();

            // Abilities are added here in the order the action buffer expects, so their branch
            // order matches the branch sizes set on the next line.
            equip(rig, abilities);
            // Each entry of branches is one discrete branch's number of choices; for example { 3,
            // 3 } gives two branches of three values each, and continuous sets the number of float
            // actions.
            albert.GetComponent<BehaviorParameters>().BrainParameters.ActionSpec = new ActionSpec(continuous, branches);

            // A new keyboard made current means key presses start from nothing; Input.SetKey also
            // mirrors its keys onto Keyboard.current, so both ways of pressing reach this same
            // keyboard.
            keyboard = new Keyboard();
            Keyboard.current = keyboard;
            room.gameObject.SetActive(true);
            // Ten steps after activation let the room start and the detector settle, so a test can
            // already expect the cube to be grounded.
            EngineLoop.Step(10);
        }

        public override void Dispose()
        {
            // Detaching the keyboard before the base teardown keeps any key this test left pressed
            // from carrying into the next test.
            Keyboard.current = null;
            base.Dispose();
        }

        /// <summary>Hands one step's actions to the agent, as the trained policy would.</summary>
        private void Act(int[] discrete, float[] continuous = null)
        {
            // ActionBuffers needs both arrays, so a missing continuous part becomes an empty
            // array.
            albert.OnActionReceived(new ActionBuffers(continuous ?? new float[0], discrete));
        }

        /// <summary>
        /// The angle between the object's up and world up: 0 when upright, 90 when lying on a side.
        /// </summary>
        private static float Tilt(Transform t) => Vector3.Angle(t.up, Vector3.up);

        // Job 1: moving and turning.
        [Fact]
        public void KeysMoveTheCubeForwardAndTurnIt()
        {
            BuildRoom((rig, abilities) =>
            {
                abilities.AddComponent<CubeMovementAbility>();
                abilities.AddComponent<CubeRotateAbility>();
            }, new[] { 3, 3 });
            Assert.True(albert.isGrounded);

            // With W held, five steps must bring the forward speed exactly to moveSpeed and carry
            // the rig more than 0.05 forward.
            keyboard.wKey.SetPressed(true);
            EngineLoop.Step(5);
            Assert.Equal(albert.moveSpeed, rb.linearVelocity.z, 3);
            Assert.True(rb.position.z > 0.05f);

            keyboard.wKey.SetPressed(false);
            // Releasing W must stop forward motion outright, while D sets the yaw speed to
            // turnSpeed times the fixed step, which after five steps must leave a heading between
            // 30 and 90 degrees.
            keyboard.dKey.SetPressed(true);
            EngineLoop.Step(5);
            Assert.Equal(0f, rb.linearVelocity.z, 3);
            Assert.Equal(albert.turnSpeed * Time.fixedDeltaTime, rb.angularVelocity.y, 3);
            Assert.InRange(rb.transform.eulerAngles.y, 30f, 90f);

            // Respawned on the same floor for the next attempt, the cube is still grounded and walks.
            keyboard.dKey.SetPressed(false);
            // After the reset the loop steps until the room reaches AttemptStart; if that phase
            // never comes, the loop never ends.
            room.Helper.ResetAttempt();
            while (room.CurrentPhase != Phases.AttemptStart) EngineLoop.Step();
            keyboard.wKey.SetPressed(true);
            EngineLoop.Step(5);
            // Only the horizontal speed is compared, since after respawning the cube may face a
            // direction that is not along z.
            Assert.Equal(albert.moveSpeed, new Vector3(rb.linearVelocity.x, 0, rb.linearVelocity.z).magnitude, 3);
        }

        // Job 1: an ability with no key keeps its slot, so the movement key lands in the movement slot.
        [Fact]
        public void AnAbilityWithoutAKeyKeepsItsHeuristicSlot()
        {
            BuildRoom((rig, abilities) =>
            {
                // LongJump comes first and has no key, so its branch keeps 0 while the movement
                // branch after it takes the W key.
                abilities.AddComponent<LongJump>();
                abilities.AddComponent<CubeMovementAbility>();
            }, new[] { 2, 3 });

            keyboard.wKey.SetPressed(true);
            EngineLoop.Step(5);

            // Branch 0 is the keyless jump and stays 0; branch 1 reads 1 for forward.
            Assert.Equal(0, albert.LastActions.DiscreteActions[0]);
            Assert.Equal(1, albert.LastActions.DiscreteActions[1]);
            Assert.Equal(albert.moveSpeed, rb.linearVelocity.z, 3);
        }

        // Job 1: the dodgeball turn, driven by the policy's action.
        [Fact]
        public void TheDodgeballRotationTurnsOnlyOnTheGround()
        {
            BuildRoom((rig, abilities) => abilities.AddComponent<DodgeballRotationAbility>(), new[] { 3 });

            // Act skips the heuristic: in this ability's three-way branch, 1 turns with negative
            // yaw and 0 stops the turn.
            Act(new[] { 1 });
            Assert.Equal(-albert.turnSpeed * Time.fixedDeltaTime, rb.angularVelocity.y, 3);
            Act(new[] { 0 });
            Assert.Equal(0f, rb.angularVelocity.y, 3);

            // Off the ground, even a turn choice of 2 leaves the yaw speed at 0.
            albert.isGrounded = false;
            Act(new[] { 2 });
            Assert.Equal(0f, rb.angularVelocity.y, 3);
        }

        // Job 2: jumping, with a spin on takeoff.
        [Fact]
        public void SpaceJumpsFromTheGroundOnceAndSignalsIt()
        {
            SpinOnJumpAbility spin = null;
            BuildRoom((rig, abilities) =>
            {
                abilities.AddComponent<JumpAbility>();
                spin = abilities.AddComponent<SpinOnJumpAbility>();
                // The spin is set to act about the y axis, so the takeoff spin shows up in
                // angularVelocity.y.
                spin.direction = SpinOnJumpAbility.Direction.y;
            }, new[] { 2 }, continuous: 1);
            // This is the continuous value the ability hands over while the heuristic runs; 0.5 is
            // positive, and the test expects a positive spin from it.
            spin.HeuristicsSetValue(0.5f);

            // A single step with Space held must give exactly jumpVelocity upward, raise the
            // jumped signal, start the spin and clear the grounded flag.
            keyboard.spaceKey.SetPressed(true);
            EngineLoop.Step(1);
            Assert.Equal(albert.jumpVelocity, rb.linearVelocity.y, 3);
            Assert.True(albert.AgentSignalHandler.IsSignalActive("jumped"));
            Assert.True(rb.angularVelocity.y > 0f);
            Assert.False(albert.isGrounded);

            // Held in the air: no second jump, and the signal is gone.
            EngineLoop.Step(5);
            // The vertical speed is still exactly jumpVelocity after five more steps, so nothing
            // here changes it, and in particular no second jump adds to it.
            Assert.Equal(albert.jumpVelocity, rb.linearVelocity.y, 3);
            Assert.False(albert.AgentSignalHandler.IsSignalActive("jumped"));
            Assert.False(albert.isGrounded);
        }

        // Job 2: the other jumps, chosen by the policy.
        [Fact]
        public void SuperLongAndDodgeballJumpsNeedTheGround()
        {
            DodgeballJumpAbility dodgeballJump = null;
            BuildRoom((rig, abilities) =>
            {
                abilities.AddComponent<SuperJumpAbility>();
                abilities.AddComponent<LongJump>();
                dodgeballJump = abilities.AddComponent<DodgeballJumpAbility>();
            }, new[] { 3, 2, 2 });

            // Branch 0 belongs to the super jump; its value 2 gives twice jumpVelocity.
            Act(new[] { 2, 0, 0 });
            Assert.Equal(albert.jumpVelocity * 2, rb.linearVelocity.y, 3);
            Assert.False(albert.isGrounded);

            // In the air, the long jump and dodgeball jump choices do nothing: vertical speed
            // stays doubled, there is no forward push and no dodgeball use is counted.
            Act(new[] { 0, 1, 1 });
            Assert.Equal(albert.jumpVelocity * 2, rb.linearVelocity.y, 3);
            Assert.Equal(0f, rb.linearVelocity.z, 3);
            Assert.Equal(0, dodgeballJump.numUses);

            // The grounded flag is set by hand so the long jump may fire; it gives jumpVelocity
            // upward and 3 forward.
            albert.isGrounded = true;
            Act(new[] { 0, 1, 0 });
            Assert.Equal(albert.jumpVelocity, rb.linearVelocity.y, 3);
            Assert.Equal(3f, rb.linearVelocity.z, 3);

            albert.isGrounded = true;
            // The dodgeball jump counts one use and leaves the ground.
            Act(new[] { 0, 0, 1 });
            Assert.Equal(1, dodgeballJump.numUses);
            Assert.False(albert.isGrounded);
        }

        // Job 2: the multi ability's branches (jump and move use the force of the step before).
        [Fact]
        public void TheMultiAbilityJumpsAndMovesFromItsBranches()
        {
            BuildRoom((rig, abilities) => abilities.AddComponent<AgentAbilityMultiTest>(), new[] { 3, 3 }, continuous: 3);

            // Ctrl raises the force to 1.5 from this step's continuous values on; the jump of the
            // same step still uses the force of the step before (1).
            Input.SetKey(KeyCode.Space, true);
            // Shift and Ctrl are pressed through Input.SetKey, which also mirrors them onto the
            // current keyboard as its shift and ctrl controls.
            Input.SetKey(KeyCode.LeftShift, true);
            Input.SetKey(KeyCode.LeftControl, true);
            EngineLoop.Step(1);
            Assert.Equal(2f, rb.linearVelocity.y, 3);
            // Off the ground it still jumps, now with the raised force.
            albert.isGrounded = false;
            EngineLoop.Step(1);
            Assert.Equal(5f, rb.linearVelocity.y, 3);

            // With Space released and W held, the vertical speed stays at 5 across two steps.
            Input.SetKey(KeyCode.Space, false);
            Input.SetKey(KeyCode.W, true);
            EngineLoop.Step(2);
            Assert.Equal(5f, rb.linearVelocity.y, 3);
            // The first step moves along the direction of the step before (none).
            Assert.Equal(1.5f * Time.fixedDeltaTime, rb.linearVelocity.z, 3);
        }

        /// <summary>The cube with a grab ability and an interaction trigger in front, a dodgeball just ahead.</summary>
        private GrabAbility BuildGrab(out Grabbable grabbable, out GALVOTIA.Video.V008.Dodgeball dodgeball)
        {
            // Out parameters cannot be assigned inside a lambda, so the callback fills these
            // locals and they are copied out afterwards.
            GrabAbility grab = null;
            Grabbable ballGrabbable = null;
            GALVOTIA.Video.V008.Dodgeball ballDodgeball = null;
            BuildRoom((rig, abilities) =>
            {
                new GameObject("Sounds").AddComponent<SoundProfile>();
                // The trigger is centred 0.75 ahead of the rig and is 0.5 deep, so it covers 0.5
                // to 1.0 ahead. The ball at z 1.2 with radius 0.25 has its near side at 0.95, so
                // the two overlap when the rig is at the room origin in z.
                var front = Child("Interaction Trigger", rig.transform, new Vector3(0, 0, 0.75f));
                var box = front.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(1, 1, 0.5f);
                front.AddComponent<AgentInteractionTrigger>();
                grab = abilities.AddComponent<GrabAbility>();

                var ball = Child("Ball", room.transform, new Vector3(0, 0.5f, 1.2f));
                ball.AddComponent<Rigidbody>();
                ball.AddComponent<SphereCollider>().radius = 0.25f;
                ballGrabbable = ball.AddComponent<Grabbable>();
                ballDodgeball = ball.AddComponent<GALVOTIA.Video.V008.Dodgeball>();
            }, new[] { 2 });
            grabbable = ballGrabbable;
            dodgeball = ballDodgeball;
            return grab;
        }

        // Job 3: grabbing.
        [Fact]
        public void FGrabsTheBallInFrontAndReleasingLetsGo()
        {
            var grab = BuildGrab(out var grabbable, out var dodgeball);

            // One step with F held must link the ball to the rig's body by a joint, mark it
            // grabbed, and make the dodgeball lethal with this cube as its last controller.
            keyboard.fKey.SetPressed(true);
            EngineLoop.Step(1);
            Assert.Same(grabbable, grab.grabbedObject);
            Assert.True(grabbable.isGrabbed);
            var joint = rb.GetComponent<ConfigurableJoint>();
            Assert.NotNull(joint);
            Assert.Same(grabbable.GetComponent<Rigidbody>(), joint.connectedBody);
            Assert.True(dodgeball.isLethal);
            Assert.Same(albert, dodgeball.LastAgentController);

            // Releasing F for one step must drop the ball and remove the joint.
            keyboard.fKey.SetPressed(false);
            EngineLoop.Step(1);
            Assert.Null(grab.grabbedObject);
            Assert.False(grabbable.isGrabbed);
            Assert.Null(rb.GetComponent<ConfigurableJoint>());
        }

        // Job 4: gravity added by hand.
        [Fact]
        public void GravityProcessorPullsTheCubeDown()
        {
            // The processor goes on a child of the agent, and the branch list is empty because no
            // ability needs an action.
            BuildRoom((rig, abilities) => Child("Gravity", albert.transform, Vector3.zero).AddComponent<GravityProcessor>(),
                new int[0]);
            var before = rb.linearVelocity.y;

            EngineLoop.Step(10);

            // Vertical speed must grow by exactly gravity times the fixed step once per step, ten
            // times in all, so each step adds one push and no more.
            Assert.Equal(before + Physics.gravity.y * Time.fixedDeltaTime * 10, rb.linearVelocity.y, 3);
        }

        // Job 4: levelling in the air.
        [Fact]
        public void MidAirStabilizerLevelsATiltedCubeInTheAir()
        {
            BuildRoom((rig, abilities) => Child("Stabilizer", albert.transform, Vector3.zero).AddComponent<MidAirStabilizer>(),
                new int[0]);
            // The rig is lifted 5 units with a 40-degree pitch and a 30-degree yaw.
            rb.transform.SetPositionAndRotation(new Vector3(0, 5, 0), Quaternion.Euler(40, 30, 0));
            // The first step's physics finds the cube off the ground; the next one levels a fifth.
            EngineLoop.Step(1);
            Assert.False(albert.isGrounded);
            Assert.Equal(40f, Tilt(rb.transform), 1);
            EngineLoop.Step(1);
            // Levelling a fifth of 40 degrees leaves 32, which lies inside the 30 to 34 range.
            Assert.InRange(Tilt(rb.transform), 30f, 34f);

            EngineLoop.Step(30);
            Assert.InRange(Tilt(rb.transform), 0f, 0.5f);
            // Levelling removes only the tilt; the 30-degree heading must survive.
            Assert.Equal(30f, rb.transform.eulerAngles.y, 1);
        }

        // Job 4: an ability switched on when its room starts.
        [Fact]
        public void EnableAbilityOnSpecificRoomTurnsTheJumpOnInItsRoom()
        {
            JumpAbility jump = null;
            BuildRoom((rig, abilities) =>
            {
                jump = abilities.AddComponent<JumpAbility>();
                // The ability starts switched off, so only the module can turn it on.
                jump.active = false;
                var module = Child("Enable Jump", albert.transform, Vector3.zero).AddComponent<EnableAbilityOnSpecificRoom>();
                // The module is given the name of the room's object, nameof(OneCubeRoom), to
                // compare against.
                Set(module, "roomGameObjectNameToEnableOn", nameof(OneCubeRoom));
                Set(module, "agentAbility", jump);
            }, new[] { 2 });

            // By the end of BuildRoom the room has started, and the module has already switched
            // the jump on.
            Assert.True(jump.active);
            keyboard.spaceKey.SetPressed(true);
            EngineLoop.Step(1);
            Assert.Equal(albert.jumpVelocity, rb.linearVelocity.y, 3);
        }

        // Job 5: the cube bursts into debris on a kill while recording and is whole again next attempt.
        [Fact]
        public void AKilledCubeExplodesIntoDebrisAndIsRestoredOnReset()
        {
            ExplodeController explode = null;
            GameObject body = null, debris = null, feet = null;
            BuildRoom((rig, abilities) =>
            {
                body = Child("Body", rig.transform, Vector3.zero);
                feet = rig.transform.Find("Ground Detector").gameObject;
                explode = albert.gameObject.AddComponent<ExplodeController>();
                debris = Child("Debris", albert.transform, Vector3.zero);
                debris.SetActive(false);
                // There are two debris pieces, spaced half a unit apart, each with its own body.
                for (var i = 0; i < 2; i++)
                {
                    var piece = Child("Piece", debris.transform, new Vector3(i * 0.5f, 0, 0));
                    piece.AddComponent<Rigidbody>();
                    piece.AddComponent<DebrisScript>();
                }
                explode.allDebris = debris;
                explode.agentPartsToHide = new System.Collections.Generic.List<GameObject> { body, feet };
            }, new int[0], recording: true);
            // The count is read before the kill so that exactly one more attempt can be expected
            // after the reset.
            var attempts = room.AttemptCount;

            // The one cube's death ends the attempt, and the room resets it in the same call:
            // the burst is looked at when the attempt ends.
            bool exploded = false, dead = false, debrisShown = false, bodyShown = true, feetOn = true, kinematic = false;
            // This stays null unless the handler runs, and then the comparison below fails.
            float[] debrisSpeeds = null;
            Action<RoomEventArgs> onAttemptEnd = args =>
            {
                exploded = explode.IsExploded;
                dead = albert.isDead;
                debrisShown = debris.activeSelf;
                debrisSpeeds = System.Array.ConvertAll(debris.GetComponentsInChildren<Rigidbody>(), piece => piece.linearVelocity.x);
                bodyShown = body.activeSelf;
                feetOn = feet.GetComponent<BoxCollider>().enabled;
                kinematic = rb.isKinematic;
            };
            // The handler captures the state at attempt end, because the reset that follows
            // happens inside the same KillAgent call.
            PhasePublisher.Subscribe(Phases.AttemptEnd, onAttemptEnd, true, room);
            // An x speed of 2 on the rig is what each debris piece is expected to carry on, giving
            // { 2, 2 }.
            rb.linearVelocity = new Vector3(2, 0, 0);
            try
            {
                albert.KillAgent();
            }
            finally
            {
                // Unsubscribing in finally keeps the handler from outliving this test, even if the
                // kill throws.
                PhasePublisher.Unsubscribe(Phases.AttemptEnd, onAttemptEnd);
            }

            Assert.True(exploded);
            Assert.True(dead);
            Assert.True(debrisShown);
            Assert.Equal(new[] { 2f, 2f }, debrisSpeeds);
            Assert.False(bodyShown);
            Assert.False(feetOn);
            Assert.True(kinematic);

            // Running 0.6 seconds covers the debris cooldown and the following reset, after which
            // everything hidden or frozen by the explosion is back.
            EngineLoop.Run(0.6f); // the cooldown shows the debris, then the reset restores the cube
            Assert.Equal(attempts + 1, room.AttemptCount);
            Assert.False(explode.IsExploded);
            Assert.False(albert.isDead);
            Assert.False(debris.activeSelf);
            Assert.True(body.activeSelf);
            Assert.True(feet.GetComponent<BoxCollider>().enabled);
            Assert.False(rb.isKinematic);
            Assert.False(albert.Disabled);
        }

        // Job 5: a cube stuck on its side rolls back upright.
        [Fact]
        public void ACubeTippedOnItsSideIsRightedAfterASecond()
        {
            AgentRecoverOnAllSides recover = null;
            BuildRoom((rig, abilities) => recover = rig.AddComponent<AgentRecoverOnAllSides>(), new int[0]);

            // A 90-degree roll about z lays the rig on its side, with a tilt of 90.
            rb.transform.rotation = Quaternion.Euler(0, 0, 90);
            // After two steps the cube counts as tipped over, but uprighting has not started yet.
            EngineLoop.Step(2);
            Assert.True(recover.IsTippedOver());
            Assert.False(recover.Uprighting);

            // About a second tipped over starts the uprighting, and roughly another second
            // finishes it within 1 degree of upright.
            EngineLoop.Run(1.1f);
            Assert.True(recover.Uprighting);

            EngineLoop.Run(1.1f);
            Assert.False(recover.Uprighting);
            Assert.InRange(Tilt(rb.transform), 0f, 1f);
            Assert.False(recover.IsTippedOver());
        }

        // Job 5: a frozen cube keeps its place whatever the keys say.
        [Fact]
        public void AFrozenCubeStaysWhereItIsUntilUnfrozen()
        {
            BuildRoom((rig, abilities) => abilities.AddComponent<CubeMovementAbility>(), new[] { 3 });
            var start = rb.position;

            // While frozen, five steps with W held must leave the position exactly unchanged, not
            // merely close.
            albert.Helper.FreezeRigidbody();
            keyboard.wKey.SetPressed(true);
            EngineLoop.Step(5);
            Assert.Equal(start, rb.position);

            // W stays held, so unfreezing alone must let the cube move more than 0.05 forward.
            albert.Helper.UnfreezeRigidbody();
            EngineLoop.Step(5);
            Assert.True(rb.position.z > start.z + 0.05f);
        }

        // Job 5: the eyes blink, and close on hitting a wall.
        [Fact]
        public void TheEyesBlinkAndCloseWhenTheCubeHitsAWall()
        {
            Animator eyes = null;
            BuildRoom((rig, abilities) =>
            {
                // Eyes are enabled on the manager before the room starts, so the eye controller
                // sees the setting at startup.
                manager.GlobalRecordingSettings.EnableEyes = true;
                var eyesGo = Child("Eyes", rig.transform, new Vector3(0, 0.2f, 0.5f));
                eyes = eyesGo.AddComponent<Animator>();
                var eyeController = eyesGo.AddComponent<GALVOTIAAgentBodyEyeController>();
                // The next blink comes after the wall is hit.
                eyeController.MinBlinkTime = eyeController.MaxBlinkTime = 5f;
            }, new int[0]);
            // Startup has already played the blink state.
            Assert.Equal("EyeBlink", eyes.CurrentState);

            // The wall is 1 deep, centred 3 ahead, so its near face is at z 2.5. At 5 units per
            // second the rig covers 2.5 units in the 0.5 seconds run below, enough to reach it.
            var wall = Child("Wall", room.transform, new Vector3(0, 0.5f, 3));
            wall.tag = "wall";
            wall.AddComponent<BoxCollider>().size = new Vector3(5, 2, 1);
            rb.linearVelocity = new Vector3(0, 0, 5);
            EngineLoop.Run(0.5f);

            Assert.Equal("EyeClose", eyes.CurrentState);
        }

        // Job 6: mimic learning walks through the models of the training folder.
        [Fact]
        public void MimicLearningMovesToTheNextModelAfterItsAttempts()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each run gets its own folder
            // name.
            var folder = "MimicTest_" + Guid.NewGuid().ToString("N");
            var scenePath = albertScenePath();
            var modelFolder = System.IO.Path.Combine(scenePath, folder, "Albert");
            System.IO.Directory.CreateDirectory(modelFolder);
            // The files are written out of order with empty contents. The expected walk is 1, 2,
            // 10, which is numeric order; a plain text sort would give 1, 10, 2.
            foreach (var number in new[] { 10, 1, 2 })
                System.IO.File.WriteAllText(System.IO.Path.Combine(modelFolder, $"Albert-{number}.onnx"), "");
            Application.isEditor = true;
            try
            {
                BuildRoom((rig, abilities) =>
                {
                    var settings = manager.GlobalMimicLearningSettings;
                    settings.EnableMimicLearning = true;
                    settings.TrainingFolder = folder;
                    settings.AttemptsPerModel = 2;
                    albert.GetComponent<BehaviorParameters>().BehaviorName = "Albert";
                }, new int[0]);

                var models = new System.Collections.Generic.List<string>();
                for (var attempt = 0; attempt < 6; attempt++)
                {
                    // The model name is recorded before each kill, so entry i is the model that
                    // ran attempt i.
                    models.Add(albert.BehaviorParameters.Model.name);
                    albert.KillAgent();
                    // Three seconds per attempt lets the kill's end of attempt and the reset
                    // finish before the next reading.
                    EngineLoop.Run(3f);
                }

                // The episode begun before the agent was initialized is not counted, so the first
                // model runs one attempt more.
                Assert.Equal(new[] { "Albert-1", "Albert-1", "Albert-1", "Albert-2", "Albert-2", "Albert-10" }, models);
                Assert.Equal("Albert-10", albert.BehaviorParameters.Model.name);
                // After the last number, mimic learning reports that it is on its final model.
                Assert.True(albert.MimicLearning.usingFinalModel);
            }
            finally
            {
                Application.isEditor = false;
                // The whole test folder is deleted even if an assertion failed, so no files are
                // left beside the scene.
                System.IO.Directory.Delete(System.IO.Path.Combine(scenePath, folder), true);
            }
        }

        // Rule: a held object refuses a second grab, and no joint is made.
        [Fact]
        public void AHeldBallCannotBeGrabbedAgain()
        {
            var grab = BuildGrab(out var grabbable, out _);
            // The ball is grabbed directly first, so the F press below meets a ball that is
            // already held.
            Assert.True(grabbable.Grab(albert));

            keyboard.fKey.SetPressed(true);
            EngineLoop.Step(1);

            // The hands still close, but nothing is taken and no joint is added.
            Assert.True(grab.IsClosingHands);
            Assert.Null(grab.grabbedObject);
            Assert.Null(rb.GetComponent<ConfigurableJoint>());
        }

        // Rule: the module only acts in the room of its name.
        [Fact]
        public void EnableAbilityOnSpecificRoomLeavesTheAbilityOffInAnotherRoom()
        {
            JumpAbility jump = null;
            BuildRoom((rig, abilities) =>
            {
                jump = abilities.AddComponent<JumpAbility>();
                jump.active = false;
                var module = Child("Enable Jump", albert.transform, Vector3.zero).AddComponent<EnableAbilityOnSpecificRoom>();
                // "Soccer Room" does not match this room's name, so the module must leave the jump
                // off.
                Set(module, "roomGameObjectNameToEnableOn", "Soccer Room");
                Set(module, "agentAbility", jump);
            }, new[] { 2 });

            Assert.False(jump.active);
            keyboard.spaceKey.SetPressed(true);
            EngineLoop.Step(1);
            // Space then gives no vertical speed at all.
            Assert.Equal(0f, rb.linearVelocity.y, 3);
        }

        // Error path: without a training folder there is no model, and the agent stays on its heuristic.
        [Fact]
        public void MimicLearningWithoutItsTrainingFolderLeavesTheAgentOnItsHeuristic()
        {
            Application.isEditor = true;
            // The expected error is registered before the room is built, so it is in place
            // whenever the missing folder is reported.
            ExpectError("Training folder not found");
            try
            {
                BuildRoom((rig, abilities) =>
                {
                    manager.GlobalMimicLearningSettings.EnableMimicLearning = true;
                    manager.GlobalMimicLearningSettings.TrainingFolder = "NoSuchFolder_" + Guid.NewGuid().ToString("N");
                    manager.GlobalMimicLearningSettings.AttemptsPerModel = 1;
                }, new int[0]);
                // One kill and three seconds give mimic learning an attempt boundary at which it
                // would look for a model.
                albert.KillAgent();
                EngineLoop.Run(3f);

                Assert.Null(albert.BehaviorParameters.Model);
                Assert.True(albert.IsHeuristic);
                // Having found nothing, mimic learning still reports being on its final model
                // while the agent stays on its heuristic.
                Assert.True(albert.MimicLearning.usingFinalModel);
            }
            finally
            {
                Application.isEditor = false;
            }
        }

        // Error path: a file of the training folder whose name ends in no number is no model.
        [Fact]
        public void MimicLearningPassesOverAFileWithoutAModelNumber()
        {
            var folder = "MimicTest_" + Guid.NewGuid().ToString("N");
            var modelFolder = System.IO.Path.Combine(albertScenePath(), folder, "Albert");
            System.IO.Directory.CreateDirectory(modelFolder);
            System.IO.File.WriteAllText(System.IO.Path.Combine(modelFolder, "Albert-3.onnx"), "");
            // Only the file with a trailing number counts, so the model numbered 3 is picked and
            // notes.txt is passed over.
            System.IO.File.WriteAllText(System.IO.Path.Combine(modelFolder, "notes.txt"), "");
            Application.isEditor = true;
            try
            {
                BuildRoom((rig, abilities) =>
                {
                    manager.GlobalMimicLearningSettings.EnableMimicLearning = true;
                    manager.GlobalMimicLearningSettings.TrainingFolder = folder;
                    albert.GetComponent<BehaviorParameters>().BehaviorName = "Albert";
                }, new int[0]);
                // The model is already chosen by the end of BuildRoom, without any attempt being
                // run.
                Assert.Equal("Albert-3", albert.BehaviorParameters.Model.name);
            }
            finally
            {
                Application.isEditor = false;
                System.IO.Directory.Delete(System.IO.Path.Combine(albertScenePath(), folder), true);
            }
        }

        // Rule: an ability turned off leaves the shared heuristic keys to the others.
        [Fact]
        public void DisablingOneAbilityLeavesTheSharedKeysToTheOthers()
        {
            MoveTargetAbility onX = null;
            GameObject target = null;
            BuildRoom((rig, abilities) =>
            {
                target = Child("Target", room.transform, Vector3.zero);
                Child("Canvas", abilities.transform, Vector3.zero).AddComponent<Canvas>();
                foreach (var axis in new[] { MoveTargetAbility.Axis.X, MoveTargetAbility.Axis.Z })
                {
                    var move = abilities.AddComponent<MoveTargetAbility>();
                    move.objectToMove = target;
                    move.axis = axis;
                    // The ??= operator keeps only the first ability created, the one on the X
                    // axis.
                    onX ??= move;
                }
            }, new[] { 3, 3 });

            onX.enabled = false;
            // The heuristic actions are read from a private static field on AgentAbility, which
            // all the abilities share, so pressing Up here reaches every enabled ability.
            var keys = (HeuristicActions)typeof(AgentAbility).GetField("ha", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            keys.Simple.Up.Press();
            EngineLoop.Step(1);
            // Only the Z ability is still enabled, so one step of Up moves the target 0.25 along
            // z.
            Assert.Equal(0.25f, target.transform.position.z, 3);
        }

        /// <summary>The folder of the active scene, where mimic learning looks for its training folder.</summary>
        private static string albertScenePath() =>
            System.IO.Path.GetDirectoryName(UnityEngine.SceneManagement.SceneManager.GetActiveScene().path);
    }
}
