/*
 * Tests of the dodgeball court. BuildCourt assembles a team room from CubeBuild parts: two win
 * displays, one ball, and an Albert and a Kai cube, each with the dodgeball handler, movement and
 * a grab-and-throw hand. It then activates the room and steps ten frames, and its fields hold
 * those parts for the tests. Each test must call BuildCourt first (except the self-contained throw
 * ability test). Tests then drive Grabbable, abilities, handlers and reward modules directly or
 * through engine steps, and check win texts, ball state, observation counts and reward totals.
 */
using System.Linq;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Video.V008;
using Unity.MLAgents.Sensors;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static GALVOTIA.Tests.CubeBuild;

namespace GALVOTIA.Tests
{
    public class DodgeballTests : SceneTest
    {
        private DodgeballRoom room;
        private GALVOTIAAgentController albert;
        private GALVOTIAAgentController kai;
        private Dodgeball ball;
        /// <summary>
        /// The text components behind the win displays; the tests read them as percentage strings
        /// such as "100%".
        /// </summary>
        private TMPro.TextMeshProUGUI albertWins;
        private TMPro.TextMeshProUGUI kaiWins;

        /// <summary>
        /// A dodgeball court as the scene holds it: the room with both win displays, one ball,
        /// and an Albert and a Kai cube (rig on the root) with the dodgeball handler, movement and
        /// a grab-and-throw hand in front.
        /// </summary>
        private void BuildCourt(RewardProfile profile = null, bool teamHandlers = false, bool secondKai = false)
        {
            // Each court gets its own keyboard device; the heuristic test presses keys on it.
            Keyboard.current = new Keyboard();
            // TeamRoom gives a 30-second timer and one profile shared by Albert and Kai.
            room = TeamRoom<DodgeballRoom>(profile);
            room.albertWinPercentageDisplay = Display(out albertWins);
            room.kaiWinPercentageDisplay = Display(out kaiWins);

            // Placed 8 units out along z; after an attempt ends, the lethal-ball test expects the
            // ball back at that z.
            ball = CourtBall(room.transform, new Vector3(0, 3, 8));

            var albertInfo = Info("Albert");
            var kaiInfo = Info("Kai");
            // The spawns are 6 units apart on x. The cubes are created at the room origin, and the
            // team-handler test expects them to be 6 apart once the attempt has started.
            Spawn(albertInfo, room.transform, new Vector3(-3, 0.5f, 0));
            Spawn(kaiInfo, room.transform, new Vector3(3, 0.5f, 0));
            albert = Equip(Cube(albertInfo, room.transform, Vector3.zero, out var a, true), a);
            kai = Equip(Cube(kaiInfo, room.transform, Vector3.zero, out var k, true), k);
            // A second Kai shares Kai's info and always gets a KaiHandler, whether or not
            // teamHandlers is set.
            if (secondKai)
                Equip(Cube(kaiInfo, room.transform, Vector3.zero, out var k2, true), k2).gameObject.AddComponent<KaiHandler>();
            if (teamHandlers)
            {
                albert.gameObject.AddComponent<AlbertHandler>();
                kai.gameObject.AddComponent<KaiHandler>();
            }

            room.gameObject.SetActive(true);
            // Ten frames let the agents initialize and the first attempt begin before a test acts.
            EngineLoop.Step(10);
        }

        private static Dodgeball CourtBall(Transform parent, Vector3 localPosition)
        {
            var ballGo = Ball(parent, localPosition);
            ballGo.AddComponent<Grabbable>();
            return ballGo.AddComponent<Dodgeball>();
        }

        private WinPercentageDisplay Display(out TMPro.TextMeshProUGUI text)
        {
            var go = Child("Win Percentage", room.transform, Vector3.zero);
            text = go.AddComponent<TMPro.TextMeshProUGUI>();
            var display = go.AddComponent<WinPercentageDisplay>();
            // Wires the display's private tmp field to the text created with it.
            Set(display, "tmp", text);
            return display;
        }

