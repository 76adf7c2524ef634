/*
 * Builds a small humanoid scene in code and drives it through the engine loop to check the rig's
 * limb lookup and measurements, joint control and fatigue, resets, dismemberment and explosion,
 * limb copies, chest and per-limb observations with their rewards, and the legacy segment rig.
 * Every test builds its scene with Scene, which puts a room, one agent, a five-limb ragdoll and a
 * joint controller under an inactive RoomManager; extra components come in through the addToAgent
 * callback and reward modules through the profile. Start then activates the root and steps three
 * frames so the agent initializes before anything is measured. Floor adds a ground-tagged collider
 * for contact, height and impact checks.
 */
using System;
using System.Linq;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Video.V012;
using TMPro;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Issue 5: the humanoid rig, its joints and fatigue, the chest rewards and the legacy segment rig.</summary>
    public class HumanoidTests : SceneTest
    {
        /// <summary>
        /// A RoomManager with a OneCubeRoom holding one humanoid agent "Humanoid": a Chest (Body)
        /// whose joint has no connected body, and a Head, a Hand and two Feet joined to it, each
        /// limited about X (-30..60) and Y (±20), with LimbFatigue, and a HumanoidJointController.
        /// The spawn tilt and speed are zero. Nothing is awake until Start.
        /// </summary>
        internal static GALVOTIAAgentController Scene(out AgentRigHumanoid rig, bool recording = false,
            Action<GameObject> addToAgent = null, params RewardModule[] modules) =>
            Scene<OneCubeRoom>(out rig, recording, addToAgent, modules);

        /// <summary>
        /// The room type is generic so the fighting-room test can reuse the same build; every other
        /// test goes through the OneCubeRoom overload.
        /// </summary>
        private static GALVOTIAAgentController Scene<TRoom>(out AgentRigHumanoid rig, bool recording = false,
            Action<GameObject> addToAgent = null, params RewardModule[] modules) where TRoom : RoomController
        {
            // The whole tree is built under an inactive root, so no component added below wakes up
            // before the rig, limbs and abilities all exist; Start is what activates it.
            var managers = new GameObject("RoomManager");
            managers.SetActive(false);
            // Recording is set before anything reads it; the dismember-and-explode tests depend on
            // it being on, and the rest run with it off.
            managers.AddComponent<RoomManager>().GlobalRecordingSettings.Recording = recording;
            var rewards = new GameObject("RewardManager");
            rewards.transform.SetParent(managers.transform);
            // The profile lives only in memory and gets the modules passed in, which is how each
            // reward test reads its modules' totals.
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.AddRange(modules);
            // The agentName key must equal info.AgentName below, or the reward manager would find
            // no profile for this agent.
            rewards.AddComponent<RewardManager>().rewardProfiles.Add(
                new RewardManager.AgentRewardProfile { agentName = "Humanoid", rewardProfile = profile });

            var room = new GameObject("Room");
            room.transform.SetParent(managers.transform);
            room.AddComponent<TRoom>();

            var root = new GameObject("Humanoid");
            root.transform.SetParent(room.transform);
            // ML-Agents agents need a BehaviorParameters on the same object, so it is added before
            // the controller.
            root.AddComponent<BehaviorParameters>();
            var agent = root.AddComponent<GALVOTIAAgentController>();
            var info = ScriptableObject.CreateInstance<GALVOTIAAgentInfo>();
            info.AgentName = "Humanoid";
            info.RigType = RigType.Humanoid;
            agent.AgentInfo = info;

            var rigGo = new GameObject("Rig");
            rigGo.transform.SetParent(root.transform);
            rig = rigGo.AddComponent<AgentRigHumanoid>();
            // Zero tilt, yaw and spawn speed make every reset land the rig upright and still; only
            // the reset test raises them again.
            rig.forwardSpawnAngleX = rig.backwardSpawnAngleX = rig.halfAngleY = rig.maxSpawnVelocity = 0f;
            // The chest gets no parent, so its joint has no connected body; the first test expects
            // such a limb to take no actions and have all motion free.
            var chest = Limb(rigGo.transform, "Chest", LimbType.Body, new Vector3(0, 1.2f, 0), null);
            // Positions feed the averages checked later: the mean of x is (0 + 0 - 0.5 - 0.2 +
            // 0.2) / 5 = -0.1 and of y is 4.2 / 5 = 0.84, and the head sits 0.4 above the chest.
            Limb(rigGo.transform, "Head", LimbType.Head, new Vector3(0, 1.6f, 0), chest);
            Limb(rigGo.transform, "Hand_L", LimbType.Hand, new Vector3(-0.5f, 1.2f, 0), chest);
            // The feet at y = 0.1 with a 0.1 box reach down to 0.05, inside the floor's top at
            // 0.1, so they start grounded once a floor exists.
            Limb(rigGo.transform, "Foot_L", LimbType.Foot, new Vector3(-0.2f, 0.1f, 0), chest);
            Limb(rigGo.transform, "Foot_R", LimbType.Foot, new Vector3(0.2f, 0.1f, 0), chest);

            var abilities = new GameObject("Abilities");
            abilities.transform.SetParent(root.transform);
            abilities.AddComponent<AgentAbilityController>();
            // The joint controller sits on a child of the agent's root, which is why the tests
            // reach it with GetComponentInChildren.
            abilities.AddComponent<HumanoidJointController>();
            // The callback runs last, after the rig and abilities exist but while the tree is
            // still inactive, so it can look up limbs and add components before any of them
            // initialize.
            addToAgent?.Invoke(root);
            return agent;
        }

        /// <summary>
        /// Returns the limb's Rigidbody so later limbs can connect their joints to it.
        /// </summary>
        private static Rigidbody Limb(Transform rig, string name, LimbType type, Vector3 position, Rigidbody parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(rig);
            go.transform.localPosition = position;
            var rb = go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            var joint = go.AddComponent<ConfigurableJoint>();
            joint.connectedBody = parent;
            // Locked linear motion keeps each limb at its offset from its parent, which is what
            // lets the reset test expect the head exactly 0.4 from the chest.
            joint.xMotion = joint.yMotion = joint.zMotion = ConfigurableJointMotion.Locked;
            // Two limited angular axes and a locked Z give each joined limb three actions: X, Y
            // and strength, so four joined limbs need 12.
            joint.angularXMotion = joint.angularYMotion = ConfigurableJointMotion.Limited;
            joint.angularZMotion = ConfigurableJointMotion.Locked;
            // The X range is -30 to 60, so its middle is 15°, the angle a zero action gives; an
            // action of 1 reaches 60 and -1 on Y reaches -20.
            joint.lowAngularXLimit = new SoftJointLimit { limit = -30 };
            joint.highAngularXLimit = new SoftJointLimit { limit = 60 };
            joint.angularYLimit = new SoftJointLimit { limit = 20 };
            var limb = go.AddComponent<HumanoidLimb>();
            limb.LimbType = type;
            // Side comes from the name suffix: "_L" is Left, "_R" is Right and anything else
            // Center, which is how Foot_R is found by side.
            limb.LimbSide = name.EndsWith("_L") ? LimbSide.Left : name.EndsWith("_R") ? LimbSide.Right : LimbSide.Center;
            // Only the chest and head are main limbs, and the rig test expects exactly those two,
            // in that order.
            limb.IsMainLimb = type == LimbType.Body || type == LimbType.Head;
            go.AddComponent<LimbFatigue>();
            return rb;
        }

        /// <summary>A ground-tagged floor whose top is at y = 0.1, under the feet.</summary>
        private static GameObject Floor()
        {
            var floor = new GameObject("Floor") { tag = "ground" };
            // A 10 × 0.2 × 10 box centred at the origin has its top face at y = 0.1, the level the
            // height check reads.
            floor.AddComponent<BoxCollider>().size = new Vector3(10, 0.2f, 10);
            return floor;
        }

        internal static void Start(GALVOTIAAgentController agent)
        {
            // transform.root is the inactive RoomManager, so this one call wakes the whole scene.
            agent.transform.root.gameObject.SetActive(true);
            // Three frames are stepped and initialization asserted so a scene that failed to start
            // fails here rather than in a later check.
            EngineLoop.Step(3);
            Assert.True(agent.HasInitialized);
        }

        // Job 1
        [Fact]
        public void JointControllerDrivesEachLimbAndFatigueRisesThenDecays()
        {
            var agent = Scene(out var rig);
            // Set before Start so the very first decisions already use random actions and every
            // joint moves off identity.
            agent.Randomized = true; // random actions in [-1, 1] instead of the model's
            Start(agent);
            EngineLoop.Step(5);

            // The chest's joint has no connected body: no actions, no strength, all motion free.
            var chest = rig.GetLimbOfType(LimbType.Body);
            Assert.Equal(0f, chest.Strength);
            Assert.Equal(ConfigurableJointMotion.Free, chest.Joint.angularXMotion);

            // The chest is excluded because it takes no actions; the other four are the joined
            // limbs.
            var driven = rig.ControllableLimbs().Where(l => l != chest).ToArray();
            Assert.Equal(4, driven.Length);
            // Two limited axes plus strength per joined limb.
            Assert.Equal(4 * 3, agent.GetComponentInChildren<HumanoidJointController>().MultiAbilityInfo.NumContinuousActions);
            foreach (var limb in driven)
            {
                Assert.NotEqual(Quaternion.identity, limb.Joint.targetRotation);
                Assert.InRange(limb.Strength, 0f, limb.SetMaxJointForce);
                // Which drive carries the strength depends on the joint's mode: slerpDrive in
                // Slerp mode, otherwise the X drive.
                var drive = limb.Joint.rotationDriveMode == RotationDriveMode.Slerp ? limb.Joint.slerpDrive : limb.Joint.angularXDrive;
                Assert.Equal(limb.Strength, drive.maximumForce);
                Assert.True(limb.HasLimbFatigue(out var fatigue));
                Assert.True(fatigue.Fatigue > 0f);
            }

            // Without effort (the heuristic gives zeros) fatigue keeps 98% a step.
            agent.Randomized = false;
            EngineLoop.Step(1);
            driven[0].HasLimbFatigue(out var footFatigue);
            var before = footFatigue.Fatigue;
            EngineLoop.Step(10);
            // Ten steps at 98% kept per step leave before × 0.98^10, about 0.817 of the sampled
            // value.
            Assert.Equal(before * Mathf.Pow(0.98f, 10), footFatigue.Fatigue, 5);
            // Zero actions put each joint at the middle of its limits: X 15°, Y 0°, at half strength.
            Assert.Equal(15f, driven[0].Joint.targetRotation.eulerAngles.x, 2);
            Assert.Equal(0.5f * driven[0].SetMaxJointForce, driven[0].Strength, 2);
        }

        // Job 1: a hand hitting the ground gains fatigue by its impact, speed² x mass x 0.02.
        [Fact]
        public void AHandHittingTheGroundGainsFatigueFromTheImpact()
        {
            var agent = Scene(out var rig);
            Start(agent);
            Floor();
            var hand = rig.GetLimbOfType(LimbType.Hand);
            hand.HasLimbFatigue(out var fatigue);
            // The hand's box bottom is at 0.15, 0.05 above the floor's top; at 5 per second it
            // covers 0.1 in one 0.02 s step, so it hits within the step.
            hand.transform.position = new Vector3(-0.5f, 0.2f, 0);
            hand.Rigidbody.linearVelocity = Vector3.down * 5;
            var before = fatigue.Fatigue;
            EngineLoop.Step(1);

            // Decay first, then the impact: 5² = 25, times the Rigidbody's default mass of 1 and
            // 0.02, adds 0.5.
            Assert.Equal(before * 0.98f + 25 * hand.Rigidbody.mass * 0.02f, fatigue.Fatigue, 4);
        }

        // Job 2: limbs found and typed, grounded and upright, averages and head height.
        [Fact]
        public void RigTypesItsLimbsAndMeasuresGroundUprightAndAverages()
        {
            var agent = Scene(out var rig);
            var floor = Floor();
            // The floor is put on the Ground layer and the rig's height mask limited to it, so the
            // height cast measures to the floor and not to the limbs.
            floor.layer = LayerMask.NameToLayer("Ground");
            rig.heightLayerMask = LayerMask.GetMask("Ground");
            Start(agent);
            // Two more steps so the averages and ground contacts have been computed from live
            // physics.
            EngineLoop.Step(2);

            Assert.Equal(5, rig.Limbs.Length);
            Assert.Equal(2, rig.GetLimbsOfType(LimbType.Foot).Length);
            Assert.Equal("Foot_R", rig.GetLimbOfType(LimbType.Foot, LimbSide.Right).name);
            Assert.Equal(new[] { "Chest", "Head" }, rig.GetMainLimbs().Select(l => l.name));
            Assert.Equal("Head", rig.headObject.name);

            Assert.True(rig.GetLimbOfType(LimbType.Foot).IsGrounded);
            Assert.False(rig.GetLimbOfType(LimbType.Hand).IsGrounded);
            // The rig counts as grounded because its feet are, even though the hand is in the air.
            Assert.True(rig.IsGrounded);
            Assert.True(rig.IsUpright());

            // Mean of (0,1.2,0), (0,1.6,0), (-0.5,1.2,0), (-0.2,0.1,0), (0.2,0.1,0); equal masses.
            Assert.Equal(-0.1f, rig.AvgPosition.x, 4);
            Assert.Equal(0.84f, rig.AvgPosition.y, 4);
            // With equal masses the centre of mass equals the plain mean, and at rest the change
            // per step is zero.
            Assert.Equal(rig.AvgPosition, rig.CenterOfMass);
            Assert.Equal(Vector3.zero, rig.AvgPositionChange);
            // The head at 1.6 over the floor's top at 0.1.
            Assert.Equal(1.5f, rig.CurrentHeight, 3);
            Assert.Equal(0.1f, rig.HeightCheckHitPoint.Value.y, 3);

            // Tipped over on its side, the main limbs are no longer upright.
            rig.transform.rotation = Quaternion.Euler(0, 0, 90);
            Assert.False(rig.IsUpright());
        }

        // Rule: a limb left out of joint control (as the wheel feet are) takes no actions, so the limbs after it keep theirs.
        [Fact]
        public void ALimbLeftOutOfJointControlIsNotDrivenAndTheHeadStillIs()
        {
            var agent = Scene(out var rig);
            var footR = rig.transform.Find("Foot_R").GetComponent<HumanoidLimb>();
            // Set before Start so the controller leaves this foot out when it assigns action
            // slots.
            footR.DisableLimbFromJointControllerControl = true;
            agent.Randomized = true;
            Start(agent);

            // The foot was never driven, so its target stays identity; the head, whose slots come
            // after it, still moves.
            Assert.Equal(Quaternion.identity, footR.Joint.targetRotation);
            Assert.NotEqual(Quaternion.identity, rig.GetLimbOfType(LimbType.Head).Joint.targetRotation);
        }

        // Job 2: the gizmo pass in play mode leaves the step's averages, which HurdlesRewards pays progress on.
        [Fact]
        public void DrawingGizmosInPlayModeLeavesTheStepsAverageChange()
        {
            var agent = Scene(out var rig);
            Start(agent);
            // One unit per second along X on every limb, so the whole rig translates without
            // turning.
            foreach (var limb in rig.Limbs) limb.Rigidbody.linearVelocity = Vector3.right; // the whole rig runs along +X
            for (int i = 0; i < 3; i++)
            {
                EngineLoop.Step(1);
                // The gizmo pass runs between steps and must not overwrite the averages the step
                // computed.
                rig.DrawGizmos(); // drawn after each frame, as in the editor
            }
            EngineLoop.Step(1);

            // One unit per second over a 0.02 s step moves the average by 0.02.
            Assert.Equal(0.02f, rig.AvgPositionChange.x, 4);
        }

        // Job 2: reset to a spawn with its random tilt.
        [Fact]
        public void ResetPutsTheRigOnItsSpawnWithABoundedTiltAndDrift()
        {
            var agent = Scene(out var rig);
            // Forward tilt up to 20°, backward up to 5°, yaw ±30° and spawn speed up to 0.7.
            rig.forwardSpawnAngleX = 20;
            rig.backwardSpawnAngleX = 5;
            rig.halfAngleY = 30;
            rig.maxSpawnVelocity = 0.7f;
            Start(agent);
            var head = rig.GetLimbOfType(LimbType.Head).transform;
            var chest = rig.GetLimbOfType(LimbType.Body).transform;

            // Five resets in a row would expose tilt that accumulated from one reset to the next.
            for (int i = 0; i < 5; i++)
            {
                agent.ResetAgent(new AgentSpawnData { SpawnPosition = new Vector3(3, 0, 4), SpawnRotation = new Vector3(0, 90, 0) });

                Assert.Equal(new Vector3(3, 0, 4), rig.transform.position);
                // The spawn yaw lands on the root itself, while the random tilt shows up on the
                // chest.
                Assert.Equal(90f, rig.transform.eulerAngles.y, 2);
                Assert.True(rig.gameObject.activeSelf);
                // The tilt does not build up across resets, and the rig turns as one body.
                Assert.InRange(Vector3.Angle(chest.up, Vector3.up), 0f, 20.01f);
                // The limbs keep their offsets through the tilt, so head to chest stays 0.4.
                Assert.Equal(0.4f, Vector3.Distance(head.position, chest.position), 4);
                var velocity = chest.GetComponent<Rigidbody>().linearVelocity;
                Assert.InRange(velocity.magnitude, 0f, 0.7f);
                // The spawn drift is horizontal, at most 0.7 long, and shared by every limb so the
                // rig moves as one body.
                Assert.Equal(0f, velocity.y, 4);
                Assert.All(rig.Limbs, l => Assert.Equal(velocity, l.Rigidbody.linearVelocity));
            }
        }

        // Job 2: dismember and explode on death while recording.
        [Fact]
        public void WhileRecordingADeadRigIsDismemberedAndExplodes()
        {
            var agent = Scene(out var rig, recording: true, addToAgent: root =>
            {
                // The dismember and explode paths use a SoundProfile and an explode controller on
                // the rig; each limb gets a 0.1 cube mesh for the explosion to cut.
                new GameObject("SoundProfile").AddComponent<SoundProfile>();
                root.GetComponentInChildren<AgentRigHumanoid>(true).gameObject.AddComponent<HumanoidExplodeController>();
                foreach (var limb in root.GetComponentsInChildren<HumanoidLimb>(true))
                {
                    limb.gameObject.AddComponent<MeshFilter>().mesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one * 0.1f) };
                    limb.gameObject.AddComponent<MeshRenderer>();
                }
            });
            Start(agent);

            agent.KillAgent();
            // Ten steps let the death handling run in the physics loop before the limbs are
            // checked.
            EngineLoop.Step(10);

            Assert.True(rig.gameObject.activeSelf); // only training switches the dead rig off
            Assert.All(rig.Limbs, l =>
            {
                Assert.True(l.IsDismembered);
                // A dismembered limb's joint no longer holds it: its X motion is free.
                Assert.Equal(ConfigurableJointMotion.Free, l.Joint.angularXMotion);
            });

            // Exploding hides each limb's collider and renderer and shows its debris in their
            // place.
            rig.ExplodeAllLimbs();
            var head = rig.GetLimbOfType(LimbType.Head);
            Assert.False(head.GetComponent<Collider>().enabled);
            Assert.False(head.GetComponent<Renderer>().enabled);
            var debris = rig.transform.Find("Exploded_Head");
            Assert.True(debris.gameObject.activeSelf);
            // A 0.1 mesh cut into 0.07 cells needs ceil(0.1 / 0.07) = 2 per axis, so 2 × 2 × 2 = 8
            // pieces.
            Assert.Equal(8, debris.childCount); // 0.1 cut into 0.07 cells: 2 x 2 x 2
            Assert.Equal(head.transform.position, debris.position);

            // The reset hides the debris again and brings the limb's renderer back.
            rig.GetComponent<HumanoidExplodeController>().OnReset();
            Assert.False(debris.gameObject.activeSelf);
            Assert.True(head.GetComponent<Renderer>().enabled);
        }

        // Job 2: limb copies left behind in a fighting room.
        [Fact]
        public void APersisterLeavesLimbCopiesUntilTheNextAttempt()
        {
            var agent = Scene<FightingRoomController>(out var rig, addToAgent: root =>
            {
                new GameObject("Persister").transform.SetParent(root.transform);
                // The persister sits on a child of the agent's root, next to the rig.
                root.transform.Find("Persister").gameObject.AddComponent<HumanoidRigLimbPersister>();
                var room = root.GetComponentInParent<FightingRoomController>(true);
                // The room's two win-streak text fields are filled by name through Set.
                Set(room, "albertWinStreakTextBox", new GameObject("A").AddComponent<TextMeshProUGUI>());
                Set(room, "kaiWinStreakTextBox", new GameObject("K").AddComponent<TextMeshProUGUI>());
            });
            Start(agent);
            var container = agent.transform.Find("Limbs Container");
            // Before any death the container holds no copies.
            Assert.Equal(0, container.childCount);

            agent.KillAgent();

            // One copy per limb, left where the limb was; the "(Clone)" suffix is the name Unity's
            // Instantiate gives.
            Assert.Equal(rig.Limbs.Length, container.childCount);
            var copy = container.GetChild(0);
            Assert.Equal(rig.Limbs[0].transform.position, copy.position);
            Assert.Equal(rig.Limbs[0].name + "(Clone)", copy.name);

            // With its only agent dead the fight ends, and the next attempt start clears the copies.
            EngineLoop.Run(0.6f);
            Assert.Equal(Phases.AttemptStart, agent.roomController.PhaseController.CurrentPhase);
            Assert.Equal(0, container.childCount);
        }

        /// <summary>
        /// Writes a field by name through CubeBuild.Set, for fields with no public setter.
        /// </summary>
        private static void Set(object target, string field, object value) => CubeBuild.Set(target, field, value);

        // Rule: killed in training, a humanoid (no simple rig) is hidden and disabled, and its reset brings it back.
        [Fact]
        public void AHumanoidKilledInTrainingIsHiddenByItsExplodeControllerAndRestoredOnReset()
        {
            GameObject mesh = null;
            var agent = Scene(out _, addToAgent: root =>
            {
                mesh = new GameObject("Mesh");
                mesh.transform.SetParent(root.transform);
                // The explode controller goes on the agent's root with a debris parent and the one
                // mesh object it is to hide.
                var explode = root.AddComponent<ExplodeController>();
                explode.allDebris = new GameObject("Debris");
                explode.allDebris.transform.SetParent(root.transform);
                explode.agentPartsToHide = new System.Collections.Generic.List<GameObject> { mesh };
            });
            Start(agent);

            agent.KillAgent();
            // Killing disables the agent and hides its parts at once, before any step runs.
            Assert.True(agent.Disabled);
            Assert.False(mesh.activeSelf);

            // 0.6 s of play is enough for the reset, which revives the agent and shows the mesh
            // again.
            EngineLoop.Run(0.6f);
            Assert.False(agent.isDead);
            Assert.False(agent.Disabled);
            Assert.True(mesh.activeSelf);
        }

        // Job 3
        [Fact]
        public void ChestHandlerObservesHeightVelocityAndPitchAndTheChestRewardsPay()
        {
            var grounded = ScriptableObject.CreateInstance<GroundedReward>();
            var height = ScriptableObject.CreateInstance<ChestHeightReward>();
            var level = ScriptableObject.CreateInstance<ChestLevelReward>();
            var abrupt = ScriptableObject.CreateInstance<AbruptMovementReward>();
            var still = ScriptableObject.CreateInstance<StillnessReward>();
            var fell = ScriptableObject.CreateInstance<FellOffReward>();
            // The modules are added in this order, and Totals lists them in the same order, so
            // step[i] always belongs to the i-th module.
            var agent = Scene(out var rig, addToAgent: root => root.AddComponent<ChestHandler>(),
                modules: new RewardModule[] { grounded, height, level, abrupt, still, fell });
            Start(agent);
            var chestHandler = agent.GetHandlerOfType<ChestHandler>();

            // Standing: the chest 1.2 over the rig's root, level, at rest.
            EngineLoop.Step(1);
            // With the root at zero and the chest at 1.2, the chest height is 1.2.
            Assert.Equal(1.2f, chestHandler.ChestHeight, 4);
            Assert.True(chestHandler.IsStanding);
            // The observations are rounded to three places so float noise cannot fail the
            // comparison.
            Assert.Equal(new[] { 1.2f, 0f, 0f, 0f, 15f }, agent.LastObservations.Observations.Select(o => (float)Math.Round(o, 3)));
            var before = Totals(agent, grounded, height, level, abrupt, still, fell);
            EngineLoop.Step(1);
            // Subtracting the totals before the step from those after gives what each module paid
            // in that one step.
            var step = Totals(agent, grounded, height, level, abrupt, still, fell).Zip(before, (a, b) => a - b).ToArray();
            // Standing still: grounded and abrupt pay nothing, height pays 0.06, level -0.015 and
            // stillness -5, and fell-off nothing.
            Assert.Equal(new[] { 0f, 0.06f, -0.015f, 0f, -5f, 0f }, step.Select(r => (float)Math.Round(r, 4)));

            // Pitched 20° forward and lying low, moving at 2 along its own forward axis.
            rig.transform.rotation = Quaternion.Euler(20, 0, 0);
            var chest = rig.GetLimbOfType(LimbType.Body);
            // The chest is moved to 0.2 above the root, low enough that the chest counts as no
            // longer stable.
            chest.transform.position = rig.transform.position + Vector3.up * 0.2f;
            chest.Rigidbody.linearVelocity = chest.transform.forward * 2f;
            before = Totals(agent, grounded, height, level, abrupt, still, fell);
            EngineLoop.Step(1);
            step = Totals(agent, grounded, height, level, abrupt, still, fell).Zip(before, (a, b) => a - b).ToArray();

            Assert.False(chestHandler.IsStable);
            Assert.Equal(20f, chestHandler.ChestRotation.x, 2);
            Assert.Equal(2f, chestHandler.ChestVelocity.z, 3);
            Assert.Equal(2f, chestHandler.ChestVelocityDifference, 3);
            // Time on the ground has just begun: it equals one fixed step.
            Assert.Equal(Time.fixedDeltaTime, chestHandler.TimeOnGround, 4);
            // Grounded -0.01; height 0.05 x ~0.2; level -0.01 x 35/10; abrupt -0.001 x 2; not fallen off.
            Assert.Equal(-0.01f, step[0], 4);
            // The height reward is checked only within a range because the chest's height after
            // the step is approximate.
            Assert.InRange(step[1], 0.005f, 0.015f);
            Assert.Equal(-0.035f, step[2], 3);
            Assert.Equal(-0.002f, step[3], 4);
            Assert.Equal(0f, step[5]);
            // Stillness reads the velocity observed on the step before: moving now, so no penalty.
            before = Totals(agent, still);
            EngineLoop.Step(1);
            Assert.Equal(before[0], agent.GetCumulativeReward(still));
        }

        /// <summary>
        /// Reads each module's cumulative reward for the agent, in the order the modules are given.
        /// </summary>
        private static float[] Totals(GALVOTIAAgentController agent, params RewardModule[] modules) =>
            modules.Select(m => agent.GetCumulativeReward(m)).ToArray();

        // Job 4
        [Fact]
        public void TestHumanoidHandlerObservesEachLimbAndTestHumanoidRewardsPayUprightAndGrounded()
        {
            var rewards = ScriptableObject.CreateInstance<TestHumanoidRewards>();
            var agent = Scene(out var rig, addToAgent: root => root.AddComponent<TestHumanoidHandler>(), modules: rewards);
            Floor();
            Start(agent);
            EngineLoop.Step(1);

            // Per limb: velocity 3, angular velocity 3, position 3, rotation 4, grounded 1; feet add
            // their ground distance.
            var obs = agent.LastObservations.Observations;
            // Five limbs at 14 values each, plus one ground distance for each of the two feet,
            // gives 72.
            Assert.Equal(5 * 14 + 2, obs.Count);
            var footIndex = Array.IndexOf(rig.Limbs, rig.GetLimbOfType(LimbType.Foot));
            // Takes the foot's 14 values and the one after them, the foot's ground distance.
            var foot = obs.Skip(footIndex * 14).Take(15).ToArray();
            Assert.Equal(1f, foot[13]); // grounded
            // The one-hit cast keeps the foot's own collider, overlapped at the start, so no ground.
            Assert.Equal(-1f, foot[14]);

            var before = agent.GetCumulativeReward(rewards);
            EngineLoop.Step(1);
            // The two rewards together pay 0.004 on this step, and the named totals show both
            // parts paid.
            Assert.Equal(0.004f, agent.GetCumulativeReward(rewards) - before, 5);
            Assert.True(agent.GetTotalRewardValue(rewards, "Upright") > 0f);
            Assert.True(agent.GetTotalRewardValue(rewards, "Grounded") > 0f);
        }

        // Job 5: the legacy segment rig.
        [Fact]
        public void OldHumanoidSetsItsSegmentsFromTheirDataObservesDrivesAndFlagsCollisions()
        {
            var minJoints = ScriptableObject.CreateInstance<MinJointsReward>();
            var so = ScriptableObject.CreateInstance<GALVOTIAAgentBodySegmentSO>();
            so.mainSegmentName = "Chest";
            so.randomizedSegmentName = "Chest";
            // The asset's force limit of 200 is what the segments' slerp drives start at.
            so.maxJointForceLimit = 200;
            so.segmentDatas = new[]
            {
                new BodySegmentData { segmentName = "Chest", segmentType = SegmentType.CHEST },
                new BodySegmentData { segmentName = "Hand", segmentType = SegmentType.HAND },
                new BodySegmentData { segmentName = "Foot", segmentType = SegmentType.FOOT },
            };
            OldHumanoid rig = null;
            var agent = Scene(out var humanoidRig, addToAgent: root =>
            {
                var rigGo = new GameObject("OldRig");
                rigGo.transform.SetParent(root.transform);
                rig = rigGo.AddComponent<OldHumanoid>();
                // The old rig is given its segment asset by field name before it wakes.
                Set(rig, "agentBodySegmentSo", so);
                var chest = Segment(rigGo.transform, "Chest", new Vector3(0, 1.2f, 0), null);
                Segment(rigGo.transform, "Hand", new Vector3(-0.5f, 1.2f, 0), chest);
                Segment(rigGo.transform, "Foot", new Vector3(0, 0.1f, 0), chest);
            }, modules: minJoints);
            // DestroyImmediate removes the humanoid rig at once; a plain Destroy waits until the
            // end of the frame, and the agent would still find that rig when it initializes.
            UnityEngine.Object.DestroyImmediate(humanoidRig.gameObject); // this agent's rig is the legacy one
            Start(agent);

            Assert.Same(rig, agent.Rig);
            Assert.True(rig.Initialized);
            // Segments come in the order of the asset's segment data.
            Assert.Equal(new[] { "Chest", "Hand", "Foot" }, rig.Segments.Select(x => x.name));
            var foot = rig.Feet.Single();
            Assert.Equal("Hand", rig.Hands.Single().name);
            Assert.Equal("Chest", rig.MainSegment.name);
            Assert.Equal(200f, foot.Joint.slerpDrive.maximumForce); // from the asset
            // 50 is the Rigidbody's max angular velocity after the old rig sets up its segments.
            Assert.Equal(50f, foot.MyRigidbody.maxAngularVelocity);

            // Chest: velocities 6, rotation 4, strength 1; hand: velocities 6, position 3; foot: all 14.
            var sensor = new VectorSensor();
            rig.OnCollectObservations(sensor);
            // Chest 11, hand 9 and foot 14 sum to 34.
            Assert.Equal(11 + 9 + 14, sensor.Observations.Count);

            foot.SetJointTargetRotation(0, -1, 1);
            // 0 on X gives the middle of -30..60, 15°; -1 on Y gives the low end, -20°.
            Assert.Equal(Quaternion.Euler(15, -20, 0), foot.Joint.targetRotation);
            foot.SetJointStrength(-0.5f);
            // An action of -0.5 leaves the strength at half of the 200 limit, and the drive
            // follows.
            Assert.Equal(100f, foot.currentStrength);
            Assert.Equal(100f, foot.Joint.slerpDrive.maximumForce);

            // Near-zero strength is rewarded, near-full strength penalised.
            minJoints.CallReward(RewardCallType.SEGMENT_ACTION, agent, new ActionData { strengthPred = 0f, segment = foot });
            // A strength prediction of 0 pays 0.15.
            Assert.Equal(0.15f, agent.GetCumulativeReward(minJoints), 5);
            minJoints.CallReward(RewardCallType.SEGMENT_ACTION, agent, new ActionData { strengthPred = -0.95f, segment = foot });
            // The penalty for 0.5 and the payment for -0.95 together bring the total back to 0.
            minJoints.CallReward(RewardCallType.SEGMENT_ACTION, agent, new ActionData { strengthPred = 0.5f, segment = foot });
            Assert.Equal(0f, agent.GetCumulativeReward(minJoints), 5);

            var floor = Floor();
            // Two overlapping floors: contact must hold while either one still touches the foot.
            var otherFloor = Floor();
            EngineLoop.Step(1);
            Assert.Equal(CollisionType.Ground, foot.Collisions);
            Assert.Equal(CollisionType.None, rig.Hands.Single().Collisions);
            floor.transform.position = Vector3.down * 5;
            EngineLoop.Step(1);
            Assert.Equal(CollisionType.Ground, foot.Collisions); // still on the other floor
            otherFloor.transform.position = Vector3.down * 5;
            EngineLoop.Step(1);
            // Only with both floors gone does the foot report no collision.
            Assert.Equal(CollisionType.None, foot.Collisions);

            // Reset puts the segments back and turns the randomized one up to 30° about Y.
            foot.transform.localPosition = Vector3.one;
            rig.ResetRig(new AgentSpawnData());
            Assert.Equal(new Vector3(0, 0.1f, 0), foot.transform.localPosition);
            var yaw = rig.RandomizedSegment.localEulerAngles.y;
            // Local Euler angles wrap into 0..360, so a yaw within ±30° reads as at most 30 or at
            // least 330.
            Assert.True(yaw <= 30.01f || yaw >= 329.99f);
        }

        /// <summary>
        /// Builds a legacy segment like Limb but leaves the joint's motion modes as they are and
        /// adds a BodySegment rather than a HumanoidLimb.
        /// </summary>
        private static BodySegment Segment(Transform rig, string name, Vector3 position, BodySegment parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(rig);
            go.transform.localPosition = position;
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            var joint = go.AddComponent<ConfigurableJoint>();
            // A parent segment connects through its Rigidbody; the chest gets none.
            joint.connectedBody = parent ? parent.GetComponent<Rigidbody>() : null;
            joint.lowAngularXLimit = new SoftJointLimit { limit = -30 };
            joint.highAngularXLimit = new SoftJointLimit { limit = 60 };
            joint.angularYLimit = new SoftJointLimit { limit = 20 };
            return go.AddComponent<BodySegment>();
        }

        // Rule: an action array shorter than the limbs need is refused at the first limb it cannot fill.
        [Fact]
        public void TooFewActionsLeaveTheLimbsPastTheShortfallUntouched()
        {
            var agent = Scene(out var rig);
            Start(agent);
            var footL = rig.GetLimbOfType(LimbType.Foot, LimbSide.Left);
            // A known target on Foot_L, which must survive the refused call.
            footL.Joint.targetRotation = Quaternion.Euler(5, 0, 0);

            // In name order Chest takes none and Foot_L needs three.
            ExpectError("Action array mismatch");
            // Two values when Foot_L alone needs three: the controller refuses at Foot_L and no
            // joint is changed.
            agent.GetComponentInChildren<HumanoidJointController>().ActivateContinuous(new float[2] { 1f, 1f });

            Assert.Equal(Quaternion.Euler(5, 0, 0), footL.Joint.targetRotation);
        }
    }
}
