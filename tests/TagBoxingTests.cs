/*
 * Runs xUnit scenario tests that assemble tag, boxing, maze, movement and target rooms from plain
 * GameObjects, drive them with EngineLoop, and check rewards, phases, observations and timers. The
 * builders (Cube, TagScene, Boxing, TargetRoom) keep objects inactive while components and private
 * fields are filled in, then switch them on afterwards, so setup is complete before Unity's
 * activation callbacks run. Each test then steps or runs the loop and moves transforms directly to
 * stage touches, hits and falls. It reads results back through the agents' reward totals and
 * handlers, and through the room's private fields via CubeBuild.Get.
 */
using System.Linq;
using System.Reflection;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Agent.Humanoid;
using TMPro;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Area 12: tag, boxing, maze, movement and target rooms, built as a scene would hold them.</summary>
    public class TagBoxingTests : SceneTest
    {
        /// <summary>
        /// Short alias so the builders below can write private serialized fields by name, such as
        /// the reward display's text slots and the room's target list.
        /// </summary>
        private static void Set(object target, string field, object value) => CubeBuild.Set(target, field, value);

        /// <summary>
        /// Keyboard.current is static, so one test's fake keyboard would otherwise stay current for
        /// the tests that run after it.
        /// </summary>
        public override void Dispose()
        {
            // Cleared before base.Dispose so the input state is reset whatever the base teardown
            // does.
            Keyboard.current = null;
            base.Dispose();
        }

        /// <summary>Directions from a spawn a few millimetres off its point.</summary>
        private static void Near(Vector3 expected, Vector3 actual) => Assert.Equal(0f, Vector3.Distance(expected, actual), 2);

        /// <summary>A cube agent below the room: controller, behaviour, a simple rig and an ability controller; inactive.</summary>
        private static GALVOTIAAgentController Cube(string agentName, Transform room, Vector3 position)
        {
            // The root starts inactive, so Awake and OnEnable on the controller and handlers are
            // deferred until the caller has added every handler and calls SetActive(true).
            var root = new GameObject(agentName);
            root.SetActive(false);
            // SetParent with false keeps local values, so the position passed in is relative to
            // the room.
            root.transform.SetParent(room, false);
            root.transform.localPosition = position;
            // BehaviorParameters goes on before the controller, so the agent finds it when it
            // initialises.
            root.AddComponent<BehaviorParameters>();
            var agent = root.AddComponent<GALVOTIAAgentController>();
            var info = ScriptableObject.CreateInstance<GALVOTIAAgentInfo>();
            info.AgentName = agentName;
            info.RigType = RigType.Cube;
            agent.AgentInfo = info;
            // The rig child carries the physics body and collider; other code here finds it
            // through transform.Find("Rig"), so the name must stay "Rig".
            var rig = new GameObject("Rig");
            rig.transform.SetParent(root.transform, false);
            rig.AddComponent<Rigidbody>();
            rig.AddComponent<BoxCollider>();
            rig.AddComponent<AgentRigSimple>();
            // The "Abilities" child is found by name in the grab test, which adds GrabAbility to
            // it.
            var abilities = new GameObject("Abilities");
            abilities.transform.SetParent(root.transform, false);
            abilities.AddComponent<AgentAbilityController>();
            return agent;
        }

        /// <summary>
        /// Builds a tag room with a 1 s attempt timer, Albert at x = -3 and Kai at x = +3. Only Kai
        /// gets a TagCatcherHandler, so he is the catcher and Albert the runner. The returned text
        /// fields are the display's reward labels, which tests read as "1.00" or "-1.00".
        /// </summary>
        private static (TagRoom room, GALVOTIAAgentController albert, GALVOTIAAgentController kai, TextMeshProUGUI albertText, TextMeshProUGUI kaiText) TagScene(
            System.Action<Transform, GALVOTIAAgentController> equip = null)
        {
            var managers = FightPlatesBuild.Managers();
            var roomGo = new GameObject("TagRoom");
            // Kept inactive until both agents and any equip additions are in place.
            roomGo.SetActive(false);
            roomGo.transform.SetParent(managers.transform, false);
            var room = roomGo.AddComponent<TagRoom>();
            room.MaxTimerTime = 1f;
            var display = roomGo.AddComponent<TagRewardDisplayController>();
            var albertText = new GameObject("AlbertText").AddComponent<TextMeshProUGUI>();
            var kaiText = new GameObject("KaiText").AddComponent<TextMeshProUGUI>();
            // The display's text slots are private, so they are written by name.
            Set(display, "albertRewardText", albertText);
            Set(display, "kaiRewardText", kaiText);
            room.rewardDisplayController = display;

            var albert = Cube("Albert", roomGo.transform, new Vector3(-3, 0, 0));
            albert.gameObject.AddComponent<TagRewardHandler>();
            var kai = Cube("Kai", roomGo.transform, new Vector3(3, 0, 0));
            kai.gameObject.AddComponent<TagRewardHandler>();
            kai.gameObject.AddComponent<TagCatcherHandler>();
            // The equip hook runs while the agents are still inactive, so anything it adds is in
            // place before their first activation callbacks.
            equip?.Invoke(roomGo.transform, kai);
            // Agents are switched on before the room, so they exist and are initialised when the
            // room starts.
            albert.gameObject.SetActive(true);
            kai.gameObject.SetActive(true);
            roomGo.SetActive(true);
            return (room, albert, kai, albertText, kaiText);
        }

        [Fact]
        public void TagRoomRewardsTheRunnerWhenNoTagHappensByTheCooldown()
        {
            var (room, albert, kai, albertText, kaiText) = TagScene();

            // With MaxTimerTime at 1, 3 s of simulated time are enough for at least one attempt to
            // time out without a tag.
            EngineLoop.Run(3f);

            Assert.True(room.AttemptCount >= 1);
            // A timeout with no tag pays the runner +1 and the catcher -1, and the display formats
            // these to two decimals.
            Assert.Equal("1.00", albertText.text);
            Assert.Equal("-1.00", kaiText.text);
            // The runner and catcher roles are read back from the reward handlers: Albert, without
            // a catcher handler, stays the runner.
            Assert.False(kai.GetHandlerOfType<TagRewardHandler>().isRunner);
            Assert.True(albert.GetHandlerOfType<TagRewardHandler>().isRunner);
        }
    
        [Fact]
        public void KaiClosingHisHandsOnAlbertTagsHim()
        {
            // A fresh Keyboard is installed as current so the test can press keys; Dispose clears
            // it again.
            var keyboard = new Keyboard();
            Keyboard.current = keyboard;
            var (room, albert, kai, albertText, kaiText) = TagScene((roomTransform, catcher) =>
            {
                new GameObject("Sounds").AddComponent<SoundProfile>();
                // The trigger sits 0.75 in front of Kai's rig. With depth 0.5 it spans about 0.5
                // to 1.0 ahead along the rig's local z.
                var front = CubeBuild.Child("Interaction Trigger", catcher.transform.Find("Rig"), new Vector3(0, 0, 0.75f));
                var box = front.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(1, 1, 0.5f);
                front.AddComponent<AgentInteractionTrigger>();
                catcher.transform.Find("Abilities").gameObject.AddComponent<GrabAbility>();
                // One discrete branch of size 2 and no continuous actions, which gives the grab an
                // on/off action.
                catcher.GetComponent<BehaviorParameters>().BrainParameters.ActionSpec = new ActionSpec(0, new[] { 2 });
            });
            // The timer is raised so the attempt cannot time out while the test stages the grab.
            room.MaxTimerTime = 100f;
            EngineLoop.Run(0.5f);

            // Albert just in front of Kai: touching alone is no tag, closing the hands is.
            albert.transform.position = kai.transform.position + new Vector3(0, 0, 1.2f);
            // After three steps with Albert inside the trigger, the phase must still be
            // AttemptStart, which shows that contact alone ends nothing.
            EngineLoop.Step(3);
            Assert.Equal(Phases.AttemptStart, room.CurrentPhase);
            // Holding F is what the test expects to close Kai's hands, and two steps later the tag
            // must have ended the attempt.
            keyboard.fKey.SetPressed(true);
            EngineLoop.Step(2);

            // A tag reverses the timeout payout: the catcher gets +1 and the runner -1.
            Assert.Equal(Phases.AttemptCooldown, room.CurrentPhase);
            Assert.Equal("-1.00", albertText.text);
            Assert.Equal("1.00", kaiText.text);
        }

        [Fact]
        public void TagCatcherHandlerObservesTheNearestLiveRunner()
        {
            // Captured by the equip lambda, so the test can later kill this second runner.
            GALVOTIAAgentController near = null;
            var (room, albert, kai, _, _) = TagScene((roomTransform, catcher) =>
            {
                // This second runner, also named Albert, is at (3, 0, 4), so it is 4 from Kai
                // along z, while the first Albert at (-3, 0, 0) is 6 away along x.
                near = Cube("Albert", roomTransform, new Vector3(3, 0, 4)); // 4 in front of Kai
                near.gameObject.AddComponent<TagRewardHandler>();
                near.gameObject.SetActive(true);
            });
            room.MaxTimerTime = 100f;
            EngineLoop.Run(0.5f);
            var catcher = kai.GetHandlerOfType<TagCatcherHandler>();

            // The first three observations are the chosen runner's offset from Kai, here (0, 0,
            // 4).
            Assert.Same(near, catcher.runner);
            Assert.Equal(new[] { 0f, 0f, 4f }, kai.LastObservations.Observations.Take(3));

            // With the near runner dead, the other one, 6 to Kai's left, is observed.
            near.KillAgent();
            // One step is enough for the catcher handler to drop the dead runner and pick the
            // remaining one, whose offset is (-6, 0, 0).
            EngineLoop.Step(1);
            Assert.Same(albert, catcher.runner);
            Assert.Equal(new[] { -6f, 0f, 0f }, kai.LastObservations.Observations.Take(3));
        }

        /// <summary>A training boxing room with Albert and Kai, each with a BoxingHandler facing the other.</summary>
        private static BoxingRoom Boxing(RewardProfile profile, out AgentRigHumanoid albertRig, out AgentRigHumanoid kaiRig)
        {
            // Both agents share one reward profile, so each one's totals can be read per module.
            var managers = FightPlatesBuild.Managers(false, null, ("Albert", profile), ("Kai", profile));
            managers.gameObject.SetActive(false); // the manager starts first and initialises the room's agents
            var roomGo = new GameObject("BoxingRoom");
            roomGo.SetActive(false);
            roomGo.transform.SetParent(managers.transform, false);
            var room = roomGo.AddComponent<BoxingRoom>();
            room.MaxTimerTime = 1f;
            var albert = FightPlatesBuild.Humanoid("Albert", roomGo.transform, Vector3.zero, out albertRig);
            var kai = FightPlatesBuild.Humanoid("Kai", roomGo.transform, new Vector3(3, 0, 0), out kaiRig);
            foreach (var rig in new[] { albertRig, kaiRig })
                rig.forwardSpawnAngleX = rig.backwardSpawnAngleX = rig.halfAngleY = rig.maxSpawnVelocity = 0f;
            // Each BoxingHandler's private Opponent field is wired to the other agent, so each
            // agent's boxing logic refers to the other.
            CubeBuild.Set(albert.gameObject.AddComponent<BoxingHandler>(), "Opponent", kai);
            CubeBuild.Set(kai.gameObject.AddComponent<BoxingHandler>(), "Opponent", albert);
            albert.gameObject.SetActive(true);
            kai.gameObject.SetActive(true);
            roomGo.SetActive(true);
            // The managers object is switched on last, after the room and agents, as the comment
            // above requires.
            managers.gameObject.SetActive(true);
            return room;
        }

        [Fact]
        public void ABoxingHitPaysItsForceAndWinsTheRoundOnTheScoreboard()
        {
            var hitForce = ScriptableObject.CreateInstance<HitForceReward>();
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(hitForce);
            var room = Boxing(profile, out var albertRig, out var kaiRig);
            var albert = albertRig.GetComponentInParent<GALVOTIAAgentController>();
            // With MaxTimerTime at 1, 1.5 s passes the first attempt's end.
            EngineLoop.Run(1.5f); // past the first attempt end, which follows no round
            while (room.CurrentPhase != Phases.AttemptStart) EngineLoop.Step(); // and its cooldown
            // The attempt count is saved so the later Run can be shown to have closed this round.
            int attempt = room.AttemptCount;

            // Albert's right hand, 1 kg, strikes Kai's resting chest at 5 m/s.
            var hand = albertRig.transform.Find("Hand_R").GetComponent<Rigidbody>();
            var chest = kaiRig.transform.Find("Chest");
            // The hand starts 0.06 short of the chest along x. Kai stands at +3 on x from Albert,
            // so a +x velocity drives it into him within the next two steps.
            hand.position = chest.position - new Vector3(0.06f, 0, 0);
            hand.linearVelocity = new Vector3(5, 0, 0);
            EngineLoop.Step(2);

            // Force 1 x 5 / 0.02 = 250, paid at 0.01 per 100.
            Assert.Equal(0.025f, albert.GetCumulativeReward(hitForce), 4);
            // Three more seconds end this 1 s attempt, so the hit must now count as Albert's
            // round.
            EngineLoop.Run(3f);
            Assert.True(room.AttemptCount > attempt);
            // The scoreboard holds a single 1 for Albert's round, and the private win-rate fields
            // give Albert 1 and Kai 0.
            Assert.Equal(new[] { 1 }, room.scoreboard);
            Assert.Equal(1f, CubeBuild.Get<float>(room, "albertWinRateValue"));
            Assert.Equal(0f, CubeBuild.Get<float>(room, "kaiWinRateValue"));
        }

        [Fact]
        public void BoxingRewardPaysTheStandingAgentWhileTheOpponentIsDown()
        {
            var boxing = ScriptableObject.CreateInstance<BoxingReward>();
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(boxing);
            var room = Boxing(profile, out var albertRig, out var kaiRig);
            foreach (var rig in new[] { albertRig, kaiRig })
                rig.GetComponentInParent<GALVOTIAAgentController>().gameObject.AddComponent<ChestHandler>();
            // The timer is raised so no attempt end interrupts the 10 measured steps.
            room.MaxTimerTime = 100f;
            EngineLoop.Step(3);
            var albert = albertRig.GetComponentInParent<GALVOTIAAgentController>();
            var kai = kaiRig.GetComponentInParent<GALVOTIAAgentController>();

            // Albert's chest 1 over his rig (standing), Kai's at its 0.3 (down).
            albertRig.transform.Find("Chest").localPosition = new Vector3(0, 1f, 0);
            // Totals are taken before the steps, because earlier steps may already have paid
            // something.
            float albertBefore = albert.GetCumulativeReward(boxing), kaiBefore = kai.GetCumulativeReward(boxing);
            EngineLoop.Step(10);

            // 0.1 over 10 steps is 0.01 per step for the standing agent. Kai, whose chest stays
            // down, gains nothing.
            Assert.Equal(0.1f, albert.GetCumulativeReward(boxing) - albertBefore, 3);
            Assert.Equal(0f, kai.GetCumulativeReward(boxing) - kaiBefore);
        }

        [Fact]
        public void ABoxingRoomWithOneAgentRefusesToStart()
        {
            var managers = FightPlatesBuild.Managers();
            var roomGo = new GameObject("BoxingRoom");
            roomGo.SetActive(false);
            roomGo.transform.SetParent(managers.transform, false);
            var room = roomGo.AddComponent<BoxingRoom>();
            // Only one humanoid is created, so the BoxingRoom's two-agent check fails.
            FightPlatesBuild.Humanoid("Albert", roomGo.transform, Vector3.zero, out _).gameObject.SetActive(true);
            roomGo.SetActive(true);
            // Both logged errors are declared as expected, so the scene test does not fail on
            // them.
            ExpectError("BoxingRoom is designed for two Agent!");
            ExpectError("RoomController.LateInitialize failed"); // the agents were never looked up

            // Start throws before the room's own start, so no attempt ever begins.
            EngineLoop.Run(2f);
            // A zero attempt count after 2 s shows that the failed start stopped the attempt cycle
            // entirely.
            Assert.Equal(0, room.AttemptCount);
        }

        /// <summary>
        /// A one-humanoid room of the given type: Albert at (0, 0, -5) with a still spawn and a
        /// ChestHandler, and one pressure-plate target under a holder at (0, 0.3, 5), at chest height.
        /// </summary>
        private static T TargetRoom<T>(RewardProfile profile, out GALVOTIAAgentController albert, out AgentRigHumanoid rig,
            out Transform holder, System.Action<GameObject> addToAgent = null, params Vector3[] morePlates) where T : RoomController
        {
            // The room's single agent, Albert, is registered with the given profile.
            var managers = FightPlatesBuild.Managers(false, null, ("Albert", profile));
            managers.gameObject.SetActive(false);
            var roomGo = new GameObject(typeof(T).Name);
            roomGo.SetActive(false);
            roomGo.transform.SetParent(managers.transform, false);
            var room = roomGo.AddComponent<T>();
            // A 60 s timer leaves plenty of time for the staged steps in these tests.
            room.MaxTimerTime = 60f;
            holder = CubeBuild.Child("Target Holder", roomGo.transform, new Vector3(0, 0.3f, 5)).transform;
            var targets = new System.Collections.Generic.List<Target>();
            // The holder's plate always comes first, so it is Targets[0]. Each extra position in
            // morePlates becomes another plate parented directly to the room.
            foreach (var (parent, at) in new[] { (holder, Vector3.zero) }.Concat(morePlates.Select(p => (roomGo.transform, p))))
            {
                var plateGo = CubeBuild.Child("Plate", parent, at);
                // Each plate is a trigger with the renderer and Animator that PressurePlateExample
                // uses, linked back to this room.
                plateGo.AddComponent<BoxCollider>().isTrigger = true;
                plateGo.AddComponent<MeshRenderer>();
                plateGo.AddComponent<Animator>();
                plateGo.AddComponent<PressurePlateExample>().roomController = room;
                targets.Add(new Target { transform = plateGo.transform });
            }
            // The room's private target list is replaced with the plates built here, in the same
            // order.
            CubeBuild.Set(room, "targets", targets);

            albert = FightPlatesBuild.Humanoid("Albert", roomGo.transform, new Vector3(0, 0, -5), out rig);
            // The spawn point matches Albert's start, so ResetAttempt puts him back at (0, 0, -5),
            // 10 along z from the holder's plate.
            CubeBuild.Spawn(albert.AgentInfo, roomGo.transform, new Vector3(0, 0, -5));
            rig.forwardSpawnAngleX = rig.backwardSpawnAngleX = rig.halfAngleY = rig.maxSpawnVelocity = 0f;
            // The chest is tagged before activation; the target tests touch plates with the chest.
            rig.transform.Find("Chest").tag = "bodypart";
            albert.gameObject.AddComponent<ChestHandler>();
            // The hook adds test-specific handlers while Albert is still inactive.
            addToAgent?.Invoke(albert.gameObject);
            albert.gameObject.SetActive(true);
            roomGo.SetActive(true);
            managers.gameObject.SetActive(true);
            return room;
        }

        [Fact]
        public void MovementRoomRewardsProgressAndMovesTheTargetOnAHit()
        {
            var movement = ScriptableObject.CreateInstance<MovementReward>();
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(movement);
            var room = TargetRoom<MovementRoom>(profile, out var albert, out var rig, out var holder, agent =>
            {
                agent.AddComponent<TargetHandler>();
                agent.AddComponent<MovementHandler>();
            });
            // The room is given the holder to move on a hit, and 2 s as the turn time added to the
            // timer.
            CubeBuild.Set(room, "targetHolder", holder);
            CubeBuild.Set(room, "timeToTurn", 2f);
            EngineLoop.Step(5);
            var targetHandler = albert.GetHandlerOfType<TargetHandler>();
            // Albert at z = -5 and the plate at z = 5 put the target straight ahead, so the
            // direction is forward.
            Near(Vector3.forward, targetHandler.TargetDirectionVector);
            Assert.Equal(0f, albert.GetCumulativeReward(movement), 3); // seeded at the first attempt start: standing still pays nothing

            // One unit toward the target: MovementReward pays 2 per unit, MovementHandler heads forward.
            float before = albert.GetCumulativeReward(movement);
            // Moving the root moves the rig with it, so a one-unit shift is one unit of progress.
            albert.transform.position += Vector3.forward;
            EngineLoop.Step(1);
            Assert.Equal(2f, albert.GetCumulativeReward(movement) - before, 3);
            Near(Vector3.forward, albert.GetHandlerOfType<MovementHandler>().AgentDirectionVector);

            // The chest reaches the plate: the plate marks its target hit, the room moves the target
            // to the origin and clears the hit.
            albert.transform.position = holder.position - new Vector3(0, 0.3f, 0);
            EngineLoop.Step(1);
            Assert.Equal(Vector3.zero, holder.position);
            // 5 units left at 60 s over the first 10 units, plus 2 s to turn: 32 s, from the first attempt on.
            Assert.Equal(32f, CubeBuild.Get<float>(room, "timerTimeRemaining"), 2);
            Assert.False(room.Targets[0].isHit);

            // After a respawn the first step measures from the spawn: standing still pays nothing.
            room.Helper.ResetAttempt();
            while (room.CurrentPhase != Phases.AttemptStart) EngineLoop.Step();
            EngineLoop.Step(1);
            // The whole module total is expected to be 0 here, not only the change since the
            // respawn.
            Assert.Equal(0f, albert.GetCumulativeReward(movement), 3);
        }

        [Fact]
        public void OneAgentFixedTimeResetsWhenTheChestStaysDownTooLong()
        {
            // An empty profile is enough, because only the attempt count is checked.
            var room = TargetRoom<OneAgentFixedTime>(ScriptableObject.CreateInstance<RewardProfile>(), out var albert, out _, out _);
            EngineLoop.Step(5);
            int attempts = room.AttemptCount;
            // 4 s with the chest down stays under the room's 5 s limit, so no reset has happened
            // yet.
            EngineLoop.Run(4f); // the chest lies at 0.3, not above it: down, but under the 5 s
            Assert.Equal(attempts, room.AttemptCount);

            // Two more seconds bring the time down to 6 s, past the limit, so the attempt must
            // have reset.
            EngineLoop.Run(2f);
            Assert.True(room.AttemptCount > attempts);
        }

        [Fact]
        public void MazeRewardsPaysOncePerNewTile()
        {
            var maze = ScriptableObject.CreateInstance<MazeRewards>();
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(maze);
            // There is no TargetRoom here: a cube agent in a OneCubeRoom is enough for tile
            // counting.
            var managers = FightPlatesBuild.Managers(false, null, ("Albert", profile));
            var roomGo = new GameObject("Maze");
            roomGo.SetActive(false);
            roomGo.transform.SetParent(managers.transform, false);
            roomGo.AddComponent<OneCubeRoom>().MaxTimerTime = 100f;
            // Starting at (0.5, 0, 0.5) places Albert in tile (0, 0), which pays the first 0.1.
            var albert = Cube("Albert", roomGo.transform, new Vector3(0.5f, 0, 0.5f));
            albert.gameObject.AddComponent<MazeHandler>();
            albert.gameObject.SetActive(true);
            roomGo.SetActive(true);

            EngineLoop.Run(0.5f);
            // The value is read from the module's "Default" entry, separately from other payments.
            Assert.Equal(0.1f, albert.GetTotalRewardValue(maze, "Default"), 4);

            // Moving to x = 2.5, z = -0.5 is a new tile, so the total rises by one more 0.1 to
            // 0.2.
            albert.transform.position = new Vector3(2.5f, 0, -0.5f); // tile (2, -1)
            EngineLoop.Run(0.5f);
            Assert.Equal(0.2f, albert.GetTotalRewardValue(maze, "Default"), 4);
            Assert.True(albert.GetHandlerOfType<MazeHandler>().tilesExplored.ContainsKey(new Vector2Int(2, -1)));

            // A target hit in the first attempt pays the maze's 10.
            roomGo.GetComponent<OneCubeRoom>().AgentEventPublish(new TargetEventData(1f, 0, "Albert"));
            // The overall total combines both tiles (0.2) with the 10 for the hit, giving 10.2.
            Assert.Equal(10.2f, albert.GetCumulativeReward(), 3);
        }

        [Fact]
        public void ATargetHitAddsTimeInOneAgentVariableTimeAndPaysTheButtonPress()
        {
            var press = ScriptableObject.CreateInstance<ButtonPressReward>();
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(press);
            var room = TargetRoom<OneAgentVariableTime>(profile, out var albert, out _, out var holder);
            // The private time bonus per target hit is set to 5 s.
            CubeBuild.Set(room, "addedTime", 5f);
            EngineLoop.Step(5);
            // The timer is read just before the hit step to measure the bonus.
            float before = CubeBuild.Get<float>(room, "timerTimeRemaining");

            // The chest reaches the plate in the first attempt: 5 s more, 10 to Albert.
            albert.transform.position = holder.position - new Vector3(0, 0.3f, 0);
            EngineLoop.Step(1);

            // The hit step first counts down one fixed step, then adds 5 s.
            Assert.Equal(before - Time.fixedDeltaTime + 5f, CubeBuild.Get<float>(room, "timerTimeRemaining"), 3);
            Assert.Equal(10f, albert.GetCumulativeReward());
            // The hit must not end the attempt, so the room stays in AttemptStart.
            Assert.Equal(Phases.AttemptStart, room.CurrentPhase);
        }

        [Fact]
        public void AHitNamingAnotherAgentAddsTimeButPaysAlbertNothing()
        {
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(ScriptableObject.CreateInstance<ButtonPressReward>());
            var room = TargetRoom<OneAgentVariableTime>(profile, out var albert, out _, out _);
            CubeBuild.Set(room, "addedTime", 5f);
            EngineLoop.Step(5);
            float before = CubeBuild.Get<float>(room, "timerTimeRemaining");

            // The event is published without stepping the loop, so the timer gains exactly 5 s
            // with no fixed step taken off.
            room.AgentEventPublish(new TargetEventData(1f, 0, "Kai"));

            Assert.Equal(before + 5f, CubeBuild.Get<float>(room, "timerTimeRemaining"), 3);
            // The event names Kai, so Albert's total stays at 0.
            Assert.Equal(0f, albert.GetCumulativeReward());
        }

        [Fact]
        public void TargetHandlerSkipsAHitTargetUntilTheNextAttempt()
        {
            var room = TargetRoom<OneAgentFixedTime>(ScriptableObject.CreateInstance<RewardProfile>(), out var albert, out _,
                out var holder, agent => agent.AddComponent<TargetHandler>(), new Vector3(6, 0.3f, 5));
            EngineLoop.Step(5);
            var handler = albert.GetHandlerOfType<TargetHandler>();
            // At the start neither plate is hit, and the holder's plate, 10 straight ahead, is the
            // nearer one.
            Near(Vector3.forward, handler.TargetDirectionVector); // the holder's plate, 10 away

            // On the holder's plate: the other plate, 6 to the right, is the nearest not hit.
            albert.transform.position = holder.position - new Vector3(0, 0.3f, 0);
            // Two steps are enough for the plate to register the hit and for the handler to choose
            // a new target.
            EngineLoop.Step(2);
            Assert.True(room.Targets[0].isHit);
            // From the holder's plate the only target not yet hit is 6 along x, so the direction
            // is right.
            Near(Vector3.right, handler.TargetDirectionVector);

            // The next attempt start resets the plate and its target: back on the spawn the holder's plate is chosen again.
            room.Helper.ResetAttempt();
            while (room.CurrentPhase != Phases.AttemptStart) EngineLoop.Step();
            // One step after the start, the plate is expected to be cleared and the handler to
            // have picked a target again.
            EngineLoop.Step(1);
            Assert.False(room.Targets[0].isHit);
            // Back at the spawn, the holder's plate is again the nearest target not yet hit.
            Near(Vector3.forward, handler.TargetDirectionVector);
        }

        [Fact]
        public void DiveRewardPaysHeightAndProgressOnceTheAgentLeavesTheGround()
        {
            var diveReward = ScriptableObject.CreateInstance<DiveReward>();
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(diveReward);
            var room = TargetRoom<OneAgentFixedTime>(profile, out var albert, out var rig, out _, agent =>
            {
                agent.AddComponent<TargetHandler>();
                agent.AddComponent<DiveHandler>();
                // The ground detector is a tall trigger just under the hips, so it overlaps the
                // ground while Albert stands.
                var feet = CubeBuild.Child("Ground Detector", agent.transform.Find("Rig/Hips"), new Vector3(0, -0.1f, 0));
                var box = feet.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(0.5f, 1.2f, 0.5f);
                feet.AddComponent<DetectGroundedController>();
            });
            // The ground is built after the room, and five steps let the detector report contact
            // before the first checks.
            CubeBuild.Ground(room.transform);
            EngineLoop.Step(5);
            var dive = albert.GetHandlerOfType<DiveHandler>();
            Assert.True(albert.isGrounded);
            Assert.False(dive.IsDiving);

            // Chest up (stable) and the agent 5 over the room: 1.5 above the 3.5 mark each step.
            rig.transform.Find("Chest").localPosition = new Vector3(0, 1f, 0);
            albert.transform.position += Vector3.up * 5;
            // Two steps let the detector register leaving the ground before IsDiving is checked.
            EngineLoop.Step(2);
            Assert.True(dive.IsDiving);
            // The total is saved once diving, so that later steps can be measured on their own.
            float before = albert.GetCumulativeReward(diveReward);

            // One unit toward the target in the air: 10 per unit on top of the height.
            albert.transform.position += Vector3.forward;
            EngineLoop.Step(1);
            // One step pays the 1.5 height reward plus 10 for one unit of progress.
            Assert.Equal(1.5f + 10f, albert.GetCumulativeReward(diveReward) - before, 3);

            // Back away: the retreat is not penalised, the height still pays.
            before = albert.GetCumulativeReward(diveReward);
            albert.transform.position -= Vector3.forward;
            EngineLoop.Step(1);
            // Moving back pays only the 1.5 height reward, with no penalty for the lost distance.
            Assert.Equal(1.5f, albert.GetCumulativeReward(diveReward) - before, 3);

            // The attempt ends in the air; the next one starts on the ground with no dive, so walking pays nothing.
            room.Helper.ResetAttempt();
            while (room.CurrentPhase != Phases.AttemptStart) EngineLoop.Step();
            // After the respawn Albert is grounded again, so two units forward is walking, not
            // diving.
            albert.transform.position += Vector3.forward * 2;
            EngineLoop.Step(1);
            Assert.False(dive.IsDiving);
            // The whole module total is expected to be back at 0 in the new attempt.
            Assert.Equal(0f, albert.GetCumulativeReward(diveReward), 3);
        }

        [Fact]
        public void PaddedObservationHandlerAddsItsZerosAfterTheOtherObservations()
        {
            var managers = FightPlatesBuild.Managers();
            var roomGo = new GameObject("Room");
            roomGo.SetActive(false);
            roomGo.transform.SetParent(managers.transform, false);
            // A plain cube room with a long timer is used, so only the observation order matters.
            roomGo.AddComponent<OneCubeRoom>().MaxTimerTime = 100f;
            var albert = Cube("Albert", roomGo.transform, Vector3.zero);
            // PaddedObservationHandler adds three zero observations.
            albert.gameObject.AddComponent<PaddedObservationHandler>().paddedObservations = 3;
            albert.gameObject.AddComponent<DiveHandler>(); // never grounded here: observes 1
            albert.gameObject.SetActive(true);
            roomGo.SetActive(true);

            EngineLoop.Step(5);
            // DiveHandler's 1 comes first and the three padded zeros follow, so padding is
            // appended after the other observations, not before them.
            Assert.Equal(new[] { 1f, 0f, 0f, 0f }, albert.LastObservations.Observations);
        }
    }
}
