/*
 * Exercises the fighting scene by building it from FightPlatesBuild managers and humanoids,
 * stepping EngineLoop, and asserting on room phases, win streaks, killboxes, handler observations,
 * reward statistics, grabbing, copycat limbs, the arena switcher, the intro, the debug overlay and
 * the foot muscles. The helpers Fight, Fighter and Arena build their objects inactive, wire their
 * fields, and only then activate them, so components wake with every reference in place. Time is
 * counted in fixed steps, where 50 steps make one second. Reward and observation values are read
 * back through the agent controller and the Academy's StatsRecorder.
 */
using System.Collections.Generic;
using System.Reflection;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Video.V012;
using TMPro;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Issue 11: fighting.</summary>
    public class FightingTests : SceneTest
    {
        /// <summary>
        /// Forwards to CubeBuild.Set so these tests can write a component field named by a string,
        /// such as the room's streak text boxes.
        /// </summary>
        private static void Set(object target, string field, object value) => CubeBuild.Set(target, field, value);

        /// <summary>A fighting room (training unless recording) under a RoomManager with Albert and Kai and their streak boxes.</summary>
        private static FightingRoomController Fight(out GALVOTIAAgentController albert, out GALVOTIAAgentController kai,
            out TMP_Text albertStreak, out TMP_Text kaiStreak, System.Action<GALVOTIAAgentController> build = null,
            RewardProfile profile = null, bool recording = false)
        {
            // Both agents receive this same profile instance, so a reward module added to it
            // applies to Albert and Kai alike.
            profile ??= ScriptableObject.CreateInstance<RewardProfile>();
            var manager = FightPlatesBuild.Managers(recording, null, ("Albert", profile), ("Kai", profile));
            new GameObject("Sounds").AddComponent<SoundProfile>(); // limbs cut off in recording ask it for a sound
            // Managers returns its object already active, so it is switched off again here; the
            // room and agents below are built under an inactive parent and wake only when the
            // manager is reactivated at the end.
            manager.gameObject.SetActive(false);
            var roomGo = new GameObject("FightingRoom");
            roomGo.transform.SetParent(manager.transform, false);
            var room = roomGo.AddComponent<FightingRoomController>();
            albertStreak = new GameObject("AlbertStreak").AddComponent<TextMeshProUGUI>();
            kaiStreak = new GameObject("KaiStreak").AddComponent<TextMeshProUGUI>();
            // The field names are plain strings, so renaming these fields on the room means
            // changing them here too.
            Set(room, "albertWinStreakTextBox", albertStreak);
            Set(room, "kaiWinStreakTextBox", kaiStreak);
            // Albert's root sits at the origin and Kai's 3 units along +x, a gap the handler test
            // relies on to keep them apart.
            albert = FightPlatesBuild.Humanoid("Albert", roomGo.transform, Vector3.zero, out _);
            kai = FightPlatesBuild.Humanoid("Kai", roomGo.transform, new Vector3(3, 0, 0), out _);
            var floor = new GameObject("Floor");
            floor.transform.SetParent(roomGo.transform, false);
            // The chest is the third limb, at local height 0.1 × 3 = 0.3, so it starts 0.3 + 0.5 =
            // 0.8 above this floor, the height the reward and upright checks expect.
            floor.transform.localPosition = new Vector3(0, -0.5f, 0);
            room.currentArenaFloor = floor.transform;
            // The hook runs while both agents are still inactive, so components it adds, such as
            // Fighter's handler, exist before the agents wake.
            build?.Invoke(albert);
            build?.Invoke(kai);
            // The agents are marked active first, but their Awake waits until the manager above
            // them becomes active, so everything wakes together.
            albert.gameObject.SetActive(true);
            kai.gameObject.SetActive(true);
            manager.gameObject.SetActive(true);
            return room;
        }

        [Fact]
        public void AFightSplitsTheTeamsEndsWhenATeamIsOutAndKeepsStreaks()
        {
            var room = Fight(out var albert, out var kai, out var albertStreak, out var kaiStreak);
            // Twenty steps (0.4 s) give the room time to start its first attempt and fill its team
            // lists.
            EngineLoop.Step(20);
            Assert.Equal(new[] { albert }, room.alberts);
            Assert.Equal(new[] { kai }, room.kais);
            int attempts = room.AttemptCount;

            // With Kai dead the Kai team is out, so the attempt ends; Albert's streak is expected
            // to rise to 1 and Kai's to stay 0.
            kai.KillAgent();
            // One hundred steps are two seconds, enough for the attempt to end and a new one to be
            // counted.
            EngineLoop.Step(100);

            Assert.True(room.AttemptCount > attempts);
            Assert.Equal("1", albertStreak.text);
            Assert.Equal("0", kaiStreak.text);
        }

        [Fact]
        public void TheKillboxKillsByTheChestInTraining()
        {
            var room = Fight(out var albert, out _, out _, out var kaiStreak);
            EngineLoop.Step(20);
            var box = new GameObject("Killbox");
            box.AddComponent<BoxCollider>().isTrigger = true;
            box.AddComponent<FightingKillbox>();
            // Index 2 relies on limbs being created in LimbNames order (Hips, Waist, Chest); the
            // assertion after it guards that order.
            var chest = albert.GetComponentsInChildren<HumanoidLimb>(true)[2];
            Assert.Equal("Chest", chest.name);

            int attempts = room.AttemptCount;
            box.transform.position = chest.transform.position;
            // Two steps let the physics engine register the trigger overlap with the chest.
            EngineLoop.Step(2);

            // Albert died, so the attempt ended with Kai's win; the next one counts after the cooldown
            box.transform.position = new Vector3(0, -100, 0);
            // The box is already moved away, so 0.6 s covers the cooldown without a second kill;
            // exactly one new attempt is expected.
            EngineLoop.Run(0.6f);
            Assert.Equal(attempts + 1, room.AttemptCount);
            Assert.Equal("1", kaiStreak.text);
        }
    
        /// <summary>
        /// What a fighter holds in the fighting scene: its handler with the orientation cube and
        /// the four corner points under each foot.
        /// </summary>
        private static void Fighter(GALVOTIAAgentController agent)
        {
            // The handler sits on the agent root, where GetHandlerOfType finds it later.
            var handler = agent.gameObject.AddComponent<FightingHandler>();
            handler.centerOrientationCube = new GameObject("Orientation Cube").transform;
            handler.centerOrientationCube.SetParent(agent.transform, false);
            var limbs = agent.GetComponentsInChildren<HumanoidLimb>(true);
            // side[0] gives 'L' or 'R', matching the limb names Foot_L and Foot_R.
            foreach (var side in new[] { "Left", "Right" })
            {
                var foot = System.Array.Find(limbs, l => l.name == "Foot_" + side[0]).transform;
                foreach (var corner in new[] { "Front_Left", "Front_Right", "Back_Left", "Back_Right" })
                {
                    var point = new GameObject(corner).transform;
                    point.SetParent(foot, false);
                    // Builds names such as "Left_Foot__Front_Left_Corner"; two sides by four
                    // corners set eight fields.
                    Set(handler, $"{side}_Foot__{corner}_Corner", point);
                }
            }
        }

        [Fact]
        public void EachAttemptTakesGravityFromTheTrainingParameter()
        {
            // Set before the room is built, so the first attempt already reads -4 rather than a
            // default gravity.
            Academy.Instance.EnvironmentParameters.SetParameter("Gravity", -4f);
            Fight(out _, out _, out _, out _);
            EngineLoop.Step(20);

            Assert.Equal(new Vector3(0, -4f, 0), Physics.gravity);
        }

        [Fact]
        public void TheSecondRoomsEndSequenceDropsItsBodiesOneByOne()
        {
            // Only a recording room reaches RoomEnd.
            var room = Fight(out _, out var kai, out _, out _, recording: true);
            // The sequencer lives on the room object so it can follow that room's phases.
            var sequencer = room.gameObject.AddComponent<FightingRoomEndSequencer>();
            room.roomNum = FightingRoomController.RoomNum.Two;
            var bodies = new List<Rigidbody>();
            for (int i = 0; i < 3; i++)
            {
                var rb = new GameObject("Debris").AddComponent<Rigidbody>();
                // Kinematic bodies hang in place until the sequence releases them one at a time.
                rb.isKinematic = true;
                bodies.Add(rb);
            }
            sequencer.rigidbodies = bodies;
            EngineLoop.Step(20);

            // EndRoom only asks for the room to finish; killing Kai then ends the running attempt
            // so the room can move on to RoomEnd.
            room.EndRoom();
            kai.KillAgent();
            // Steps one at a time, at most 500 steps (10 s), stopping on the exact step the phase
            // becomes RoomEnd so the release timing below is measured from it.
            for (int i = 0; i < 500 && room.CurrentPhase != Phases.RoomEnd; i++) EngineLoop.Step(1);
            Assert.Equal(Phases.RoomEnd, room.CurrentPhase);
            // One step after RoomEnd the first body is dropped: no longer kinematic and using
            // gravity.
            EngineLoop.Step(1);
            Assert.False(bodies[0].isKinematic);
            Assert.True(bodies[0].useGravity);
            Assert.True(bodies[2].isKinematic); // 0.1 s apart: the last one still waits

            // At 0.1 s apart the third body falls 0.2 s after the first, so 0.3 s more is enough.
            EngineLoop.Run(0.3f);
            Assert.False(bodies[2].isKinematic);
        }

        [Fact]
        public void InRecordingTheKillboxCutsOffALimbAndKillsByTheHead()
        {
            // Recording mode is what makes the killbox cut limbs off rather than kill on touch.
            FightPlatesBuild.Managers(recording: true);
            new GameObject("Sounds").AddComponent<SoundProfile>(); // a cut-off limb asks it for a sound
            var agent = FightPlatesBuild.Humanoid("Albert", null, Vector3.zero, out var rig);
            agent.gameObject.SetActive(true);
            EngineLoop.Step(2);
            var forearm = System.Array.Find(rig.Limbs, l => l.name == "Forearm_L");
            var head = System.Array.Find(rig.Limbs, l => l.name == "Head");
            var box = new GameObject("Killbox");
            box.AddComponent<BoxCollider>().isTrigger = true;
            // The default unit box scaled to 0.05 matches the 0.05 limb colliders.
            box.transform.localScale = Vector3.one * 0.05f;
            box.AddComponent<FightingKillbox>();

            // Limbs are stacked 0.1 apart along y at x = 0, so moving both the box and the forearm
            // 0.5 along +x leaves the forearm as the only limb inside it.
            box.transform.position = forearm.transform.position + new Vector3(0.5f, 0, 0);
            forearm.transform.position += new Vector3(0.5f, 0, 0); // alone in the box
            EngineLoop.Step(2);
            // A cut limb frees its joint's x motion, yet losing a forearm leaves the agent alive.
            Assert.True(forearm.IsDismembered);
            Assert.Equal(ConfigurableJointMotion.Free, forearm.Joint.xMotion);
            Assert.False(agent.isDead);

            // The same move for the head; touching the head is expected to kill the agent.
            box.transform.position = head.transform.position + new Vector3(0.5f, 0, 0);
            head.transform.position += new Vector3(0.5f, 0, 0);
            EngineLoop.Step(2);
            Assert.True(agent.isDead);
        }

        [Fact]
        public void TheHandlerObservesItsOpponentAndChecksUprightFacingAndNear()
        {
            var room = Fight(out var albert, out var kai, out _, out _, Fighter);
            EngineLoop.Step(20);
            var handler = albert.GetHandlerOfType<FightingHandler>();
            // Kai's hips are read through Kai's own handler; Albert's handler should report that
            // same point as its target.
            var kaiHips = kai.GetHandlerOfType<FightingHandler>().Hips.Rigidbody.position;

            Assert.Equal(kaiHips, handler.GetTargetPosition());
            // DistanceXZ ignores height, and the roots start 3 apart on x, so the distance is well
            // above 1.
            float distance = handler.DistanceXZ(handler.Hips.transform.position, kaiHips);
            Assert.True(distance > 1f);
            Assert.Equal(distance, handler.CubeDistanceToTheTarget, 3);
            Assert.Equal(distance, albert.LastObservations.Observations[3], 3); // after the body velocity
            Assert.True(handler.IsUpright()); // chest 0.8 above the floor, torso straight up
            Assert.False(handler.IsNearTarget());
            Assert.False(handler.IsFacingTarget()); // the body faces +z, the cube faces Kai

            // Kai steps in front of Albert (along +z, where Albert's body faces): facing and near.
            var inFront = handler.Hips.transform.position + new Vector3(0, 0, 0.3f) - kaiHips;
            // Only x and z are applied, so Kai keeps his height and his hips land 0.3 in front of
            // Albert's hips along +z.
            kai.transform.position += new Vector3(inFront.x, 0, inFront.z);
            // One step lets the handler re-evaluate facing and distance at the new position.
            EngineLoop.Step(1);
            Assert.True(handler.IsFacingTarget());
            Assert.True(handler.IsNearTarget());
        }

        [Fact]
        public void WithoutAnOpponentTheTargetIsTheArenaCentre()
        {
            var manager = FightPlatesBuild.Managers();
            // Switched off so the room and Albert are built under an inactive parent, with no Kai
            // at all.
            manager.gameObject.SetActive(false);
            var room = new GameObject("FightingRoom").AddComponent<FightingRoomController>();
            room.transform.SetParent(manager.transform, false);
            room.currentArenaFloor = new GameObject("Floor").transform;
            // The arena centre the handler should fall back to is this floor position, (2, -0.5,
            // 1).
            room.currentArenaFloor.position = new Vector3(2, -0.5f, 1);
            var albert = FightPlatesBuild.Humanoid("Albert", room.transform, Vector3.zero, out _);
            Fighter(albert);
            albert.gameObject.SetActive(true);
            manager.gameObject.SetActive(true);
            EngineLoop.Step(20);

            var handler = albert.GetHandlerOfType<FightingHandler>();
            // With only Albert in the room it is not an Albert-versus-Kai fight, so the target
            // becomes the floor position.
            Assert.False(handler.IsAlbertVSKai());
            Assert.Equal(room.currentArenaFloor.position, handler.GetTargetPosition());
        }

        [Fact]
        public void FightingRewardsPayTheStepTermsAndTheWinnerAndSendTheirTotals()
        {
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            // The module goes into the shared profile, so both fighters earn fighting rewards.
            profile.rewardModules.Add(ScriptableObject.CreateInstance<FightingRewards>());
            Fight(out var albert, out var kai, out _, out _, Fighter, profile);
            EngineLoop.Step(20);
            var handler = albert.GetHandlerOfType<FightingHandler>();
            // Upright with the chest 0.8 above the floor: 0.01 × 0.8 + 0.01 + 0.01 each step
            Assert.Contains("rewardForChestHeight", handler.GetRewardsAsString());
            // At 0.008 + 0.01 + 0.01 = 0.028 per step over 20 steps, the total is positive.
            Assert.True(albert.GetCumulativeReward() > 0);

            kai.KillAgent();
            EngineLoop.Step(100);

            // Stats are keyed by category, agent name and reward term, and [0] reads the first
            // recorded value.
            var stats = Academy.Instance.StatsRecorder.Stats;
            Assert.Equal(1f, stats["Rewards/Albert/rewardWin"][0]);
            Assert.Equal(-1f, stats["Rewards/Kai/rewardLose"][0]);
            Assert.True(stats["Rewards/Albert/rewardForUprightUpperBody"][0] > 0);
            // The average chest height matches the 0.8 the room was built with.
            Assert.Equal(0.8f, stats["Performance/Albert/Average Agent Chest Height"][0], 2);
            Assert.Equal(1f, stats["Touching Ground/Albert/Average In Air"][0], 2); // no ground under this arena
        }

        [Fact]
        public void ATimedOutFightIsATieWithNoWinOrLoss()
        {
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(ScriptableObject.CreateInstance<FightingRewards>());
            var room = Fight(out var albert, out _, out _, out _, Fighter, profile);
            // A one-second limit, and three seconds run, makes the attempt end on time with both
            // fighters still alive.
            room.MaxTimerTime = 1f;
            EngineLoop.Run(3f);

            var stats = Academy.Instance.StatsRecorder.Stats;
            // A tie pays neither a win nor a loss, so both terms stay 0.
            Assert.Equal(0f, stats["Rewards/Albert/rewardWin"][0]);
            Assert.Equal(0f, stats["Rewards/Albert/rewardLose"][0]);
        }

        [Fact]
        public void GrabbingHandsGrabWithTheKeysAndLetGo()
        {
            var keyboard = new Keyboard();
            // A fresh keyboard is made current so the test can press keys that the grabbing
            // heuristic reads.
            Keyboard.current = keyboard;
            FightPlatesBuild.Managers();
            var agent = FightPlatesBuild.Humanoid("Albert", null, Vector3.zero, out var rig);
            foreach (var limb in rig.GetComponentsInChildren<HumanoidLimb>(true))
            {
                if (!limb.name.StartsWith("Hand")) continue;
                // Humanoid only assigns Foot, Body and Head types, so hands are marked here.
                limb.LimbType = LimbType.Hand;
                limb.gameObject.AddComponent<MeshRenderer>(); // the hand's mesh, which the grabber tints
            }
            // Two discrete branches of two choices each; the grabbing ability reads its actions
            // from this spec.
            agent.GetComponent<BehaviorParameters>().BrainParameters.ActionSpec = new ActionSpec(0, new[] { 2, 2 });
            var ability = agent.GetComponentInChildren<AgentAbilityController>(true).gameObject.AddComponent<GrabbingHandsAbility>();
            agent.gameObject.SetActive(true);
            EngineLoop.Step(2);
            var hand = System.Array.Find(rig.Limbs, l => l.name == "Hand_L");
            var body = new GameObject("Opponent").AddComponent<Rigidbody>();
            body.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            // A 0.1 box placed on the left hand so its grabber can touch it.
            body.transform.position = hand.transform.position;
            EngineLoop.Step(2);

            // Pressing P is expected to grab: the ability reports the body as held, and the hand's
            // Grabber holds it.
            keyboard.pKey.SetPressed(true);
            EngineLoop.Step(1);
            Assert.True(ability.IsGrabbingSomething(out var held));
            Assert.Equal(new[] { body }, held);
            Assert.Equal(body, hand.GetComponent<Grabber>().GrabbedObject);

            keyboard.pKey.SetPressed(false);
            // Releasing P and pressing the left bracket lets go, leaving the held list empty.
            keyboard.leftBracketKey.SetPressed(true);
            EngineLoop.Step(1);
            Assert.False(ability.IsGrabbingSomething(out held));
            Assert.Empty(held);
        }

        [Fact]
        public void ACopycatLimbFollowsTheSameNamedLimbOfTheTargetAgent()
        {
            var room = Fight(out var albert, out _, out _, out _);
            var copyGo = new GameObject("Copycat");
            // Kept inactive until its target and limb are set, so the copycat wakes fully wired.
            copyGo.SetActive(false);
            copyGo.transform.SetParent(room.transform, false);
            var copycat = copyGo.AddComponent<GALVOTIA.Video.V011.AgentHumanoidRigCopycat>();
            copycat.matchLimits = true;
            // The copycat finds its target agent through this agent info.
            Set(copycat, "targetAgentInfo", albert.AgentInfo);
            // Named "Chest" so it pairs with Albert's limb of the same name.
            var chestCopy = new GameObject("Chest");
            chestCopy.transform.SetParent(copyGo.transform, false);
            chestCopy.AddComponent<Rigidbody>();
            chestCopy.AddComponent<ConfigurableJoint>();
            var limbCopy = chestCopy.AddComponent<AgentHumanoidRigCopycatLimb>();
            limbCopy.shouldShowColors = false;
            copyGo.SetActive(true);
            EngineLoop.Step(20);
            var chest = albert.GetComponentsInChildren<HumanoidLimb>(true)[2];
            Assert.Equal(chest, limbCopy.targetLimb);

            // After locking the joint's angular x motion, one step should copy both the lock,
            // since matchLimits is true, and the target rotation onto the copy.
            chest.Joint.angularXMotion = ConfigurableJointMotion.Locked;
            EngineLoop.Step(1);

            Assert.Equal(chest.Joint.targetRotation, limbCopy.Joint.targetRotation);
            Assert.Equal(ConfigurableJointMotion.Locked, limbCopy.Joint.angularXMotion);
        }
    
        /// <summary>An arena switcher with four platforms and circles, and a spawn area of each team per stage.</summary>
        private static ArenaFloorSwitcher Arena(bool training, bool intro)
        {
            var go = new GameObject("Arena");
            // Built inactive so every list is filled before the switcher wakes.
            go.SetActive(false);
            var switcher = go.AddComponent<ArenaFloorSwitcher>();
            switcher.isInTraining = training;
            switcher.isOnIntro = intro;
            switcher.floor = new GameObject("Floor");
            switcher.camera = new GameObject("Camera");
            switcher.cameraPos = new List<Vector3> { Vector3.zero, Vector3.one, Vector3.one * 2, Vector3.one * 3 };
            // Three floor heights for three stage changes; the floor sinks to -1 on reaching stage
            // 1.
            switcher.stageHeightFloor = new List<float> { -1f, -2f, -3f };
            switcher.platforms = new List<GameObject>();
            switcher.circles = new List<GameObject>();
            switcher.albertSpawnAreas = new List<GameObject>();
            switcher.kaiSpawnAreas = new List<GameObject>();
            switcher.walls = new List<GameObject>();
            for (int i = 0; i < 4; i++)
            {
                var platform = new GameObject("Platform " + i);
                // Platforms shrink from 4×4 to 1×1, so index 3 is the smallest.
                platform.transform.localScale = new Vector3(4 - i, 1, 4 - i);
                switcher.platforms.Add(platform);
                switcher.circles.Add(new GameObject("Circle " + i));
                switcher.albertSpawnAreas.Add(new GameObject("Albert Spawn " + i));
                switcher.kaiSpawnAreas.Add(new GameObject("Kai Spawn " + i));
            }
            var sounds = new GameObject("Sounds").AddComponent<SoundProfile>();
            // The switcher's sound profile needs these two audio sources for floor slides and
            // circle resizes.
            sounds.floorSlide = sounds.gameObject.AddComponent<AudioSource>();
            sounds.circleSize = sounds.gameObject.AddComponent<AudioSource>();
            go.SetActive(true);
            return switcher;
        }

        [Fact]
        public void TheArenaMovesToTheStageOfTheAttemptCount()
        {
            var arena = Arena(training: true, intro: false);
            arena.stageOneAttempts = 5;
            // After one step only stage 0's spawn areas are active.
            EngineLoop.Step(1);
            Assert.True(arena.albertSpawnAreas[0].activeSelf);
            Assert.False(arena.albertSpawnAreas[1].activeSelf);

            // Four attempts are below stageOneAttempts (5), so the stage stays 0.
            arena.SwapStage(4);
            EngineLoop.Step(1);
            Assert.Equal(0, arena.stage);

            // Five attempts reach the threshold and move the arena to stage 1.
            arena.SwapStage(5);
            EngineLoop.Run(2f); // the floor sinks 1 unit at scaleSpeed 1

            Assert.Equal(1, arena.stage);
            Assert.False(arena.platforms[0].activeSelf);
            Assert.True(arena.platforms[1].activeSelf);
            Assert.True(arena.kaiSpawnAreas[1].activeSelf);
            Assert.False(arena.kaiSpawnAreas[0].activeSelf);
            Assert.Equal(-1f, arena.floor.transform.localPosition.y, 3);
        }

        [Fact]
        public void TheIntroDropsFromTheSkyThenShrinksTheFloorToTheSmallestPlatform()
        {
            var arena = Arena(training: false, intro: true);
            var intro = new GameObject("Intro").AddComponent<FightIntroController>();
            intro.fallFromSkyController = intro.gameObject.AddComponent<NewFallFromSkyController>();
            // An empty fall sequence, so the sky drop adds no delay of its own.
            Set(intro.fallFromSkyController, "fallSequence", new NewFallFromSkyController.FallDataStep[0]);
            intro.arenaFloorSwitcher = arena;
            intro.timeToShrinkFloor = 1f;
            EngineLoop.Step(1);
            // The intro starts on the smallest platform, stage 3.
            Assert.Equal(3, arena.stage);
            Assert.True(arena.platforms[3].activeSelf);

            EngineLoop.Run(1.5f);
            Assert.Equal(3, arena.stage); // shrinking from 1×1 towards 4×4 takes 3√2 s
            // 1.5 + 4 = 5.5 s in all, beyond the 3√2 ≈ 4.24 s shrink, so the floor ends at stage 0
            // with platform 3 grown to 4×4.
            EngineLoop.Run(4f);

            Assert.Equal(0, arena.stage);
            Assert.Equal(new Vector3(4, 1, 4), arena.platforms[3].transform.localScale);
        }

        [Fact]
        public void TheOverlayShowsTheSelectedAgentsObservationsAndRewards()
        {
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(ScriptableObject.CreateInstance<FightingRewards>());
            var room = Fight(out _, out _, out _, out _, Fighter, profile);
            var overlay = new GameObject("Overlay");
            // Inactive until the room and both child panels are set.
            overlay.SetActive(false);
            var debug = overlay.AddComponent<FightingAIDevDebug>();
            debug.roomController = room;
            var observations = new GameObject("Observations");
            observations.transform.SetParent(overlay.transform, false);
            observations.AddComponent<TextMeshProUGUI>();
            // The boolean fields chosen here pick what each panel shows: agent observations on
            // one, this episode's rewards on the other.
            Set(observations.AddComponent<FightingObservationDebug>(), "AgentObservations", true);
            var rewards = new GameObject("Rewards");
            rewards.transform.SetParent(overlay.transform, false);
            rewards.AddComponent<TextMeshProUGUI>();
            Set(rewards.AddComponent<FightingRewardDebug>(), "CurrentEpisodeRewards", true);
            overlay.SetActive(true);
            EngineLoop.Step(20);

            var observationText = observations.GetComponent<TextMeshProUGUI>().text;
            // The rich-text tags are stripped before looking for the heading.
            Assert.Contains("Albert 0's Observations", observationText.Replace("<b><uppercase>", ""));
            Assert.Contains("Distance To The Target: ", observationText);
            Assert.Contains("rewardForChestHeight", rewards.GetComponent<TextMeshProUGUI>().text);

            // The next-agent button moves the overlay from Albert to Kai.
            debug.ClickedNextAgentButton();
            EngineLoop.Step(1);
            Assert.Contains("Kai 0's Observations", observations.GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void TheFootLateralMusclesPushSidewaysToTheSagittalOnes()
        {
            Fight(out var albert, out _, out _, out _, Fighter);
            EngineLoop.Step(2);
            var handler = albert.GetHandlerOfType<FightingHandler>();
            // Turns a muscle's relative direction into the world direction on the limb where its
            // force is applied.
            Vector3 Push(FightingHandler.Muscle m) =>
                FightingHandler.GetDirectionVector(m.LimbToApplyReactionForce.transform, m.RelativeDirection);

            // A dot product of 0, to three decimals, means the lateral push is perpendicular to
            // the sagittal one.
            Assert.Equal(0f, Vector3.Dot(Push(handler.Left_Foot_LateralMuscle), Push(handler.Left_Foot_SagittalMuscle)), 3);
            Assert.Equal(0f, Vector3.Dot(Push(handler.Right_Foot_LateralMuscle), Push(handler.Right_Foot_SagittalMuscle)), 3);
        }
    }
}
