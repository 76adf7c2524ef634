using System.Collections.Generic;
using System.Reflection;
using Cinemachine;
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
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .SetValue(target, value);

        private static T Get<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .GetValue(target);

        /// <summary>A hurdles room under a RoomManager with two humanoid runners, Albert ahead of Bailey.</summary>
        private static HurdlesRoomController Room(bool recording, out GALVOTIAAgentController albert, out GALVOTIAAgentController bailey)
        {
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            var manager = FightPlatesBuild.Managers(recording, null, ("Albert", profile), ("Bailey", profile));
            var roomGo = new GameObject("HurdlesRoom");
            roomGo.SetActive(false);
            roomGo.transform.SetParent(manager.transform, false);
            var room = roomGo.AddComponent<HurdlesRoomController>();
            room.MaxTimerTime = 100;
            roomGo.AddComponent<HurdlesRoomEndSequencer>();
            var cameras = new GameObject("Cameras");
            cameras.transform.SetParent(roomGo.transform, false);
            var helper = cameras.AddComponent<RoomCameraHelper>();
            Set(helper, "roomStartCameraContainer", new GameObject("Start"));
            Set(helper, "roomEndCameraContainer", new GameObject("End"));
            albert = FightPlatesBuild.Humanoid("Albert", roomGo.transform, new Vector3(3, 0, 0), out _);
            bailey = FightPlatesBuild.Humanoid("Bailey", roomGo.transform, new Vector3(0, 0, 2), out _);
            albert.gameObject.SetActive(true);
            bailey.gameObject.SetActive(true);
            roomGo.SetActive(true);
            return room;
        }

        [Fact]
        public void TheFinishTriggerEndsTheRoomAndTheLeaderWins()
        {
            var room = Room(true, out var albert, out var bailey);
            var finish = new GameObject("Finish");
            finish.transform.SetParent(room.transform, false);
            finish.transform.position = new Vector3(20, 0, 0);
            finish.AddComponent<BoxCollider>().isTrigger = true;
            finish.AddComponent<HurdlesTriggerRoomEnd>();
            EngineLoop.Run(1f);
            Assert.Equal(Phases.AttemptStart, room.CurrentPhase);
            Assert.Same(albert, room.GetAgentInLead());
            Assert.Same(bailey, room.GetAgentInLastPosition());

            // Albert's hips (tagged Agent) reach the finish line.
            var hips = albert.Rig.transform.GetChild(0);
            hips.gameObject.tag = "Agent";
            hips.position = finish.transform.position;
            EngineLoop.Run(3f); // the attempt ends, then its cooldown, then the room

            Assert.Equal(Phases.RoomEnd, room.CurrentPhase);
            Assert.Same(albert, room.winningAgent);
        }

        [Fact]
        public void TheManagerFindsTheNextRowAheadAndPassesTheRandomSwitchOn()
        {
            var course = new GameObject("Course");
            course.SetActive(false);
            var manager = course.AddComponent<HurdleRamdomizerManager>();
            var rows = new List<HurdleRandomizer>();
            for (int i = 0; i < 3; i++)
            {
                var row = new GameObject("Row" + i);
                row.transform.SetParent(course.transform, false);
                row.transform.position = new Vector3(5 * (i + 1), 0, 0);
                row.AddComponent<HurdleRowData>().difficulty = (HurdleRowData.HurdleDifficulty)i;
                var hurdles = new List<GameObject>();
                for (int h = 0; h < 3; h++)
                {
                    var hurdle = new GameObject("Hurdle" + h);
                    hurdle.transform.SetParent(row.transform, false);
                    hurdles.Add(hurdle);
                }
                course.SetActive(false);
                var randomizer = row.AddComponent<HurdleRandomizer>();
                Set(randomizer, "_hurdles", hurdles);
                Set(randomizer, "hurdleDifficulty", Get<object>(randomizer, "hurdleDifficulty").GetType().GetEnumValues().GetValue(i));
                rows.Add(randomizer);
            }
            // Rows listed in the inspector, as a scene may have them.
            Set(manager, "_hurdleRandomizers", new List<HurdleRandomizer>(rows));
            course.SetActive(true);
            EngineLoop.Step(1);

            // Each row shows the hurdle of its difficulty.
            Assert.True(rows[1].transform.GetChild(1).gameObject.activeSelf);
            Assert.False(rows[1].transform.GetChild(0).gameObject.activeSelf);

            var (next, distance) = manager.GetHurdleRowTransform(new Vector3(6, 0, 0));
            Assert.Equal(HurdleRowData.HurdleDifficulty.Medium, next.difficulty);
            Assert.Equal(4f, distance, 3);
            var (none, far) = manager.GetHurdleRowTransform(new Vector3(16, 0, 0));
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
            var head = rig.transform.GetChild(3).gameObject; // "Head"
            head.AddComponent<HeadBonk>();
            head.GetComponent<Rigidbody>().isKinematic = false;
            albert.gameObject.SetActive(true);
            EngineLoop.Step(2);

            var other = new GameObject("OtherAgent");
            other.tag = "Agent";
            other.AddComponent<BoxCollider>();
            other.transform.position = head.transform.position;
            EngineLoop.Step(2);
            Assert.False(albert.isDead);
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

            bailey.Rig.transform.position = new Vector3(10, 0, 0);
            EngineLoop.Step(1);

            Assert.Same(bailey.transform, vcam.Follow);
            Assert.Same(bailey.transform, vcam.LookAt);
        }
    }
}
