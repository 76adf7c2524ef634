/*
 * Runs the soccer game in an empty scene that is built entirely in code, with the base class
 * clearing the engine loop, collections and object statics before each test. BuildField creates
 * the room, the ball, two goals, spawn points and one Albert and one Kai cube. It then runs an
 * optional equip callback on each cube before activating the room, and steps the engine ten times.
 * Each test then drives the game through EngineLoop.Step (a number of steps), EngineLoop.Run
 * (seconds of time) or direct component calls, and checks texts, fields, velocities and recorded
 * stats. BuildField or BuildEquippedField must run before ShootThrough or any use of the room,
 * ball, goal or agent fields. Static number fields are not cleared by the base reset, because it
 * only empties collections and nulls object references, so tests that read them compare against
 * values taken before acting.
 */
using System.Linq;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Video.V009;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static GALVOTIA.Tests.CubeBuild;

namespace GALVOTIA.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each fact, so the fields below are set up again for every
    /// test and never carry over.
    /// </summary>
    public class SoccerTests : SceneTest
    {
        /// <summary>
        /// One info instance per team is passed to that team's goals, spawn point and cube, so all
        /// of them refer to the same team object.
        /// </summary>
        private readonly GALVOTIAAgentInfo albertInfo = Info("Albert");
        private readonly GALVOTIAAgentInfo kaiInfo = Info("Kai");
        /// <summary>
        /// These fields are null until BuildField runs.
        /// </summary>
        private SoccerRoom room;
        private SoccerBall ball;
        private SoccerGoal albertGoal;
        private SoccerGoal kaiGoal;
        /// <summary>
        /// These are the two agents BuildField creates; tests that add further cubes keep their own
        /// references to them.
        /// </summary>
        private GALVOTIAAgentController albert;
        private GALVOTIAAgentController kai;

        /// <summary>
        /// A soccer field as the scene holds it: the room with its score texts, a ball, the goal
        /// each team shoots at (with its scoring trigger cube), one Albert and one Kai cube agent
        /// with their spawn points. Optional parts go on the agents before the room is activated.
        /// </summary>
        private void BuildField(System.Action<GALVOTIAAgentController, GameObject> equip = null, RewardProfile profile = null)
        {
            // The room is created with the given reward profile (null for none) and stays inactive
            // until the end of this method, so every part below exists when its start-up code
            // runs.
            room = TeamRoom<SoccerRoom>(profile);
            // Two goals win the match; the goals-to-win test relies on this value to see a third
            // goal ignored.
            room.totalGoalsToWin = 2;
            // Tests read the score from these streak texts, for example "1" after Albert's first
            // goal.
            room.albertStreakScoreText = Text(room.transform);
            room.kaiStreakScoreText = Text(room.transform);

            // The ball starts half a unit up at the centre, which makes Albert's distance to it 2
            // m from his spawn at x -2.
            var ballGo = Ball(room.transform, new Vector3(0, 0.5f, 0));
            ball = ballGo.AddComponent<SoccerBall>();
            ballGo.AddComponent<Kickable>();
            // Set writes a member by name; this fixes the ball's speed cap at 20.
            Set(ball, "maxLinearVelocity", 20f);

            // The goal named for Albert has Albert as Team and Kai as DefendingTeam, and the first
            // test shows that shooting through it scores for Albert.
            albertGoal = Goal("Albert Goal", albertInfo, kaiInfo);
            kaiGoal = Goal("Kai Goal", kaiInfo, albertInfo);

            // The spawn points sit at x -2 and x 2 while the cubes are created at the origin, so
            // the distance checks of 2 m and 4 m show the cubes are placed at their spawns when
            // the room starts.
            Spawn(albertInfo, room.transform, new Vector3(-2, 0.5f, 0));
            Spawn(kaiInfo, room.transform, new Vector3(2, 0.5f, 0));
            albert = Cube(albertInfo, room.transform, Vector3.zero, out var albertAbilities);
            kai = Cube(kaiInfo, room.transform, Vector3.zero, out var kaiAbilities);
            // The callback runs once per cube, Albert first, after both exist and before
            // activation; a callback may skip one agent or add further cubes.
            equip?.Invoke(albert, albertAbilities);
            equip?.Invoke(kai, kaiAbilities);

            // Activating the room runs its start-up code with every child in place, and the ten
            // steps let that code finish before the test acts.
            room.gameObject.SetActive(true);
            EngineLoop.Step(10);
        }

        /// <summary>
        /// field defaults to the current room; the room two test passes another parent so that
        /// those goals sit under room two.
        /// </summary>
        private SoccerGoal Goal(string name, GALVOTIAAgentInfo team, GALVOTIAAgentInfo defending, Transform field = null)
        {
            var go = Child(name, field ?? room.transform, Vector3.zero);
            // A kinematic body keeps the goal fixed under physics, while its trigger child can
            // still report the ball.
            go.AddComponent<Rigidbody>().isKinematic = true;
            var goal = go.AddComponent<SoccerGoal>();
            Set(goal, "Team", team);
            Set(goal, "DefendingTeam", defending);
            // The trigger cube detects the ball; ShootThrough reads its position and forward to
            // place the ball.
            var cube = Child("Scored Detection Cube", go.transform, Vector3.zero);
            cube.AddComponent<BoxCollider>().isTrigger = true;
            cube.AddComponent<GoalCheckIfBallIsInChild>();
            goal.ScoredDetectionCube = cube.transform;
            return goal;
        }

        /// <summary>Puts the ball in the goal's trigger cube, then past its back (against the cube's forward).</summary>
        private void ShootThrough(SoccerGoal goal)
        {
            // The ball must first be inside the trigger and then leave it behind the goal, and two
            // steps after each move let physics report the entry and then the exit. The ball ends
            // 2 units from the cube along minus the cube's forward.
            var cube = goal.ScoredDetectionCube;
            ball.transform.position = cube.position;
            EngineLoop.Step(2);
            ball.transform.position = cube.position - cube.forward * 2f;
            EngineLoop.Step(2);
        }

        [Fact]
        public void ABallLeavingThroughTheBackOfAGoalScoresAndTheMatchResultIsRecorded()
        {
            BuildField();
            // After start-up the room must list exactly one agent per team.
            Assert.Equal(new[] { albert }, room.alberts);
            Assert.Equal(new[] { kai }, room.kais);
            // The goals follow the room: room one, large, against the wall, Albert's on the right.
            Assert.Equal(new Vector3(4, 1, 1), albertGoal.transform.localScale);
            // The positions come from scaling, so they are compared to three decimal places.
            Assert.Equal(4.1f, albertGoal.transform.localPosition.x, 3);
            Assert.Equal(-4.1f, kaiGoal.transform.localPosition.x, 3);

            ShootThrough(albertGoal);

            Assert.Equal("1", room.albertStreakScoreText.text);
            Assert.Equal("0", room.kaiStreakScoreText.text);
            // Either state shows that the attempt ended after the goal, so the check accepts both.
            Assert.True(kai.isDead || room.PhaseController.CurrentPhase != Phases.AttemptStart);
            Assert.Equal(SoccerEnvironmentCustomDataTracker.MatchResult.AlbertWin, room.soccerEnvironmentCustomDataTracker.matchResult);
            // 1 is the recorded value for an Albert win, and it is the first value under this key
            // in the test.
            Assert.Equal(1f, Academy.Instance.StatsRecorder.Stats["Soccer Environment/Match Result"][0]);
        }
    
        /// <summary>
        /// What a soccer cube carries: the soccer and team handlers, a grounded detector and a kick
        /// trigger on the rig, and the move, rotate, dash, kick (with its three values) and
        /// communicate abilities, with the behaviour's action spec in their order.
        /// </summary>
        private static void Soccer(GALVOTIAAgentController agent, GameObject abilities)
        {
            // Each soccer cube gets the shared handler plus one team handler chosen by AgentName;
            // the team handler test relies on Albert holding AlbertHandler and Kai holding
            // KaiHandler.
            agent.gameObject.AddComponent<SoccerHandler>();
            if (agent.AgentName == "Albert") agent.gameObject.AddComponent<AlbertHandler>();
            else agent.gameObject.AddComponent<KaiHandler>();

            // Passing true lets GetComponentInChildren find the rig even while it is inactive.
            var rig = agent.GetComponentInChildren<AgentRigSimple>(true).transform;
            Feet(rig.gameObject);
            // The kick box sits 0.75 in front of the rig; the kick tests place the ball at the rig
            // position plus forward times 0.75 so that it lands inside this trigger.
            var kickBox = Child("Kick Box", rig, new Vector3(0, 0, 0.75f));
            kickBox.AddComponent<BoxCollider>().isTrigger = true;
            kickBox.AddComponent<AgentInteractionTrigger>();

            abilities.AddComponent<CubeMovementSoccer>();
            abilities.AddComponent<CubeRotateAbility>();
            // The dash forces are set by name: 10 for a forward dash and 5 for a side dash.
            var dash = abilities.AddComponent<Dash>();
            Set(dash, "dashForce", 10f);
            Set(dash, "sideDashForce", 5f);
            // One KickValues child is added per kick value, in the order x, y, strength, to match
            // the three continuous actions.
            abilities.AddComponent<Kick>();
            foreach (var type in new[] { KickValues.Type.x, KickValues.Type.y, KickValues.Type.strength })
                Child("Kick " + type, abilities.transform, Vector3.zero).AddComponent<KickValues>().type = type;
            var communicate = abilities.AddComponent<SoccerCommunicate>();
            // The object that SoccerCommunicate toggles sits on the rig; the ability test turns it
            // on with value 0 and off with value 1.
            communicate.communicationColliderGameObject = Child("Communication", rig, Vector3.zero);
            // Discrete: move 2, rotate 3, dash 4, kick 2, communicate 2; continuous: the three kick values.
            agent.GetComponent<BehaviorParameters>().BrainParameters.ActionSpec = new ActionSpec(3, new[] { 2, 3, 4, 2, 2 });
        }

        private void BuildEquippedField(RewardProfile profile = null)
        {
            // A new virtual keyboard lets abilities that read keys run, and lets the movement test
            // hold a key down.
            Keyboard.current = new Keyboard();
            BuildField(Soccer, profile);
        }

        [Fact]
        public void SoccerHandlerObservesFortyValuesInRoomOneAndOneMoreInRoomTwo()
        {
            BuildEquippedField();
            var handler = albert.GetComponent<SoccerHandler>();
            var sensor = new VectorSensor();
            // In room one the handler writes 40 values into the sensor.
            handler.AddObservation(sensor);
            Assert.Equal(40, sensor.Observations.Count);
            // Albert stands at x -2 and the ball at the centre: 2 m of the 15 m clamp.
            Assert.Equal(2f / 15f, handler.soccerBallData.AgentDistanceToBall, 2);
            // The room marks the agent nearest the ball; its team then controls the ball.
            ball.transform.position = albert.Rig.transform.position + new Vector3(1, 0, 0);
            // One step lets the room recompute the nearest agent. With the ball at x -1, Albert is
            // 1 m away and Kai is 3 m away, so Albert is nearest.
            EngineLoop.Step(1);
            Assert.Same(albert, room.closestAgentToBall);
            Assert.True(handler.soccerBallData.AllyTeamControlsBall);

            // The handler takes its room version from the room it plays in.
            room.room = SoccerRoom.Room.ROOM_2;
            // Initialize is called again so the handler rereads the room version, and a step
            // refreshes its data; room two adds one value, giving 41.
            handler.Initialize(albert);
            EngineLoop.Step(1);
            sensor = new VectorSensor();
            handler.AddObservation(sensor);
            Assert.Equal(SoccerHandler.Room.ROOM_2, handler.room);
            Assert.Equal(41, sensor.Observations.Count);
        }

        [Fact]
        public void TeamHandlersSortTheOtherAgentsByDistance()
        {
            BuildEquippedField();
            var albertHandler = albert.GetComponent<AlbertHandler>();
            var kaiHandler = kai.GetComponent<KaiHandler>();

            // Each handler is passed an empty ObsData directly, so only its lists of the other
            // team's agents are filled.
            albertHandler.HandleObservation(new ObsData());
            kaiHandler.HandleObservation(new ObsData());

            Assert.Single(albertHandler.ClosestKaiData);
            // Albert at x -2 and Kai at x 2 are 4 m apart, which is checked to one decimal place.
            Assert.Equal(4f, albertHandler.ClosestKaiData[0].OtherAgentDistance, 1);
            Assert.Single(kaiHandler.AllAlbertData);
            Assert.Equal(4f, kaiHandler.ClosestAlbertData[0].OtherAgentDistance, 1);
        }

        [Fact]
        public void ScoringPaysScoredRemainingTimeAndPostRewardsAndTracksThem()
        {
            // The profile holds a single module, SoccerRewards, and is handed to the room so that
            // rewards are paid through it.
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(ScriptableObject.CreateInstance<SoccerRewards>());
            BuildEquippedField(profile);

            // Albert touches the ball, which then strikes a post, and goes in Albert's target goal.
            ball.OnInteracted(albert);
            // A post is any object tagged goalpost; placing it 5 up, away from the agents, means
            // only the ball meets it.
            var post = Child("Post", room.transform, new Vector3(0, 5, 0));
            post.tag = "goalpost";
            post.AddComponent<BoxCollider>();
            // Albert touched the ball last, so two steps with the ball on the post register the
            // hit for Albert.
            ball.transform.position = post.transform.position;
            EngineLoop.Step(2);
            Assert.True(room.albertAlreadyHitGoalPost);
            // The ball is lifted clear of the post before the shot so it does not hit the post
            // again.
            ball.transform.position = new Vector3(0, 20, 0);
            EngineLoop.Step(1);

            // Time left is read just before the shot; the shot's steps use up a little time, so
            // the remaining-time reward must lie within 0.2 below this value.
            float timeLeft = room.timerTimeRemaining;
            // A speed of 5 gives a ball-speed reward of a tenth of that, 0.5.
            ball.GetComponent<Rigidbody>().linearVelocity = new Vector3(5, 0, 0);
            ShootThrough(albertGoal);
            // Style rewards: a tenth of the ball's speed, five times its height over the scorer plus one.
            float height = 5 * albert.Rig.transform.InverseTransformPoint(ball.transform.position).y + 1;
            // 0.6 seconds covers the cooldown after the goal and the reset that sends and keeps
            // the totals.
            EngineLoop.Run(0.6f); // past the cooldown, the reset sends and keeps the totals

            var albertHandler = albert.GetComponent<SoccerHandler>();
            var kaiHandler = kai.GetComponent<SoccerHandler>();
            // The attempt's totals were sent and kept for the debug panel.
            Assert.Contains("rewardScored: 1", albertHandler.lastEpisodeTotalRewards);
            // The post hit shows as 2 in Albert's totals text.
            Assert.Contains("rewardHittingGoalPost: 2", albertHandler.lastEpisodeTotalRewards);
            Assert.Contains("rewardOpponentTeamScored: -1", kaiHandler.lastEpisodeTotalRewards);
            var stats = Academy.Instance.StatsRecorder.Stats;
            // Last picks the most recently recorded value for each stat key.
            Assert.Equal(1f, stats["Albert/rewardScored"].Last());
            Assert.InRange(stats["Albert/rewardForRemainingTime"].Last(), timeLeft - 0.2f, timeLeft);
            Assert.Equal(0.5f, stats["Albert/rewardHittingGoalBallSpeed"].Last(), 2);
            // The height is measured in the scorer's rig space after the shot. For example, a ball
            // 0.2 above the rig gives 5 × 0.2 + 1 = 2.
            Assert.Equal(height, stats["Albert/rewardHittingGoalBallHeight"].Last(), 2);
            Assert.True(stats.ContainsKey("Albert/Average Agent Distance From Ball"));
        }

        [Fact]
        public void DashKickAndCommunicateActOnTheAgentAndTheBall()
        {
            BuildEquippedField();
            // The ability components sit on the controller's object under the agent.
            var abilities = albert.GetComponentInChildren<AgentAbilityController>();
            var rb = albert.GetComponentInChildren<AgentRigSimple>().Rb;
            var dash = abilities.GetComponent<Dash>();
            // 3.1 seconds takes the dash past its starting cooldown; an Activate before then would
            // be refused.
            EngineLoop.Run(3.1f); // the dash starts on cooldown

            // Value 2 gives a forward dash, and after one step the rig's speed along its forward
            // exceeds 1.
            dash.Activate(2);
            EngineLoop.Step(1);
            Assert.True(dash.IsInDash);
            Assert.True(Vector3.Dot(rb.linearVelocity, albert.Rig.transform.forward) > 1f);
            Assert.True(dash.IsOnCoolDown);
            // Half a second ends the dash while its cooldown is still running.
            EngineLoop.Run(0.5f);
            Assert.False(dash.IsInDash);
            // A second dash within the cooldown is refused.
            var before = rb.linearVelocity;
            dash.Activate(2);
            EngineLoop.Step(1);
            Assert.False(dash.IsInDash);

            // The ball in the kick box is kicked along the agent's forward, then the kick cools down.
            var kick = abilities.GetComponent<Kick>();
            var ballRb = ball.GetComponent<Rigidbody>();
            // 0.75 along the rig's forward puts the ball in the kick box. Zeroing its velocity
            // means the later check sees only the kick, and two steps let the trigger register the
            // ball.
            ball.transform.position = albert.Rig.transform.position + albert.Rig.transform.forward * 0.75f;
            ballRb.linearVelocity = Vector3.zero;
            EngineLoop.Step(2);
            Assert.True(kick.BallInKickBox());
            // The kick takes effect inside Activate with no step: the cooldown flag and the ball's
            // forward velocity are already set afterwards.
            kick.Activate(1);
            Assert.True(kick.onCooldown);
            Assert.True(Vector3.Dot(ballRb.linearVelocity, albert.Rig.transform.forward) > 0f);
            // 0.6 seconds ends the kick cooldown.
            EngineLoop.Run(0.6f);
            Assert.False(kick.onCooldown);

            var communicate = abilities.GetComponent<SoccerCommunicate>();
            communicate.Activate(0);
            Assert.True(communicate.communicationColliderGameObject.activeSelf);
            communicate.Activate(1);
            Assert.False(communicate.communicationColliderGameObject.activeSelf);
        }

        [Fact]
        public void CommunicateActsWithNoKeyboardAsInAHeadlessBuild()
        {
            // With no keyboard device at all, the cube gets only the communicate ability and a
            // single discrete branch of two values.
            Keyboard.current = null;
            BuildField((agent, abilities) =>
            {
                abilities.AddComponent<SoccerCommunicate>().communicationColliderGameObject = Child("Communication", agent.transform, Vector3.zero);
                agent.GetComponent<BehaviorParameters>().BrainParameters.ActionSpec = new ActionSpec(0, new[] { 2 });
            });
            var communicate = albert.GetComponentInChildren<SoccerCommunicate>();
            communicate.Activate(0);
            EngineLoop.Step(2);
            Assert.True(communicate.communicationColliderGameObject.activeSelf);
        }

        [Fact]
        public void BallCountsPassesAndStealsIntoTheRoomsTracker()
        {
            // The callback runs once per cube, but ??= adds the second Albert only on the first
            // call, placing it at z 8, away from the others.
            GALVOTIAAgentController second = null; // a second Albert on the field from the start
            BuildField((agent, _) => second ??= Cube(albertInfo, room.transform, new Vector3(0, 0, 8), out _));
            // The ball and the tracker are reset after start-up so that the counts begin at zero
            // for the touches below.
            ball.OnReset();
            room.soccerEnvironmentCustomDataTracker.ResetCustomData();

            ball.OnInteracted(albert);
            ball.OnInteracted(kai);     // Kai steals
            ball.OnInteracted(albert);  // Albert steals back
            ball.OnInteracted(second);  // Albert passes

            var tracker = room.soccerEnvironmentCustomDataTracker;
            // The ball must write into the room's own tracker instance, not a separate one.
            Assert.Same(tracker, ball.soccerEnvironmentCustomDataTracker);
            Assert.Equal(1, tracker.totalKaiSteals);
            Assert.Equal(1, tracker.totalAlbertSteals);
            Assert.Equal(1, tracker.totalAlbertPasses);
            Assert.Same(second, ball.LastAgentToInteract);
        }

        /// <summary>
        /// Counting collision entries on the test object tells the hole test when the wall blocked
        /// it.
        /// </summary>
        private class CollisionCounter : MonoBehaviour
        {
            public int count;
            private void OnCollisionEnter(Collision other) => count++;
        }

        [Fact]
        public void HoleLetsObjectsThroughItsWallWhileInside()
        {
            // The wall is a solid box at the origin. The hole is a trigger at z 3, built inactive
            // so its wall reference is set before it starts.
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            var hole = new GameObject("Hole");
            hole.transform.position = new Vector3(0, 0, 3);
            hole.SetActive(false);
            hole.AddComponent<BoxCollider>().isTrigger = true;
            Set(hole.AddComponent<HoleHandler>(), "wallCollider", wall);
            hole.SetActive(true);
            var thing = new GameObject("Thing");
            thing.transform.position = new Vector3(0, 0, 3);
            thing.AddComponent<SphereCollider>().radius = 0.2f;
            thing.AddComponent<Rigidbody>();
            var counter = thing.AddComponent<CollisionCounter>();
            // One step lets the hole see the object inside it.
            EngineLoop.Step(1);

            // Inside the hole the wall lets it through; once out of the hole it collides again.
            thing.transform.position = Vector3.zero;
            // The object is moved into the wall while the hole still counts it as inside, and no
            // collision is reported.
            EngineLoop.Step(1);
            Assert.Equal(0, counter.count);
            thing.transform.position = new Vector3(0, 0, 3);
            EngineLoop.Step(1);
            // At z -10 the object is outside both the hole and the wall, which ends its stay in
            // the hole; moving it into the wall afterwards gives one collision.
            thing.transform.position = new Vector3(0, 0, -10);
            EngineLoop.Step(1);
            thing.transform.position = Vector3.zero;
            EngineLoop.Step(1);
            Assert.Equal(1, counter.count);
        }

        [Fact]
        public void DevOverlayShowsTheSelectedAgentsPanels()
        {
            BuildEquippedField();
            // The overlay is built inactive so its room and all three panels exist before its
            // start-up code runs; each panel pairs a text with its debug component.
            var overlay = new GameObject("AI Dev Debug");
            overlay.SetActive(false);
            overlay.AddComponent<AIDevDebug>().roomController = room;
            var observations = Child("Observations", overlay.transform, Vector3.zero);
            var observationText = observations.AddComponent<TMPro.TextMeshProUGUI>();
            observations.AddComponent<SoccerObservationDebug>();
            var customData = Child("Custom Data", overlay.transform, Vector3.zero);
            var customDataText = customData.AddComponent<TMPro.TextMeshProUGUI>();
            customData.AddComponent<SoccerCustomDataDebug>();
            var rewards = Child("Rewards", overlay.transform, Vector3.zero);
            var rewardText = rewards.AddComponent<TMPro.TextMeshProUGUI>();
            rewards.AddComponent<SoccerRewardDebug>();
            overlay.SetActive(true);

            // 0.6 seconds lets the panels write their texts, with Albert 0 as the first agent
            // selected.
            EngineLoop.Run(0.6f);
            Assert.Contains("Albert 0's Observations", observationText.text);
            Assert.Contains("Remaining Time", observationText.text);
            Assert.Contains("Soccer Environment Custom Data", customDataText.text);
            Assert.Contains("Albert 0's Custom Data", customDataText.text);
            Assert.Contains("Albert 0's Reward", rewardText.text);

            // The next-agent button moves the selection to Kai 0, and one step refreshes every
            // panel.
            overlay.GetComponent<AIDevDebug>().ClickedNextAgentButton();
            EngineLoop.Step(1);
            Assert.Contains("Kai 0's Observations", observationText.text);
            Assert.Contains("Kai 0's Custom Data", customDataText.text);
        }

        [Fact]
        public void TrainingParametersSizeTheGoalsAndScoringStopsAtTheGoalsToWin()
        {
            BuildField();
            // The group totals are static numbers that the base reset does not clear, so the
            // change is measured from the values taken here.
            float albertGroupBefore = SoccerRoom.totalAlbertGroupReward;
            float kaiGroupBefore = SoccerRoom.totalKaiGroupReward;
            // The goal-size parameter is set before the goal; the small size (0.5 on x) only shows
            // after the next reset.
            Academy.Instance.EnvironmentParameters.SetParameter("GoalSize", (float)SoccerGoal.GOAL_SIZE.SMALL);

            ShootThrough(albertGoal);
            // The winning team's group gets 1 and a tenth of the time left, the other -1.
            Assert.InRange(SoccerRoom.totalAlbertGroupReward - albertGroupBefore, 1f, 1f + 0.1f * room.MaxTimerTime);
            // Kai's group loses exactly 1.
            Assert.Equal(-1f, SoccerRoom.totalKaiGroupReward - kaiGroupBefore, 3);
            // A second of time lets the reset apply the new goal size.
            EngineLoop.Run(1f);
            Assert.Equal(new Vector3(0.5f, 1, 1), albertGoal.transform.localScale);

            // The second goal wins the match at two goals to win, so the third shot after it
            // leaves the text at "2".
            ShootThrough(albertGoal);
            EngineLoop.Run(1f);
            ShootThrough(albertGoal); // two goals won the match: a third is not counted
            Assert.Equal("2", room.albertStreakScoreText.text);
        }

        [Fact]
        public void RoomOneEndSequenceOpensTheFloorSwitchesCamerasAndHandsOverToRoomTwo()
        {
            // The end sequence needs the floor opener, the darkness volume, both cameras, the
            // stacked camera, the ceiling and a second room, and each is set before the call.
            BuildField();
            var floor = Child("Floor", room.transform, Vector3.zero);
            room.floorOpener = floor.AddComponent<FloorOpener>();
            // The floor moves 10 down over half a second.
            Set(room.floorOpener, "moveAmount", new Vector3(0, -10, 0));
            Set(room.floorOpener, "duration", 0.5f);
            var darkness = Child("Room 2 Darkness", room.transform, Vector3.zero);
            darkness.SetActive(false);
            var volume = darkness.AddComponent<UnityEngine.Rendering.Volume>();
            darkness.AddComponent<HandleVolume>();
            room.boxVolumeRoom2Darkness = darkness;
            var room1Camera = Child("Room 1 Camera", room.transform, Vector3.zero);
            var room2Camera = Child("Room 2 Camera", room.transform, Vector3.zero);
            // Room two's camera starts off; the sequence turns it on and turns room one's camera
            // off.
            room2Camera.SetActive(false);
            Set(room, "room1Camera", room1Camera);
            Set(room, "room2Camera", room2Camera);
            room.transitionStackedCamera = new GameObject("Stacked Camera").AddComponent<Camera>();
            room.room2Ceiling = new GameObject("Room 2 Ceiling");
            // Room two is a field of its own, with its goals.
            var room2 = new GameObject("Room 2");
            // Room two is built inactive so that its goals exist when it starts.
            room2.SetActive(false);
            room.secondRoom = room2.AddComponent<SoccerRoom>();
            Goal("Room 2 Albert Goal", albertInfo, kaiInfo, room2.transform);
            Goal("Room 2 Kai Goal", kaiInfo, albertInfo, room2.transform);
            room2.SetActive(true);
            // The three half-second waits line up with the three 0.6 second runs below, one stage
            // per run.
            room.timeToWaitToMoveCamera = 0.5f;
            room.timeInDarkness = 0.5f;
            room.lightTurnOnDuration = 0.5f;

            room.InitiateRoomOneEndSequence();
            // After the first run the darkness is on, the floor is 10 down, the cameras are
            // switched, and the agents and ball are detached from room one.
            EngineLoop.Run(0.6f);
            Assert.True(darkness.activeSelf);
            Assert.Equal(-10f, floor.transform.localPosition.y, 2);
            Assert.True(room2Camera.activeSelf);
            Assert.False(room1Camera.activeSelf);
            Assert.Null(albert.transform.parent);
            Assert.Null(ball.transform.parent);

            // After the second run, room one, its ball, its goals and the room two ceiling are all
            // inactive.
            EngineLoop.Run(0.6f);
            Assert.False(room.gameObject.activeSelf);
            Assert.False(ball.gameObject.activeSelf);
            Assert.False(albertGoal.gameObject.activeSelf);
            Assert.False(room.room2Ceiling.activeSelf);
            // After the third run the volume weight is 0 and both the darkness and the stacked
            // camera are off.
            EngineLoop.Run(0.6f);
            Assert.Equal(0f, volume.weight);
            Assert.False(darkness.activeSelf);
            Assert.False(room.transitionStackedCamera.gameObject.activeSelf);
        }

        [Fact]
        public void RoomTwoDoesNotStartTheRoomOneEndSequence()
        {
            BuildField();
            // With the room set to ROOM_2 the call has no effect: after a second the room is still
            // active and the ball is still its child.
            room.room = SoccerRoom.Room.ROOM_2;
            room.InitiateRoomOneEndSequence();
            EngineLoop.Run(1f);
            Assert.True(room.gameObject.activeSelf);
            Assert.Same(room.transform, ball.transform.parent);
        }

        [Fact]
        public void DecalFollowsTheGroundBelowIt()
        {
            // Ground comes from CubeBuild; here its top lies at y -0.5.
            var field = new GameObject("Field");
            var ground = Ground(field.transform);
            var decal = new GameObject("Decal");
            decal.transform.position = new Vector3(3, 5, 2);
            var canvas = Child("Canvas", decal.transform, Vector3.zero).AddComponent<Canvas>();
            // The decal at (3, 5, 2) places its canvas straight below it on the ground's top, at
            // (3, -0.5, 2).
            Set(decal.AddComponent<ProjectDecalOntoFloor>(), "canvas", canvas);
            EngineLoop.Step(1);
            Assert.Equal(new Vector3(3, -0.5f, 2), canvas.transform.position); // on the ground's top, below the decal
        }

        [Fact]
        public void BallBoundaryOpensAtAttemptStartAndClosesOnceTheBallIsOut()
        {
            BuildField();
            // The ball boundary is a 10 unit box at the room's centre.
            var box = Child("Ball Boundary", room.transform, Vector3.zero).AddComponent<BoxCollider>();
            box.size = new Vector3(10, 10, 10);
            box.gameObject.AddComponent<EnableSoccerballBoundary>();

            // The goal ends the attempt, and within the following second the next attempt starts
            // and makes the box a trigger.
            ShootThrough(albertGoal); // the next attempt starts
            EngineLoop.Run(1f);
            Assert.True(box.isTrigger);
            // The ball is put inside the box and then at z 20, outside it; once it has left, the
            // box is solid again.
            ball.transform.position = new Vector3(0, 0.5f, 0);
            EngineLoop.Step(1);
            ball.transform.position = new Vector3(0, 0.5f, 20);
            EngineLoop.Step(1);
            Assert.False(box.isTrigger);
        }

        [Fact]
        public void SoccerMovementRunsForwardOnTheGroundAndKeepsItsValueInTheAir()
        {
            BuildEquippedField();
            // The ground's top is placed under the agents so that they count as grounded.
            Ground(room.transform).transform.localPosition = new Vector3(0, -0.5f, 0);
            EngineLoop.Step(2);
            var move = albert.GetComponentInChildren<CubeMovementSoccer>();
            var rb = albert.GetComponentInChildren<AgentRigSimple>().Rb;

            // FORWARD sets the rig's forward speed to moveSpeed at once, and NONE brings it to 0.
            move.Activate(CubeMovementSoccer.FORWARD);
            Assert.Equal(albert.moveSpeed, Vector3.Dot(rb.linearVelocity, albert.Rig.transform.forward), 2);
            move.Activate(CubeMovementSoccer.NONE);
            Assert.Equal(0f, rb.linearVelocity.magnitude, 2);

            // Off the ground the last grounded value is repeated, whatever is asked: Albert holds
            // his forward key (his own action each step) until he leaves the ground, then lets go.
            Keyboard.current.wKey.SetPressed(true);
            // Albert's own action each step reads the held W key, which makes forward his last
            // grounded value.
            EngineLoop.Step(1);
            // The body is lifted 5 up and the rig moved with it, so the grounded check fails on
            // the next step.
            rb.position += Vector3.up * 5;
            albert.Rig.transform.position = rb.position;
            EngineLoop.Step(1);
            Keyboard.current.wKey.SetPressed(false);
            EngineLoop.Step(1);
            Assert.False(albert.isGrounded);
            // In the air NONE is not applied, and the forward speed stays at moveSpeed.
            move.Activate(CubeMovementSoccer.NONE);
            Assert.Equal(albert.moveSpeed, Vector3.Dot(rb.linearVelocity, albert.Rig.transform.forward), 2);
        }

        [Fact]
        public void KickValuesAimAndScaleTheKick()
        {
            BuildEquippedField();
            var abilities = albert.GetComponentInChildren<AgentAbilityController>();
            var kick = abilities.GetComponent<Kick>();
            // An arc radius of 30 on x turns the kick 30 degrees when x is 1.
            Set(kick, "kickArcRadiusX", 30f);
            // x and strength are set to 1 and y to 0.
            foreach (var value in abilities.GetComponentsInChildren<KickValues>())
                value.HeuristicsSetValue(value.type == KickValues.Type.y ? 0f : 1f);
            var ballRb = ball.GetComponent<Rigidbody>();
            ball.transform.position = albert.Rig.transform.position + albert.Rig.transform.forward * 0.75f;
            ballRb.linearVelocity = Vector3.zero;
            EngineLoop.Step(2);

            // At full strength the ball's speed equals 100 divided by its mass; for example, a
            // mass of 2 gives 50.
            kick.Activate(1);
            // Full strength is the whole multiplier of 100; x 1 turns the kick 30 degrees to the right.
            var forward = albert.Rig.transform.forward;
            Assert.Equal(100f / ballRb.mass, ballRb.linearVelocity.magnitude, 1);
            Assert.Equal(30f, Vector3.Angle(forward, ballRb.linearVelocity), 1);
            // A positive dot product with the rig's right shows that the turn goes to the right.
            Assert.True(Vector3.Dot(ballRb.linearVelocity, albert.Rig.transform.right) > 0f);
        }

        [Fact]
        public void MoveTargetStepsItsObjectAlongItsAxisAndResetsIt()
        {
            var target = new GameObject("Target");
            MoveTargetAbility mover = null;
            BuildField((agent, abilities) =>
            {
                // Only Albert's cube gets the mover; for Kai the callback returns early.
                if (agent.AgentName != "Albert") return;
                mover = abilities.AddComponent<MoveTargetAbility>();
                mover.objectToMove = target;
                mover.axis = MoveTargetAbility.Axis.X;
                agent.GetComponent<BehaviorParameters>().BrainParameters.ActionSpec = new ActionSpec(0, new[] { 3 });
                // The canvas child starts at (1, 1, 1) locally, and OnReset must bring it back to
                // zero.
                Child("Canvas", abilities.transform, Vector3.one).AddComponent<Canvas>();
            });

            // Each Activate moves the target at once with no step, and the final x of 0.25
            // reflects all three calls.
            mover.Activate(2);
            mover.Activate(2);
            mover.Activate(1);
            Assert.Equal(0.25f, target.transform.position.x, 3);
            mover.OnReset();
            Assert.Equal(Vector3.zero, target.transform.position);
            Assert.Equal(Vector3.zero, mover.GetComponentInChildren<Canvas>().transform.localPosition);
        }

        [Fact]
        public void OnlyOneDashPerAirborneStretchUntilTheAgentLands()
        {
            // No ground is built, so the agents never land and the first dash is an air dash.
            BuildEquippedField(); // no ground: the agents are airborne
            var dash = albert.GetComponentInChildren<Dash>();
            // 3.1 seconds clears the dash's starting cooldown.
            EngineLoop.Run(3.1f);
            dash.Activate(2);
            Assert.True(dash.HasAirDashed);

            // Even once the cooldown is over, a second dash in the same airborne stretch is
            // refused.
            EngineLoop.Run(3.1f); // the cooldown is over, but the air dash is spent
            dash.Activate(2);
            EngineLoop.Step(1);
            Assert.False(dash.IsInDash);

            // Landing gives the air dash back.
            var ground = Ground(room.transform);
            // The ground is placed 1 below the rig, and two steps let the grounded detector see it
            // and clear the air-dash flag.
            ground.transform.position = albert.Rig.transform.position + Vector3.down;
            EngineLoop.Step(2);
            Assert.True(albert.isGrounded);
            Assert.False(dash.HasAirDashed);
            dash.Activate(2);
            EngineLoop.Step(1);
            Assert.True(dash.IsInDash);
        }
    }
}