        private static GALVOTIAAgentController Equip(GALVOTIAAgentController agent, GameObject abilities)
        {
            agent.gameObject.AddComponent<DodgeballHandler>();
            abilities.AddComponent<CubeMovementAbility>();
            // The hand sits 0.75 in front of the cube as a trigger, so tests that place the ball
            // at the hand's position put it within reach.
            var hand = Child("Hand", abilities.transform, new Vector3(0, 0, 0.75f));
            hand.AddComponent<BoxCollider>().isTrigger = true;
            hand.AddComponent<AgentInteractionTrigger>();
            hand.AddComponent<DodgeballGrabAndThrowAbility>();
            // Discrete: movement 3, grab & throw 3.
            agent.GetComponent<Unity.MLAgents.Policies.BehaviorParameters>().BrainParameters.ActionSpec =
                new Unity.MLAgents.Actuators.ActionSpec(0, new[] { 3, 3 });
            return agent;
        }

        [Fact]
        public void ALethalBallKillsItsTargetEndsTheAttemptAndUpdatesTheWinPercentages()
        {
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(ScriptableObject.CreateInstance<DodgeballRewards>());
            BuildCourt(profile);
            string albertTotals = "";
            // The totals are captured when AttemptCooldown is published, because by the end of the
            // two steps the next attempt has already begun.
            PhasePublisher.Subscribe(Phases.AttemptCooldown, _ => albertTotals = albert.GetRewardTotalsString(), false);
            var grabbable = ball.GetComponent<Grabbable>();
            // A grab followed by a release by Albert counts as a throw, which is expected to make
            // the ball lethal.
            grabbable.Grab(albert);
            grabbable.Release();
            Assert.True(ball.isLethal);

            // Moving the ball onto Kai makes it touch Kai during the next two steps.
            ball.transform.position = kai.transform.position;
            EngineLoop.Step(2);

            // The hit that ended the attempt is paid to Albert at its end: 1 + 2 x 0.1.
            Assert.Contains("total Hit Reward: 1.2", albertTotals);

            // Kai died, so the attempt ended with Albert the winner (and the next one began).
            Assert.Equal("100%", albertWins.text);
            Assert.Equal("0%", kaiWins.text);
            // The balls are back at a start point and safe.
            Assert.False(ball.isLethal);
            Assert.Null(ball.LastAgentController);
            Assert.Equal(8f, ball.transform.localPosition.z, 3);
        }

        [Fact]
        public void CatchingAThrownBallKillsTheThrower()
        {
            BuildCourt();
            var grabbable = ball.GetComponent<Grabbable>();
            grabbable.Grab(kai);
            grabbable.Release();
            grabbable.Grab(albert); // Albert catches Kai's throw: Kai dies, Albert wins
            Assert.Equal("100%", albertWins.text);
            Assert.Equal("0%", kaiWins.text);
        }

        [Fact]
        public void BallRulesSidesRandomizerAndGround()
        {
            BuildCourt();
            // The side trigger is raised to y = 20, away from the court's other colliders, and
            // albertSide = false marks it as Kai's side.
            var side = Child("Kai Side", room.transform, new Vector3(0, 20, 0));
            side.AddComponent<BoxCollider>().isTrigger = true;
            side.AddComponent<DodgeballSide>().albertSide = false;
            ball.side = Dodgeball.Side.ALBERT;
            ball.transform.position = side.transform.position;
            EngineLoop.Step(1);
            Assert.Equal(Dodgeball.Side.KAI, ball.side);

            // A free lethal ball touching the ground is safe again.
            ball.SetLethal(true);
            // The ground is added only here and the lethal ball is moved into it, so the next step
            // is expected to make it safe.
            var ground = Ground(room.transform);
            ball.transform.position = ground.transform.position;
            EngineLoop.Step(1);
            Assert.False(ball.isLethal);

            // Five extra balls under a randomizer with a sample count of 2; the court's own ball
            // is not among its children.
            var randomizer = Child("Balls", room.transform, Vector3.zero).AddComponent<DodgeballRandomizer>();
            for (int i = 0; i < 5; i++)
                CourtBall(randomizer.transform, new Vector3(i, 3, 0));
            randomizer.sampleCount = 2;
            EngineLoop.Step(1);
            // The attempt's end (Kai's throw caught) randomizes which balls of the room play next.
            var grabbable = ball.GetComponent<Grabbable>();
            grabbable.Grab(kai);
            grabbable.Release();
            grabbable.Grab(albert);
            // After the caught throw ends the attempt, only two of the randomizer's five balls are
            // expected to remain under it.
            Assert.Equal(2, randomizer.GetComponentsInChildren<Dodgeball>().Length);
        }

