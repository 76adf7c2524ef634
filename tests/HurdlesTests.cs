/*
 * Builds hurdles scenes in code and checks them by stepping the engine loop: attempt resets,
 * runner observations and rewards, the rig copycat, the finish trigger, the hurdle course manager,
 * head collisions and the lead camera. Room creates the managers, a room with an end sequencer and
 * camera helper, and two humanoids, all kept inactive until wired. Its optional equip callback
 * runs on each agent before activation, so components and courses added there are already in place
 * when the room wakes. Course adds a three-row hurdle manager to a given object, and Runner is an
 * equip callback that adds the test handler.
 */
using System.Collections.Generic;
using System.Reflection;
using Cinemachine;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Scene;
using GALVOTIA.Scene.Helpers;
using GALVOTIA.Video.V011;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Issue 10: hurdles (Video/V011, HurdlesRewards, HurdlesRoomEndSequencer).</summary>
    public class HurdlesTests : SceneTest
    {
        /// <summary>
        /// Forwards to CubeBuild.Set with a field name; the tests use it to fill private fields
        /// such as hurdle lists that a scene would set in the inspector.
        /// </summary>
        private static void Set(object target, string field, object value) => CubeBuild.Set(target, field, value);

        /// <summary>
        /// Reads a field by name through CubeBuild; Course uses it only to find the enum type
        /// behind a randomizer's difficulty field.
        /// </summary>
        private static T Get<T>(object target, string field) => CubeBuild.Get<T>(target, field);

        /// <summary>A hurdles room under a RoomManager with two humanoid runners, Albert ahead of Bailey.</summary>
        private static HurdlesRoomController Room(bool recording, out GALVOTIAAgentController albert, out GALVOTIAAgentController bailey,
            System.Action<HurdlesRoomController, GALVOTIAAgentController> equip = null, RewardProfile profile = null)
        {
            // Without a profile, both runners share one fresh RewardProfile with no reward
            // modules, so they earn nothing.
            profile ??= ScriptableObject.CreateInstance<RewardProfile>();
            var manager = FightPlatesBuild.Managers(recording, null, ("Albert", profile), ("Bailey", profile));
            var roomGo = new GameObject("HurdlesRoom");
            // The room stays inactive while it is built, so its components start only once the
            // camera helper and both agents exist, when the room is activated at the end.
            roomGo.SetActive(false);
            roomGo.transform.SetParent(manager.transform, false);
            var room = roomGo.AddComponent<HurdlesRoomController>();
            // Raised well above the default of 10 that one test restores, so the attempt timer
            // stays out of the way of the other tests.
            room.MaxTimerTime = 100;
            roomGo.AddComponent<HurdlesRoomEndSequencer>();
            var cameras = new GameObject("Cameras");
            cameras.transform.SetParent(roomGo.transform, false);
            var helper = cameras.AddComponent<RoomCameraHelper>();
            // The camera helper is given empty start and end containers, which is all these tests
            // need from it.
            Set(helper, "roomStartCameraContainer", new GameObject("Start"));
            Set(helper, "roomEndCameraContainer", new GameObject("End"));
            // Albert spawns at x 3 and Bailey at x 0, so Albert leads along +x; the lead, camera
            // and finish tests depend on this.
            albert = FightPlatesBuild.Humanoid("Albert", roomGo.transform, new Vector3(3, 0, 0), out _);
            bailey = FightPlatesBuild.Humanoid("Bailey", roomGo.transform, new Vector3(0, 0, 2), out _);
            // Runs once per agent before anything is active, so a callback that builds shared
            // parts such as a course must guard against doing it twice.
            equip?.Invoke(room, albert);
            equip?.Invoke(room, bailey);
            albert.gameObject.SetActive(true);
            bailey.gameObject.SetActive(true);
            roomGo.SetActive(true);
            return room;
        }

        /// <summary>
        /// A hurdle manager on the (inactive) course object with three rows at x = 5, 10, 15 of rising
        /// difficulty, each holding three hurdles, listed in the inspector as a scene may have them.
        /// </summary>
        private static HurdleRamdomizerManager Course(GameObject course, out List<HurdleRandomizer> rows)
        {
            var manager = course.AddComponent<HurdleRamdomizerManager>();
            rows = new List<HurdleRandomizer>();
            for (int i = 0; i < 3; i++)
            {
                var row = new GameObject("Row" + i);
                row.transform.SetParent(course.transform, false);
                row.transform.position = new Vector3(5 * (i + 1), 0, 0);
                // Row i gets difficulty value i, so row 0 at x 5 is the easy row and row 1 at x 10
                // the medium row.
                row.AddComponent<HurdleRowData>().difficulty = (HurdleRowData.HurdleDifficulty)i;
                var hurdles = new List<GameObject>();
                for (int h = 0; h < 3; h++)
                {
                    var hurdle = new GameObject("Hurdle" + h);
                    hurdle.transform.SetParent(row.transform, false);
                    hurdles.Add(hurdle);
                }
                var randomizer = row.AddComponent<HurdleRandomizer>();
                Set(randomizer, "_hurdles", hurdles);
                // The randomizer's own difficulty field has a separate enum type, so the value is
                // picked by position from that type's declared values rather than cast from the
                // row's enum.
                Set(randomizer, "hurdleDifficulty", Get<object>(randomizer, "hurdleDifficulty").GetType().GetEnumValues().GetValue(i));
                rows.Add(randomizer);
            }
            // The manager gets its own copy of the list, so later changes to the returned rows
            // list do not alter it.
            Set(manager, "_hurdleRandomizers", new List<HurdleRandomizer>(rows));
            return manager;
        }

        /// <summary>
        /// Its signature matches the equip callback so it can be passed straight to Room; the room
        /// argument is ignored.
        /// </summary>
        private static void Runner(HurdlesRoomController room, GALVOTIAAgentController agent) =>
            agent.gameObject.AddComponent<HurdlesTestHandler>();

        // Job 1
        [Fact]
        public void TheAttemptResetsWhenTheLeaderStopsProgressing()
        {
            var room = Room(false, out var albert, out _, Runner);
            // One second of settling lets the room reach its first attempt before the count is
            // read.
            EngineLoop.Run(1f);
            int attempt = room.AttemptCount;

            // Albert leads, walking +x at 0.5 per second: past 4 s he keeps the attempt going.
            for (int i = 0; i < 250; i++)
            {
                // At 0.01 a step, 250 steps move Albert by 2.5 units in total.
                albert.Rig.transform.position += Vector3.right * 0.01f;
                EngineLoop.Step(1);
            }
            Assert.Equal(attempt, room.AttemptCount);

            // He stops: once the 2.4 s history holds less than 0.3 of progress, the attempt resets.
            EngineLoop.Run(2f);
            // The two runs bracket the reset: it has not yet happened 2 s after Albert stops, but
            // it has after another 1.5 s.
            Assert.Equal(attempt, room.AttemptCount);
            EngineLoop.Run(1.5f);
            Assert.Equal(attempt + 1, room.AttemptCount);
        }

        // Job 3
        [Fact]
        public void TheRunnerSeesTheNextRowAndIsPaidForForwardMovementWhileUpright()
        {
            var rewards = ScriptableObject.CreateInstance<HurdlesRewards>();
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            // With the HurdlesRewards module in the shared profile, both runners are paid by it.
            profile.rewardModules.Add(rewards);
            var room = Room(false, out var albert, out _, (r, a) =>
            {
                Runner(r, a);
                // Marks the head limb so the reward can read which way the head faces.
                a.GetComponentInChildren<AgentRigHumanoid>(true).transform.Find("Head").GetComponent<HumanoidLimb>().LimbType = LimbType.Head;
                // The callback runs for both agents; the check stops a second course from being
                // built on the room.
                if (r.HurdleManager == null) Course(r.gameObject, out _);
            }, profile);
            EngineLoop.Run(1f);

            // Albert's limbs average (3, 0.85, 0): the next row is the easy one at (5, 0, 0).
            var obs = albert.LastObservations.Observations;
            // The distance to the row at (5, 0, 0) from (3, 0.85, 0) is √(2² + 0.85²) ≈ 2.173; the
            // next three values are the difficulty one-hot, easy here.
            Assert.Equal(System.MathF.Sqrt(4f + 0.85f * 0.85f), obs[0], 3);
            Assert.Equal(new[] { 1f, 0f, 0f }, new[] { obs[1], obs[2], obs[3] });

            // Upright and facing +z, a step of 0.1 along +x pays 0.1 × 0.5 (the head looks sideways).
            while (room.CurrentPhase != Phases.AttemptStart) EngineLoop.Step(); // not in a cooldown
            float before = albert.TotalReward;
            albert.Rig.transform.position += Vector3.right * 0.1f;
            EngineLoop.Step(2); // the rig measures the step after the reward of that step
            Assert.Equal(0.05f, albert.TotalReward - before, 3);

            // Lying on its side, the same step pays nothing.
            albert.Rig.transform.rotation = Quaternion.Euler(0, 0, 90);
            // One step lets the new rotation take effect before the reward baseline is read.
            EngineLoop.Step(1);
            before = albert.TotalReward;
            albert.Rig.transform.position += Vector3.right * 0.1f;
            EngineLoop.Step(2);
            Assert.Equal(0f, albert.TotalReward - before, 4);
        }

        [Fact]
        public void PastTheLastRowTheRunnerObservesNoRowAhead()
        {
            Room(false, out var albert, out _, (r, a) =>
            {
                Runner(r, a);
                if (r.HurdleManager == null) Course(r.gameObject, out _);
            });
            EngineLoop.Run(1f);
            albert.Rig.transform.position += Vector3.right * 15; // limbs average x = 18, past the row at 15
            EngineLoop.Step(1);
            var obs = albert.LastObservations.Observations;
            // With no row ahead, the distance reads as 20 and the difficulty slots still read as
            // easy.
            Assert.Equal(20f, obs[0]);
            Assert.Equal(new[] { 1f, 0f, 0f }, new[] { obs[1], obs[2], obs[3] });
        }

        [Fact]
        public void TheFirstAttemptMeasuresProgressFromTheSpawn()
        {
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(ScriptableObject.CreateInstance<HurdlesRewards>());
            var room = Room(false, out var albert, out _, (r, a) =>
            {
                Runner(r, a);
                a.GetComponentInChildren<AgentRigHumanoid>(true).transform.Find("Head").GetComponent<HumanoidLimb>().LimbType = LimbType.Head;
            }, profile);
            room.MaxTimerTime = 10; // the room's default
            // Every rigidbody gets the same velocity, so the whole rig moves at 0.5 m/s; with the
            // sideways head each second pays 0.5 × 0.5 = 0.25, so 2 s pays 0.5.
            foreach (var body in albert.Rig.GetComponentsInChildren<Rigidbody>()) body.linearVelocity = new Vector3(0.5f, 0, 0);
            EngineLoop.Run(2f);

            // From x 3 at 0.5 m/s, the head looking sideways: 0.25 a second, nothing for the way from the origin.
            Assert.Equal(0.5f, albert.TotalReward, 1);
            Assert.Equal(-2f, albert.GetHandlerOfType<HurdlesTestHandler>().StartingXPos, 1);
        }

        // Job 4
        [Fact]
        public void TheCopycatRigTakesTheTargetLimbsDriveTargets()
        {
            var room = Room(false, out var albert, out _);
            var copycat = new GameObject("Copycat");
            // The copycat stays inactive until its limbs exist and its target is set.
            copycat.SetActive(false);
            copycat.transform.SetParent(room.transform, false);
            var rigCopycat = copycat.AddComponent<AgentHumanoidRigCopycat>();
            Set(rigCopycat, "targetAgentInfo", albert.AgentInfo);
            // The copy's limbs use the same names as Albert's rig limbs, which is how the test
            // finds the matching heads.
            foreach (var name in new[] { "Hips", "Head" })
            {
                var limb = new GameObject(name);
                limb.transform.SetParent(copycat.transform, false);
                limb.AddComponent<Rigidbody>();
                limb.AddComponent<ConfigurableJoint>();
                limb.AddComponent<GALVOTIA.Video.V012.AgentHumanoidRigCopycatLimb>().shouldShowColors = false;
            }
            copycat.SetActive(true);
            EngineLoop.Run(1f);

            var head = albert.Rig.transform.Find("Head").GetComponent<ConfigurableJoint>();
            head.targetRotation = Quaternion.Euler(30, 0, 0);
            // The limit is changed along with the target, so the test can show that targets are
            // copied while limits are not.
            head.angularXMotion = ConfigurableJointMotion.Limited;
            EngineLoop.Step(1);

            var copyHead = copycat.transform.Find("Head").GetComponent<ConfigurableJoint>();
            Assert.Equal(30f, copyHead.targetRotation.eulerAngles.x, 2);
            Assert.Equal(ConfigurableJointMotion.Free, copyHead.angularXMotion); // limits are not matched

            // Once limit matching is on, the next step copies the Limited motion as well.
            rigCopycat.matchLimits = true;
            EngineLoop.Step(1);
            Assert.Equal(ConfigurableJointMotion.Limited, copyHead.angularXMotion);
        }

        [Fact]
        public void TheFinishTriggerEndsTheRoomAndTheLeaderWins()
        {
            // This room is built with recording on, unlike the others.
            var room = Room(true, out var albert, out var bailey);
            var finish = new GameObject("Finish");
            finish.transform.SetParent(room.transform, false);
            finish.transform.position = new Vector3(20, 0, 0);
            // A trigger collider with HurdlesTriggerRoomEnd acts as the finish line, 17 units
            // ahead of Albert's spawn.
            finish.AddComponent<BoxCollider>().isTrigger = true;
            finish.AddComponent<HurdlesTriggerRoomEnd>();
            EngineLoop.Run(1f);
            Assert.Equal(Phases.AttemptStart, room.CurrentPhase);
            Assert.Same(albert, room.GetAgentInLead());
            Assert.Same(bailey, room.GetAgentInLastPosition());

            // Albert's hips (tagged Agent) reach the finish line.
            var hips = albert.Rig.transform.GetChild(0);
            // Only an object tagged Agent counts at the finish, so the hips are tagged before
            // being moved onto the line.
            hips.gameObject.tag = "Agent";
            hips.position = finish.transform.position;
            EngineLoop.Run(3f); // the attempt ends, then its cooldown, then the room

            Assert.Equal(Phases.RoomEnd, room.CurrentPhase);
            Assert.Same(albert, room.winningAgent);
        }

        [Fact]
        public void TheManagerFindsTheNextRowAheadAndPassesTheRandomSwitchOn()
        {
            var course = CubeBuild.Child("Course", Room(false, out _, out _).transform, Vector3.zero); // the rows follow their room's phases
            // The course stays inactive until Course has filled the lists, so the rows start with
            // their hurdles set.
            course.SetActive(false);
            var manager = Course(course, out var rows);
            course.SetActive(true);
            EngineLoop.Step(1);

            // Each row shows the hurdle of its difficulty.
            Assert.True(rows[1].transform.GetChild(1).gameObject.activeSelf);
            Assert.False(rows[1].transform.GetChild(0).gameObject.activeSelf);

            // From x 6 the row at 5 is behind, so the next row is the medium one at 10, which is 4
            // units away.
            var (next, distance) = manager.GetNextHurdleRow(new Vector3(6, 0, 0));
            Assert.Equal(HurdleRowData.HurdleDifficulty.Medium, next.difficulty);
            Assert.Equal(4f, distance, 3);
            // From x 16 every row is behind, so the result is no row and float.MaxValue.
            var (none, far) = manager.GetNextHurdleRow(new Vector3(16, 0, 0));
            Assert.Null(none);
            Assert.Equal(float.MaxValue, far);

            manager.ToggleRandomization();
            Assert.All(rows, r => Assert.True(r.shouldRandomize));
        }

        [Fact]
        public void AHeadHittingAHurdleKillsButAnotherAgentDoesNot()
        {
            FightPlatesBuild.Managers();
            var albert = FightPlatesBuild.Humanoid("Albert", null, Vector3.zero, out var rig);
            // Child 3 of the humanoid rig is the head.
            var head = rig.transform.GetChild(3).gameObject; // "Head"
            head.AddComponent<HeadBonk>();
            // The head is made non-kinematic so the physics engine reports its contacts.
            head.GetComponent<Rigidbody>().isKinematic = false;
            albert.gameObject.SetActive(true);
            EngineLoop.Step(2);

            // A box tagged Agent placed on the head must not kill the runner.
            var other = new GameObject("OtherAgent");
            other.tag = "Agent";
            other.AddComponent<BoxCollider>();
            other.transform.position = head.transform.position;
            EngineLoop.Step(2);
            Assert.False(albert.isDead);
            // The agent box is removed first, so only the untagged hurdle touches the head next.
            Object.Destroy(other);

            var hurdle = new GameObject("Hurdle");
            hurdle.AddComponent<BoxCollider>();
            hurdle.transform.position = head.transform.position;
            EngineLoop.Step(2);
            Assert.True(albert.isDead);
        }

        [Fact]
        public void TheCameraFollowsWhoeverLeads()
        {
            var room = Room(false, out var albert, out var bailey);
            var camGo = new GameObject("LeadCam");
            camGo.transform.SetParent(room.transform, false);
            var vcam = camGo.AddComponent<CinemachineVirtualCamera>();
            camGo.AddComponent<FollowLeadAgent>();
            EngineLoop.Step(5);

            // Bailey moves to x 10, ahead of Albert at x 3, so the lead changes.
            bailey.Rig.transform.position = new Vector3(10, 0, 0);
            EngineLoop.Step(1);

            // The camera targets the agent's own transform for both Follow and LookAt, not its
            // rig.
            Assert.Same(bailey.transform, vcam.Follow);
            Assert.Same(bailey.transform, vcam.LookAt);
        }
    }
}
