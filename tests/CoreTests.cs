/*
 * Tests of the room life cycle: each test builds a training scene with Room and Cube, activates
 * the room, advances the engine with EngineLoop.Step or Run, then checks the recorded phases,
 * attempt counts, agent state and rewards. Room subscribes to every phase and appends each
 * published phase to the shared phases list, so the list holds the complete sequence from the
 * first frame. The room is built inactive, so a test adds its cubes and other parts before it
 * calls SetActive(true).
 */
using System.Collections.Generic;
using System.Linq;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Issue 3: the room life cycle, the agent step, rewards, death and reset.</summary>
    public class CoreTests : SceneTest
    {
        /// <summary>
        /// Filled in publication order by the subscriptions Room makes. xUnit creates a fresh test
        /// class instance per test, so each test starts with an empty list.
        /// </summary>
        private readonly List<Phases> phases = new List<Phases>();
        /// <summary>
        /// Set by Room. RecordingRoomEndsAfterOneAttempt reads it afterwards to switch recording
        /// on.
        /// </summary>
        private RoomManager manager;

        /// <summary>A training scene: one room of the given type under the managers, with a spawn for each agent name.</summary>
        private T Room<T>(float maxTime, RewardProfile profile, params string[] agentNames) where T : RoomController
        {
            // The null check is evaluated once per name, so with no profile given each agent gets
            // its own empty RewardProfile rather than a shared one.
            manager = FightPlatesBuild.Managers(false, null, agentNames.Select(n => (n, profile ?? ScriptableObject.CreateInstance<RewardProfile>())).ToArray());
            var room = CubeBuild.Room<T>(manager);
            room.MaxTimerTime = maxTime;
            CubeBuild.Ground(room.transform);
            // Subscribing to every value of Phases lets the tests compare whole sequences, not
            // just single phases.
            foreach (Phases phase in System.Enum.GetValues(typeof(Phases)))
                PhasePublisher.Subscribe(phase, args => phases.Add(args.Phase), false);
            return room;
        }

        /// <summary>
        /// Adds a spawn chooser and the cube at the same point. rigOnRoot puts the rigid body and
        /// collider on the root, and Feet hangs the ground detector under that root.
        /// </summary>
        private GALVOTIAAgentController Cube(RoomController room, string name, Vector3 spawn, out GameObject abilities)
        {
            var info = CubeBuild.Info(name);
            CubeBuild.Spawn(info, room.transform, spawn);
            var agent = CubeBuild.Cube(info, room.transform, spawn, out abilities, rigOnRoot: true);
            CubeBuild.Feet(agent.gameObject);
            return agent;
        }

        [Fact]
        public void RoomRunsTimedAttemptsAndRaisesThePhasesInOrder()
        {
            // A one-second timer, so a 3.2 second run covers two full attempts with their
            // cooldowns and starts a third.
            var room = Room<OneCubeRoom>(1f, null, "Albert");
            var albert = Cube(room, "Albert", new Vector3(3, 0, 0), out _);
            room.gameObject.SetActive(true);

            EngineLoop.Step(1);
            Assert.Equal(new[] { Phases.RoomStart, Phases.AttemptStart }, phases); // from the first frame
            EngineLoop.Run(3.2f);

            Assert.True(albert.HasInitialized);
            // Take(8) limits the check to the first eight phases, so any later phases inside the
            // run cannot fail it. AttemptCount is expected to be 2 while the third attempt is
            // under way.
            Assert.Equal(new[]
            {
                Phases.RoomStart, Phases.AttemptStart, Phases.AttemptEnd, Phases.AttemptCooldown, Phases.AttemptStart,
                Phases.AttemptEnd, Phases.AttemptCooldown, Phases.AttemptStart,
            }, phases.Take(8));
            Assert.Equal(2, room.AttemptCount);
            Assert.Equal(Phases.AttemptStart, room.CurrentPhase);
        }

        [Fact]
        public void AttemptEndsWhenOnlyOneTeamIsLeft()
        {
            // A ten-second timer keeps the timer from ending the attempt, so only the kill can end
            // it.
            var room = Room<AgentVsAgentRoomController>(10f, null, "Albert", "Kai");
            Cube(room, "Albert", new Vector3(-3, 0, 0), out _);
            var kai = Cube(room, "Kai", new Vector3(3, 0, 0), out _);
            room.gameObject.SetActive(true);
            EngineLoop.Run(0.5f);

            // Killing Kai leaves only Albert's team, and a single step is expected to raise both
            // AttemptEnd and AttemptCooldown.
            kai.KillAgent();
            EngineLoop.Step();

            Assert.Equal(new[] { Phases.RoomStart, Phases.AttemptStart, Phases.AttemptEnd, Phases.AttemptCooldown }, phases);
            Assert.True(kai.isDead); // until the cooldown is over
            // After another half second the cooldown is expected to be over, with Kai alive again
            // and one attempt counted.
            EngineLoop.Run(0.5f);
            Assert.Equal(1, room.AttemptCount);
            Assert.False(kai.isDead);
        }

        [Fact]
        public void RecordingRoomEndsAfterOneAttempt()
        {
            var room = Room<OneCubeRoom>(1f, null, "Albert");
            // Recording together with EndAfterOneAttempt is expected to publish RoomEnd after the
            // first cooldown instead of a second AttemptStart.
            manager.GlobalRecordingSettings.Recording = true;
            room.EndAfterOneAttempt = true;
            // The end sequence's camera containers are named Start and End; the test later finds
            // End by that name to see that it was activated.
            var cameras = CubeBuild.EndSequence(room);
            Cube(room, "Albert", Vector3.zero, out _);
            room.gameObject.SetActive(true);

            EngineLoop.Run(2f);

            Assert.Equal(new[] { Phases.RoomStart, Phases.AttemptStart, Phases.AttemptEnd, Phases.AttemptCooldown, Phases.RoomEnd }, phases);
            Assert.True(cameras.transform.Find("End").gameObject.activeSelf); // the end sequence runs
        }

        [Fact]
        public void TimerRunningOutEndsTheAttemptOnce()
        {
            // A half-second timer: the 1.1 second run reaches the timeout and then passes through
            // the cooldown.
            var room = Room<OneCubeRoom>(0.5f, null, "Albert");
            Cube(room, "Albert", Vector3.zero, out _);
            room.gameObject.SetActive(true);

            // The timer stays out during the cooldown, asking for the end every step.
            EngineLoop.Run(1.1f);

            // Counting AttemptEnd checks that a timer which stays out does not end the same
            // attempt a second time.
            Assert.Equal(1, phases.Count(p => p == Phases.AttemptEnd));
            Assert.Equal(1, room.AttemptCount);
        }

        [Fact]
        public void HeuristicActionsReachTheAbilitiesAndHandlersAddObservations()
        {
            var room = Room<OneCubeRoom>(10f, null, "Albert");
            var albert = Cube(room, "Albert", Vector3.zero, out var abilities);
            // Two discrete branches of three values each; branch 0 is expected to carry the
            // rotation.
            albert.GetComponent<BehaviorParameters>().BrainParameters.ActionSpec = new ActionSpec(0, new[] { 3, 3 });
            UnityEngine.InputSystem.Keyboard.current = new UnityEngine.InputSystem.Keyboard();
            abilities.AddComponent<CubeRotateAbility>();
            abilities.AddComponent<CubeMovementAbility>();
            // Two padded observations, which is the count the test later expects in
            // LastObservations.
            var padding = albert.gameObject.AddComponent<PaddedObservationHandler>();
            padding.paddedObservations = 2;
            room.gameObject.SetActive(true);
            EngineLoop.Run(0.5f);
            // The yaw before D is held; the test expects it to change once D maps to
            // CubeRotateAbility.RIGHT.
            float yaw = albert.transform.eulerAngles.y;

            Input.SetKey(KeyCode.D, true);
            EngineLoop.Run(0.5f);

            Assert.Equal(new[] { 3, 3 }.Length, albert.LastActions.DiscreteActions.Length);
            Assert.Equal(CubeRotateAbility.RIGHT, albert.LastActions.DiscreteActions[0]);
            Assert.NotEqual(yaw, albert.transform.eulerAngles.y);
            Assert.Equal(2, albert.LastObservations.Observations.Count);
            // The handler was registered while the agent initialized, so registering it again is
            // expected to return false.
            Assert.False(albert.RegisterComponent(albert.GetComponent<PaddedObservationHandler>()));
        }

        [Fact]
        public void ProfileOfTheAgentsNameRunsItsModulesAndReportsTheirRewards()
        {
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(ScriptableObject.CreateInstance<MazeRewards>());
            var room = Room<OneCubeRoom>(1f, profile, "Albert");
            // Fills the room's private targets field with one target 4 units ahead along z.
            CubeBuild.Set(room, "targets", new List<Target> { new Target { transform = CubeBuild.Child("Target", room.transform, new Vector3(0, 0, 4)).transform } });
            var albert = Cube(room, "Albert", new Vector3(0.5f, 0, 0.5f), out _);
            albert.gameObject.AddComponent<MazeHandler>();
            room.gameObject.SetActive(true);

            EngineLoop.Run(0.5f);
            // A one-unit shift on x moves the cube onto a second tile, so two tiles count as
            // explored.
            albert.transform.position += new Vector3(1f, 0, 0);
            EngineLoop.Run(0.7f);

            // Two tiles explored at 0.1 each are sent at the attempt end; then 20 / distance to the
            // target, during the cooldown.
            var stats = Academy.Instance.StatsRecorder.Stats;
            Assert.Equal(0.2f, stats["Albert/Reward/Default (MazeRewards)"][0], 3);
            // Worked example: the cube ends at (1.5, 0, 0.5) and the target is at (0, 0, 4), a
            // distance of sqrt(14.5) ≈ 3.81. 20 / 3.81 ≈ 5.25, plus 0.2 gives about 5.45, checked
            // within ±0.02.
            float expected = 0.2f + 20f / new Vector3(1.5f, 0, 3.5f).magnitude;
            Assert.InRange(albert.TotalReward, expected - 0.02f, expected + 0.02f);
            Assert.Contains("total Default: " + albert.TotalReward, albert.GetRewardTotalsString());

            // The second attempt's stat holds that attempt's own rewards only: its one tile.
            EngineLoop.Run(1.4f);
            Assert.Equal(0.1f, stats["Albert/Reward/Default (MazeRewards)"][1], 3);
        }

        [Fact]
        public void PrototypeOverridesWithoutAReplicatorUseThePrototypesInPlace()
        {
            var room = Room<OneCubeRoom>(10f, null, "Albert");
            var albert = Cube(room, "Albert", Vector3.zero, out _);
            // Sets the private overrideAgentPrototypes flag, which has no public setter.
            CubeBuild.Set(room, "overrideAgentPrototypes", true);
            // One prototype for Albert's info with no replicator present; the test expects the
            // existing Albert to be the room's only agent.
            room.AgentPrototypeDatas.Add(new AgentPrototypesData { AgentInfo = albert.AgentInfo, NumberOfAgentsToSpawn = 1 });
            room.gameObject.SetActive(true);

            EngineLoop.Run(0.1f);

            Assert.Equal(new[] { albert }, room.Agents);
            Assert.True(albert.HasInitialized);
        }

        [Fact]
        public void KilledAgentTellsItsHandlersAndTheRoomThenRespawnsAtItsSpawn()
        {
            var room = Room<AgentVsAgentRoomController>(10f, null, "Albert", "Kai");
            var albert = Cube(room, "Albert", new Vector3(-3, 0, 0), out _);
            Cube(room, "Kai", new Vector3(3, 0, 0), out _);
            room.gameObject.SetActive(true);
            EngineLoop.Run(0.5f);
            // Moves Albert well away from its spawn, so the later x of -3 shows a real respawn.
            albert.transform.position = new Vector3(20, 0, 20);
            bool killed = false;
            albert.OnAgentKilled += () => killed = true;

            // Without a step, the event is expected to have fired and the room to be in cooldown
            // already.
            albert.KillAgent();

            Assert.True(killed);
            Assert.Equal(Phases.AttemptCooldown, room.CurrentPhase);
            Assert.True(albert.isDead);
            EngineLoop.Run(1f);
            Assert.False(albert.isDead);
            // Compared to zero decimal places, so small offsets within the spawn area still pass.
            Assert.Equal(-3f, albert.transform.position.x, 0);
            Assert.Equal(Phases.AttemptStart, room.CurrentPhase);
        }
    }
}
