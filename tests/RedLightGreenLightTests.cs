/*
 * Exercises the red light, green light room through scenes built in code. Room puts a
 * v015RoomController under the shared managers, together with a doll, a finish-line marker at x =
 * 6, a movement detector prefab and two humanoid runners. The tests then step or run EngineLoop
 * and check deaths, timers, observations, reward strings, the end sequence, the camera and the
 * debug overlay. Optional arguments let a test turn recording on, equip each runner before it
 * activates, or pass a reward profile. Private fields are filled by name with CubeBuild.Set while
 * their objects are still inactive, so components see them when they start.
 */
using System.Collections.Generic;
using System.Reflection;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Scene;
using GALVOTIA.Video.V015;
using RalbeNor.Environments.Videos._015___Squid_Games_1__Red_Light_Green_Light_;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Issue 13: red light, green light (Video/V015, SquidGame*, v015*, MovementThresholdDetector).</summary>
    public class RedLightGreenLightTests : SceneTest
    {
        /// <summary>
        /// Writes a private field by name through the shared build helper.
        /// </summary>
        private static void Set(object target, string field, object value) => CubeBuild.Set(target, field, value);

        /// <summary>A v015 room under a RoomManager with a doll at +x and two humanoid runners.</summary>
        private static v015RoomController Room(out DollController doll, out GALVOTIAAgentController albert, out GALVOTIAAgentController bailey,
            bool recording = false, System.Action<GALVOTIAAgentController> equip = null, RewardProfile profile = null)
        {
            // When no profile is given, a blank one is created and shared by both runners.
            profile ??= ScriptableObject.CreateInstance<RewardProfile>();
            // Both runners are registered by name with the same profile; recording is passed
            // straight through.
            var manager = FightPlatesBuild.Managers(recording, null, ("Albert", profile), ("Bailey", profile));
            new GameObject("Sounds").AddComponent<SoundProfile>(); // agents killed while recording lose limbs with a sound
            var roomGo = new GameObject("SquidRoom");
            // The room stays inactive until the doll, the finish line and both runners are
            // attached.
            roomGo.SetActive(false);
            roomGo.transform.SetParent(manager.transform, false);
            var room = roomGo.AddComponent<v015RoomController>();
            room.MaxTimerTime = 100;
            // The detector prefab is an asset outside the scene: it never runs itself; the room gives each agent a clone.
            var assets = new GameObject("Assets");
            // The inactive parent keeps the detector prefab from ever starting.
            assets.SetActive(false);
            var detectorPrefab = CubeBuild.Child("MovementThresholdDetector", assets.transform, Vector3.zero);
            detectorPrefab.AddComponent<MovementThresholdDetector>();
            Set(room, "MovementThresholdDetectorPrefab", detectorPrefab);

            var dollGo = new GameObject("Doll");
            dollGo.transform.SetParent(roomGo.transform, false);
            // The doll stands at x = 10, beyond the finish line at x = 6, and the runners start at
            // x = 0.
            dollGo.transform.position = new Vector3(10, 0.8f, 1.5f);
            var lightsGo = new GameObject("Lights");
            lightsGo.AddComponent<MeshRenderer>();
            var light = lightsGo.AddComponent<Light>();
            // The indicator is added while its object is inactive, so its lights array is already
            // set when the object is switched back on.
            lightsGo.SetActive(false);
            var indicator = lightsGo.AddComponent<LightIndicator>();
            Set(indicator, "lights", new[] { light });
            lightsGo.SetActive(true);
            doll = dollGo.AddComponent<DollController>();
            Set(doll, "lightIndicator", indicator);
            Set(doll, "laserVis", new GameObject("Laser"));
            room.DollController = doll;

            room.FinishLine = new GameObject("FinishLine").transform;
            room.FinishLine.SetParent(roomGo.transform, false);
            room.FinishLine.position = new Vector3(6, 0, 0);

            // Agents are put on the Agent layer, which the wall test's detection mask also names.
            int agentLayer = LayerMask.NameToLayer("Agent");
            // Albert starts at z = 0 and Bailey at z = 3, both at x = 0.
            albert = Runner("Albert", roomGo.transform, new Vector3(0, 0, 0), agentLayer, equip);
            bailey = Runner("Bailey", roomGo.transform, new Vector3(0, 0, 3), agentLayer, equip);
            roomGo.SetActive(true);
            return room;
        }

        private static GALVOTIAAgentController Runner(string name, Transform room, Vector3 at, int layer,
            System.Action<GALVOTIAAgentController> equip = null)
        {
            // Builds a humanoid runner under the room and returns it; equip runs before the runner
            // is activated.
            var agent = FightPlatesBuild.Humanoid(name, room, at, out var rig);
            // Every transform is moved to the given layer, including inactive ones, so the whole
            // rig sits on one layer.
            foreach (var t in rig.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = layer;
            equip?.Invoke(agent);
            agent.gameObject.SetActive(true);
            return agent;
        }

        [Fact]
        public void OnRedTheDollKillsTheVisibleAgentThatMovesAndSparesTheStillOne()
        {
            var room = Room(out var doll, out var albert, out var bailey);
            // The ninth child of the rig is nudged every step to make Albert move.
            var albertHand = albert.Rig.transform.GetChild(8);

            // Green light: moving is safe.
            int steps = 0;
            // Waits for red for at most 500 steps, raising Albert's hand 0.01 per step. Green must
            // never kill him.
            while (!doll.isDeadly && steps++ < 500)
            {
                Assert.False(albert.isDead);
                albertHand.position += Vector3.up * 0.01f;
                EngineLoop.Step(1);
            }
            Assert.True(doll.isDeadly);
            Assert.Equal(0.03f, doll.detectionThreshold); // stage 11 of the curriculum

            // Red light: Albert keeps moving, Bailey stands still.
            for (int i = 0; i < 10; i++)
            {
                albertHand.position += Vector3.up * 0.01f;
                EngineLoop.Step(1);
            }
            Assert.True(albert.isDead);
            Assert.False(bailey.isDead);
            Assert.Equal(20f, room.MaxTimerTime); // stage 11 overrides the episode time
        }

        /// <summary>The red-light handler as the V015 agents carry it: an orientation cube and the hips as main limb.</summary>
        private static void Handler(GALVOTIAAgentController agent)
        {
            // The handler is added before the agent activates. Its orientation cube is a fresh
            // child of the agent, and its main limb is the Hips transform of the humanoid rig.
            var handler = agent.gameObject.AddComponent<SquidGameHandler>();
            handler.orientationCube = new GameObject("OrientationCube").transform;
            handler.orientationCube.SetParent(agent.transform, false);
            handler.MainLimbTransform = agent.GetComponentInChildren<AgentRigHumanoid>(true).transform.Find("Hips");
        }

        /// <summary>A trigger across the field at x = 6 holding the finish line.</summary>
        private static v015FinishLine FinishLine(v015RoomController room, DollController doll)
        {
            // The trigger stays inactive until its collider and private fields are set.
            var go = new GameObject("FinishTrigger");
            go.SetActive(false);
            go.transform.SetParent(room.transform, false);
            go.transform.position = room.FinishLine.position;
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // Half a unit thick along x and 20 deep along z, so both runners, at z = 0 and z = 3,
            // pass through it.
            box.size = new Vector3(0.5f, 5, 20);
            var line = go.AddComponent<v015FinishLine>();
            // The line's private references: room, doll, counter object and the text that shows
            // how many agents have finished.
            Set(line, "controller", room);
            Set(line, "doll", doll);
            var counter = new GameObject("Counter");
            counter.AddComponent<RectTransform>();
            Set(line, "counterObj", counter);
            Set(line, "wonAgentsText", CubeBuild.Text(go.transform));
            go.SetActive(true);
            return line;
        }

        private static void Cross(GALVOTIAAgentController agent, float x)
        {
            var rig = agent.Rig.transform;
            // Shifts the whole rig along x so its root lands at x, keeping y and z. A root at x =
            // 0 crossing to 6 moves by 6.
            rig.position += Vector3.right * (x - rig.position.x);
        }

        // Job 2
        [Fact]
        public void WhileRecordingTheFinishLineCountsEachAgentOnceAndTheLeaderIsWhoIsLeft()
        {
            var room = Room(out var doll, out var albert, out var bailey, recording: true);
            var line = FinishLine(room, doll);
            // The camera hold after a finish lasts one second.
            room.timeToHoldOnFinishLine = 1f;
            // One second lets the room start its attempt before the leader is checked.
            EngineLoop.Run(1f);
            Assert.Same(albert, room.GetAgentInLead()); // the hips furthest along +x (Albert is ahead by the spawn order)

            Cross(albert, 6f);
            // Three steps give the trigger time to register Albert's crossing.
            EngineLoop.Step(3);

            Assert.Equal("1 / 8", CubeBuild.Get<TMPro.TMP_Text>(line, "wonAgentsText").text);
            Assert.Contains(albert, room.finishedAgents);
            // A finished agent is moved to finishedAgents and out of Agents, so the lead passes to
            // Bailey.
            Assert.DoesNotContain(albert, room.Agents);
            Assert.True(CubeBuild.Get<bool>(room, "agentFinished")); // the camera holds on the finish line
            Assert.Same(bailey, room.GetAgentInLead());
        }

        // Job 2
        [Fact]
        public void TheEndSequenceLasersTheFirstTwoAgentsTintsThemAndOpensTheFloor()
        {
            var room = Room(out var doll, out var albert, out var bailey, recording: true, equip: a =>
            {
                // Every limb gets a renderer with one material, so the dead tint can be read from
                // sharedMaterials[0].
                foreach (var limb in a.GetComponentsInChildren<HumanoidLimb>(true))
                    limb.gameObject.AddComponent<MeshRenderer>().materials = new[] { new Material((Shader)null) };
                // The head limb is marked as the head for the sequencer.
                a.GetComponentInChildren<AgentRigHumanoid>(true).transform.Find("Head").GetComponent<HumanoidLimb>().LimbType = LimbType.Head;
            });
            var sequencer = room.gameObject.AddComponent<v015RoomEndSequencer>();
            var camGo = new GameObject("Camera");
            camGo.AddComponent<Camera>();
            var cam = camGo.AddComponent<SimpleCameraFollow>();
            Set(cam, "room", room);
            Set(cam, "maxX", 12f);
            // Two inactive finale lasers, one for each of the first two agents.
            var lasers = new List<GameObject> { new GameObject("Laser0"), new GameObject("Laser1") };
            lasers.ForEach(l => l.SetActive(false));
            var deadMat = new Material((Shader)null);
            var floor = new GameObject("Floor");
            var opener = floor.AddComponent<FloorOpener>();
            Set(opener, "moveAmount", new Vector3(0, -5, 0));
            Set(sequencer, "finaleLasers", lasers);
            Set(sequencer, "deadMat", deadMat);
            Set(sequencer, "sparklerEffect", new GameObject("Sparkler"));
            Set(sequencer, "opener", opener);
            Set(sequencer, "simpleCameraFollow", cam);
            Set(sequencer, "_dollController", doll);
            EngineLoop.Run(1f);

            // Ends the room at once. The loop below then waits, for at most 100 steps, for the
            // camera to report game over.
            room.DebugEndRoomNow();
            int steps = 0;
            while (!cam.gameOver && steps++ < 100) EngineLoop.Step(1); // the sequence starts with RoomEnd
            EngineLoop.Run(1.1f);
            Assert.True(cam.gameOver);
            // The end sequence is expected to pause the timer and disable the doll.
            Assert.True(room.TimerPaused);
            Assert.False(doll.enabled);
            Assert.Equal(12f, camGo.transform.position.x, 2); // pulled back to its furthest point

            EngineLoop.Run(3.4f); // the lasers follow the heads for a second
            Assert.True(lasers[0].activeSelf);
            EngineLoop.Run(1f);
            // A second later the lasers are off, both runners are dead, and Albert's head carries
            // the dead material.
            Assert.False(lasers[0].activeSelf);
            Assert.True(albert.isDead);
            Assert.True(bailey.isDead);
            Assert.Same(deadMat, albert.Rig.transform.Find("Head").GetComponent<MeshRenderer>().sharedMaterials[0]);

            EngineLoop.Run(8.5f); // the camera turns back, then the floor opens over two seconds
            // The floor has moved its full -5 on y.
            Assert.Equal(-5f, floor.transform.position.y, 2);
        }

        [Fact]
        public void AnEndSequenceWithOneAgentLeftSkipsTheLasersAndOpensTheFloor()
        {
            // Only Albert is moved over the line, leaving a single agent in the room when it ends.
            var room = Room(out var doll, out var albert, out _, recording: true);
            FinishLine(room, doll);
            var sequencer = room.gameObject.AddComponent<v015RoomEndSequencer>();
            var cam = new GameObject("Camera").AddComponent<SimpleCameraFollow>();
            Set(cam, "room", room);
            var floor = new GameObject("Floor").AddComponent<FloorOpener>();
            Set(floor, "moveAmount", new Vector3(0, -5, 0));
            Set(sequencer, "opener", floor);
            Set(sequencer, "simpleCameraFollow", cam);
            Set(sequencer, "_dollController", doll);
            EngineLoop.Run(1f);
            Cross(albert, 6f); // Albert finishes and leaves the room's agents
            EngineLoop.Step(3);

            room.DebugEndRoomNow();
            // With no lasers to run, fifteen seconds is enough for the floor to open fully.
            EngineLoop.Run(15f);
            Assert.Equal(-5f, floor.transform.position.y, 2);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheDollIsDeadlyForTheSweepTimeItCountsDown(bool recording)
        {
            Room(out var doll, out _, out _, recording);
            // Steps until the doll turns deadly, at most 500 steps.
            for (int steps = 0; !doll.isDeadly && steps < 500; steps++) EngineLoop.Step(1);
            // The safe countdown is read on the first deadly step.
            float safeIn = doll.TimeUntilSafe; // 1.5 to 4.5 s
            int frames = 0;
            // Counts the steps the doll stays deadly, capped at 1000.
            for (; doll.isDeadly && frames < 1000; frames++) EngineLoop.Step(1);
            // Steps times the fixed delta time must match the countdown to within 0.05 s, both
            // with recording and without.
            Assert.InRange(frames * Time.fixedDeltaTime, safeIn - 0.05f, safeIn + 0.05f);
        }

        [Fact]
        public void TheRecordingSweepLooksWhereTheDollTurnedAndPassesOverAWall()
        {
            Room(out var doll, out _, out _, recording: true);
            // The detection mask now includes Walls.
            Set(doll, "layerMask", (LayerMask)LayerMask.GetMask("Agent", "Walls")); // walls block its sight
            var wall = new GameObject("Wall");
            wall.layer = LayerMask.NameToLayer("Walls");
            // The wall is three units along -z from the doll.
            wall.transform.position = doll.transform.position - Vector3.forward * 3; // before the turned doll
            wall.AddComponent<BoxCollider>().size = new Vector3(4, 4, 0.2f);
            for (int steps = 0; !doll.isDeadly && steps < 500; steps++) EngineLoop.Step(1);
            // The doll turned to face -z and stays turned.
            Assert.Equal(-1f, doll.transform.forward.z, 3); // turned round, not snapped back
            EngineLoop.Run(5f); // the sweep runs over the wall
            Assert.False(doll.isDeadly);
        }

        [Fact]
        public void AfterAnAttemptTheDollStandsAsItStarted()
        {
            // Both runners are killed early, while the doll is still waiting, so the attempt ends.
            Room(out var doll, out var albert, out var bailey);
            EngineLoop.Run(1f); // still waiting to turn
            albert.KillAgent();
            bailey.KillAgent();
            EngineLoop.Run(1f); // the cooldown, then the reset
            // After the reset the doll faces +z again.
            Assert.Equal(1f, doll.transform.forward.z, 3);
        }

        private static RewardProfile SquidRewards()
        {
            // A profile with the SquidGameRewards module, so the handler tracks the named rewards.
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(ScriptableObject.CreateInstance<SquidGameRewards>());
            return profile;
        }

        // Job 3
        [Fact]
        public void TheHandlerObservesTheRaceAndTheRewardsPayProgressAndTheFinish()
        {
            var room = Room(out var doll, out var albert, out var bailey, equip: Handler, profile: SquidRewards());
            // Set before the first attempt, so the first attempt runs on 20 s.
            room.MaxTimerTime = 20; // the episode time of stage 11, armed before the first attempt
            FinishLine(room, doll);
            EngineLoop.Run(1f); // green light for the first two seconds at least

            var obs = albert.LastObservations.Observations;
            Assert.InRange(obs[0], 0.9f, 1f); // remaining time
            // The observations checked here are the remaining time, the distance from the hips to
            // the finish along x, and the red and green flags.
            Assert.Equal(6f, obs[9], 2); // the hips are 6 from the finish line along x
            Assert.Equal(0f, obs[10]); // red
            Assert.Equal(1f, obs[11]); // green

            // Standing still on green costs; moving toward the line pays per unit.
            var handler = albert.GetHandlerOfType<SquidGameHandler>();
            Assert.Contains("rewardForNoMovementDuringGreenLight: -", handler.GetRewardsAsString());
            // Moves Albert 0.5 along x on green, which is expected to pay 0.5.
            Cross(albert, albert.Rig.transform.position.x + 0.5f);
            EngineLoop.Step(2);
            Assert.Contains("rewardForForwardMovementDuringGreenLight: 0.5", handler.GetRewardsAsString());

            // Albert crosses the line and is done; Bailey is caught; the attempt ends for both.
            Cross(albert, 6f);
            // Crossing the line counts as done for Albert, who is marked dead with
            // ReachedFinishLine set.
            EngineLoop.Step(2);
            Assert.True(albert.isDead);
            Assert.True(handler.ReachedFinishLine);
            // Killing Bailey ends the attempt, and the reset keeps each handler's totals from the
            // episode.
            bailey.KillAgent();
            EngineLoop.Run(1f); // the cooldown, then the reset keeps each last episode's totals
            Assert.Contains("rewardReachedFinishLine: 100", handler.lastEpisodeTotalRewards);
            Assert.Contains("rewardRemainingTime: 9", handler.lastEpisodeTotalRewards); // about 19 of 20 s left
            Assert.Contains("rewardDeathByDetection: -50", bailey.GetHandlerOfType<SquidGameHandler>().lastEpisodeTotalRewards);
        }

        // Job 4
        [Fact]
        public void TheOverlayShowsTheFirstAgentsObservationsAndRewards()
        {
            var room = Room(out _, out var albert, out _, equip: Handler, profile: SquidRewards());
            var overlay = new GameObject("AIDevDebug");
            overlay.SetActive(false);
            // The overlay stays inactive until its debug component, room and both panels are set.
            var debug = overlay.AddComponent<v015AIDevDebug>();
            debug.roomController = room;
            var obsPanel = new GameObject("Observations");
            obsPanel.transform.SetParent(overlay.transform, false);
            var obsText = obsPanel.AddComponent<TMPro.TextMeshProUGUI>();
            // Each panel gets a TextMeshProUGUI and a debug component with one private flag
            // switched on.
            Set(obsPanel.AddComponent<v015ObservationDebug>(), "AgentObservations", true);
            var rewardPanel = new GameObject("Rewards");
            rewardPanel.transform.SetParent(overlay.transform, false);
            var rewardText = rewardPanel.AddComponent<TMPro.TextMeshProUGUI>();
            Set(rewardPanel.AddComponent<v015RewardsDebug>(), "CurrentEpisodeRewards", true);
            overlay.SetActive(true);
            EngineLoop.Run(1f);

            debug.ClickedNextAgentButton(); // the panels still show the first agent
            EngineLoop.Step(1);
            Assert.StartsWith(v015AIDevDebug.AddSectionTitle("Albert 0's Observations"), obsText.text);
            Assert.Contains("Distance To Target Position: 6", obsText.text);
            Assert.Contains("Is Green Light: True", obsText.text);
            Assert.Contains("Rewards 0's Reward", rewardText.text);
            // The reward panel shows Albert's cumulative reward and the named terms.
            Assert.Contains("Cumulative Reward: " + albert.GetCumulativeReward(), rewardText.text);
            Assert.Contains("rewardForNoMovementDuringGreenLight", rewardText.text);
        }

        [Fact]
        public void TheFirstAttemptRunsOnTheTimeOfItsStage()
        {
            var room = Room(out _, out _, out _); // armed with the scene's 100 s; stage 11 gives 20
            EngineLoop.Run(1f);
            // The stage's 20 s replace the 100 s; after one second about 19 s remain.
            Assert.Equal(20f, room.MaxTimerTime);
            Assert.InRange(room.timerTimeRemaining, 18.9f, 19.1f);
        }

        [Fact]
        public void WhileTheDollTurnsTheAgentsSeeTheTurnCountDownToRed()
        {
            Room(out var doll, out var albert, out _, equip: Handler, profile: SquidRewards());
            for (int steps = 0; !doll.isDeadly && steps < 500; steps++) EngineLoop.Step(1);
            Assert.True(doll.isDeadly);
            // Observation 13 is small but above zero on the first deadly step.
            Assert.InRange(albert.LastObservations.Observations[13], 0.001f, 0.1f); // seen in the last step of the turn
        }

        [Fact]
        public void TheOverlayWaitsUntilTheRoomHasInitialisedItsAgents()
        {
            var room = Room(out _, out _, out _, equip: Handler, profile: SquidRewards());
            var overlay = new GameObject("AIDevDebug");
            overlay.SetActive(false);
            overlay.AddComponent<v015AIDevDebug>().roomController = room;
            var text = overlay.AddComponent<TMPro.TextMeshProUGUI>();
            Set(overlay.AddComponent<v015ObservationDebug>(), "AgentObservations", true);
            overlay.SetActive(true);
            // Steps until the room has initialised, checking each step that the text is still
            // empty, then one more step fills it.
            for (EngineLoop.Step(1); !room.HasInitialized; EngineLoop.Step(1)) Assert.True(string.IsNullOrEmpty(text.text));
            EngineLoop.Step(1);
            Assert.Contains("Time Until Deadly", text.text);
        }

        [Fact]
        public void TheCameraFollowsTheMainLimbOfTheLeader()
        {
            var room = Room(out _, out var albert, out _);
            var cam = new GameObject("Camera").AddComponent<SimpleCameraFollow>();
            Set(cam, "room", room);
            // A high follow speed makes the camera reach its target within one step.
            Set(cam, "followSpeed", 50f); // reaches its target within a frame
            EngineLoop.Run(1f);
            var hips = albert.Rig.transform.Find("Hips");
            // Moving the hips 4 along x makes the camera follow them on the next step.
            hips.position += Vector3.right * 4;
            EngineLoop.Step(1);
            Assert.Equal(hips.position.x, cam.transform.position.x, 3);
        }

        [Fact]
        public void TheTrackerSumsRewardsByNameAndListsTheBiggestFirst()
        {
            var tracker = new GALVOTIA.Video.V012.v015TotalRewardsTracker();
            tracker.SetUp();
            // Zero scale: "unused" is left out of the totals. rewardRemainingTime is tracked with
            // scale 1 but never added, so it totals 0.
            tracker.TrackRewardName(null, 0f, "unused"); // a zero scale is not tracked
            tracker.TrackRewardName(null, 1f, "rewardRemainingTime");
            tracker.AddReward("rewardForMovementDuringRedLight", -2f);
            tracker.AddReward("rewardForMovementDuringRedLight", -3f);
            tracker.AddReward("rewardReachedFinishLine", 4f);

            // -2 + -3 + 4 = -1. The string lists totals by magnitude: -5, 4, then 0.
            Assert.Equal(-1f, tracker.GetCumulativeReward(), 3);
            Assert.Equal("rewardForMovementDuringRedLight: -5\nrewardReachedFinishLine: 4\nrewardRemainingTime: 0\n",
                tracker.GetRewardTotalsString());

            tracker.ResetTracker();
            // ResetTracker brings the cumulative reward back to 0.
            Assert.Equal(0f, tracker.GetCumulativeReward());
        }
    }
}