        [Fact]
        public void HandlerObservesTheClosestBallsAndRewardsPayAHit()
        {
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(ScriptableObject.CreateInstance<DodgeballRewards>());
            BuildCourt(profile);
            var handler = albert.GetHandlerOfType<DodgeballHandler>();
            var sensor = new VectorSensor();
            handler.AddObservation(sensor);
            // Three own values, then the one ball observed directly: 3 + 11.
            Assert.Equal(14, sensor.Observations.Count);
            // The observed distance is expected to be capped at 8.
            Assert.Equal(Mathf.Min(8f, Vector3.Distance(albert.transform.position, ball.transform.position)), handler.ClosestDodgeballs[0].DistanceToBall, 3);

            // A hit pays the thrower the hit reward plus the unused air-throw bonus: 1 + 2 x 0.1.
            handler.agentsHit = 1;
            EngineLoop.Step(1);
            Assert.Equal(0, handler.agentsHit);
            Assert.Equal(1.2f, albert.GetCumulativeReward() - 0f, 1);
        }

        [Fact]
        public void ARoomThreeRewardModulePaysNoTicksForTheBallOnTheAgentsSide()
        {
            var rewards = ScriptableObject.CreateInstance<DodgeballRewards>();
            // The room-three variant of the module, with the ball placed on Albert's side so the
            // handler counts it there.
            rewards.room = DodgeballRewards.Room.ROOM_3;
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(rewards);
            BuildCourt(profile);
            ball.side = Dodgeball.Side.ALBERT;

            float before = albert.GetTotalRewardValue(rewards, "Frame Ticks");
            EngineLoop.Step(1);

            Assert.Equal(1, albert.GetHandlerOfType<DodgeballHandler>().numBallsOnMySide);
            Assert.Equal(-0.002f, albert.GetTotalRewardValue(rewards, "Frame Ticks") - before, 4); // in the air only
            Assert.Equal(5f, albert.GetTotalRewardValue(rewards, "No Such Reward", 5f)); // a name the module has not reported reads the default
        }

        [Fact]
        public void ADeadHolderDropsTheBallOnceAndLeavesItToItsNextHolder()
        {
            BuildCourt();
            // The step after moving the ball into the hand lets the trigger register it, so
            // Activate(1) can grab it.
            var hand = albert.GetComponentInChildren<DodgeballGrabAndThrowAbility>();
            ball.transform.position = hand.transform.position;
            EngineLoop.Step(1);
            hand.Activate(1);

            // Marking the holder dead is expected to drop the ball on the next step.
            albert.isDead = true;
            EngineLoop.Step(1);

            var grabbable = ball.GetComponent<Grabbable>();
            // After Kai grabs the ball, the further step checks that the dead holder's drop
            // happens only once, leaving Kai holding a lethal ball.
            Assert.True(grabbable.Grab(kai));
            EngineLoop.Step(1);
            Assert.True(grabbable.isGrabbed);
            Assert.True(ball.isLethal);
        }

        [Fact]
        public void GrabAndThrowPicksUpTheBallInReachAndThrowsItLethal()
        {
            BuildCourt();
            var hand = albert.GetComponentInChildren<DodgeballGrabAndThrowAbility>();
            ball.transform.position = hand.transform.position;
            EngineLoop.Step(1);

            // On the grab-and-throw branch, value 1 grabs and value 2 throws.
            hand.Activate(1);
            Assert.Same(ball.GetComponent<Grabbable>(), hand.grabbedObject);
            Assert.True(albert.isHolding);
            Assert.True(ball.isLethal);

            hand.Activate(2);
            Assert.Null(hand.grabbedObject);
            Assert.False(ball.GetComponent<Grabbable>().isGrabbed);
            // The throw is expected to leave the ball moving forward at more than 1 unit per
            // second.
            Assert.True(Vector3.Dot(ball.GetComponent<Rigidbody>().linearVelocity, albert.transform.forward) > 1f);
        }

        [Fact]
        public void ThrowAbilityCarriesItsBallAndThrowsItForward()
        {
            // The throw ability runs alone on a bare object, with no court; its ballPrefab is the
            // ball's own transform.
            var agent = new GameObject("Albert");
            var throwAbility = agent.AddComponent<DodgeballThrowAbility>();
            var thrown = new GameObject("Ball");
            var rb = thrown.AddComponent<Rigidbody>();
            throwAbility.ballPrefab = thrown.transform;

            throwAbility.Activate(1);
            Assert.Same(agent.transform, thrown.transform.parent);
            throwAbility.Activate(2);
            Assert.Null(thrown.transform.parent);
            // The velocity's component along the normalized (forward + 0.1 up) direction is
            // expected to equal throwForce, to two decimal places.
            Assert.Equal(throwAbility.throwForce, Vector3.Dot(rb.linearVelocity, (Vector3.forward + Vector3.up * 0.1f).normalized), 2);
        }

        [Fact]
        public void TeamHandlersObserveTheOtherTeamsDistanceAndHold()
        {
            BuildCourt(teamHandlers: true);
            var albertHandler = albert.GetHandlerOfType<AlbertHandler>();
            var kaiHandler = kai.GetHandlerOfType<KaiHandler>();
            // The hold flag is set by hand, and HandleObservation is called directly with an empty
            // ObsData so the handlers read the current state.
            albert.isHolding = true;
            EngineLoop.Step(1);
            albertHandler.HandleObservation(new ObsData());
            kaiHandler.HandleObservation(new ObsData());

            // Room one: direction, distance, can jump, holds a ball - and no ball values here.
            var sensor = new VectorSensor();
            albertHandler.AddObservation(sensor);
            Assert.Equal(6, sensor.Observations.Count);
            Assert.Equal(6f, albertHandler.ClosestKaiData[0].KaiDistance, 1);
            Assert.True(kaiHandler.AlbertIsHoldingBall);
            Assert.Equal(6f, kaiHandler.AlbertDistance, 1);

            // A dead Albert reads as far away.
            albert.isDead = true;
            kaiHandler.HandleObservation(new ObsData());
            // The comparison is exact, so the dead value is a fixed 9999 rather than a measured
            // distance.
            Assert.Equal(9999f, kaiHandler.AlbertDistance);
        }

        [Fact]
        public void AlbertObservesEachOfTwoKais()
        {
            BuildCourt(teamHandlers: true, secondKai: true);
            var albertHandler = albert.GetHandlerOfType<AlbertHandler>();
            albertHandler.HandleObservation(new ObsData());

            var sensor = new VectorSensor();
            albertHandler.AddObservation(sensor);
            Assert.Equal(18, sensor.Observations.Count); // room one: six values for each of three Kais, the third empty
        }

        [Fact]
        public void RollingVisualTurnsTheModelTowardsWhereTheBallRolls()
        {
            BuildCourt(); // the ball rolls in a room, whose phases it follows
            // The model is a child of the rolling body, and RollingBehavior's private
            // soccerBallModel field is pointed at it.
            var ballGo = Child("Rolling Ball", room.transform, Vector3.zero); // no collider: touches nothing
            var rb = ballGo.AddComponent<Rigidbody>();
            var model = Child("Model", ballGo.transform, Vector3.zero);
            Set(ballGo.AddComponent<RollingBehavior>(), "soccerBallModel", model.transform);
            EngineLoop.Step(1);

            // Ten steps at +x speed are expected to tip the model's top towards +x, with no tilt
            // along z.
            rb.linearVelocity = new Vector3(5, 0, 0);
            EngineLoop.Step(10);
            // Rolling towards +x tips the model's top towards +x.
            Assert.True(model.transform.up.x > 0.1f);
            Assert.Equal(0f, model.transform.up.z, 3);

            // Without its model the behaviour turns itself off.
            ExpectError("RollingBehavior: Soccer Ball Model is not assigned.");
            var bare = Child("Bare", room.transform, Vector3.zero).AddComponent<RollingBehavior>();
            EngineLoop.Step(1);
            Assert.False(bare.enabled);
        }

        [Fact]
        public void DestroyDodgeballDropsABallThatHitsItFiveUnits()
        {
            BuildCourt();
            // A solid collider at y = 20; the ball is expected to end up 5 units below the pit's
            // position.
            var pit = Child("Pit", room.transform, new Vector3(0, 20, 0));
            pit.AddComponent<BoxCollider>();
            pit.AddComponent<DestroyDodgeball>();
            ball.transform.position = pit.transform.position;
            EngineLoop.Step(1);
            Assert.Equal(pit.transform.position.y - 5f, ball.transform.position.y, 2);
        }

        [Fact]
        public void HeuristicInputsReachTheAgentsActionBuffersAndGrabTheBall()
        {
            BuildCourt();
            // Movement takes branch 0, grab & throw branch 1 (its own heuristic writes nothing).
            albert.GetComponent<Unity.MLAgents.Policies.BehaviorParameters>().BrainParameters.ActionSpec =
                new Unity.MLAgents.Actuators.ActionSpec(1, new[] { 3, 3 });
            var heuristics = albert.gameObject.AddComponent<DodgeballHeuristics>();
            // The heuristics need a slider in their private xSlider field; the grab goes to
            // discrete slot 1.
            Set(heuristics, "xSlider", albert.gameObject.AddComponent<UnityEngine.UI.Slider>());
            Set(heuristics, "grabDiscreteIndex", 1);
            // Reads the private ha field so the test can press the dodgeball input actions
            // directly.
            var input = Get<HeuristicActions>(heuristics, "ha")._008Dodgeball;
            var hand = albert.GetComponentInChildren<DodgeballGrabAndThrowAbility>();
            ball.transform.position = hand.transform.position;
            ball.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
            EngineLoop.Step(1);

            // JumpX at 0.5 and Grab pressed; after one step the hand is expected to hold the ball.
            input.JumpX.Press(0.5f);
            input.Grab.Press();
            EngineLoop.Step(1);
            Assert.Same(ball.GetComponent<Grabbable>(), hand.grabbedObject);

            input.Release.Press(); // tracked, written to no slot: the movement in slot 0 (throwIndex) stays
            Keyboard.current.sKey.SetPressed(true);
            // Fresh buffers with one continuous and two discrete slots. The expected values are
            // 0.5 from JumpX, 2 (backward) from the S key, and 1 for the held grab.
            var buffers = new Unity.MLAgents.Actuators.ActionBuffers(new float[1], new int[2]);
            albert.Heuristic(buffers);
            Assert.Equal(0.5f, buffers.ContinuousActions[0]);
            Assert.Equal(2, buffers.DiscreteActions[0]); // backward
            Assert.Equal(1, buffers.DiscreteActions[1]);

            // The same buffers are reused, so the 0 in slot 1 shows the released grab overwriting
            // the earlier 1.
            input.Grab.Release();
            albert.Heuristic(buffers);
            Assert.Equal(0, buffers.DiscreteActions[1]);
        }
    }
}
