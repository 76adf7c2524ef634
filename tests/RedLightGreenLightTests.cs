using System.Reflection;
using GALVOTIA.Scene;
using GALVOTIA.Video.V015;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Issue 13: red light, green light (Video/V015, SquidGame*, v015*, MovementThresholdDetector).</summary>
    public class RedLightGreenLightTests : SceneTest
    {
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .SetValue(target, value);

        /// <summary>A v015 room under a RoomManager with a doll at +x and two humanoid runners.</summary>
        private static v015RoomController Room(out DollController doll, out GALVOTIAAgentController albert, out GALVOTIAAgentController bailey)
        {
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            var manager = FightPlatesBuild.Managers(false, null, ("Albert", profile), ("Bailey", profile));
            var roomGo = new GameObject("SquidRoom");
            roomGo.SetActive(false);
            roomGo.transform.SetParent(manager.transform, false);
            var room = roomGo.AddComponent<v015RoomController>();
            room.MaxTimerTime = 100;
            var detectorPrefab = new GameObject("DetectorPrefab");
            Set(room, "MovementThresholdDetectorPrefab", detectorPrefab);

            var dollGo = new GameObject("Doll");
            dollGo.transform.SetParent(roomGo.transform, false);
            dollGo.transform.position = new Vector3(10, 0.8f, 1.5f);
            var lightsGo = new GameObject("Lights");
            lightsGo.AddComponent<MeshRenderer>();
            var light = lightsGo.AddComponent<Light>();
            lightsGo.SetActive(false);
            var indicator = lightsGo.AddComponent<LightIndicator>();
            Set(indicator, "lights", new[] { light });
            lightsGo.SetActive(true);
            doll = dollGo.AddComponent<DollController>();
            Set(doll, "lightIndicator", indicator);
            Set(doll, "laserVis", new GameObject("Laser"));
            room.DollController = doll;

            int agentLayer = LayerMask.NameToLayer("Agent");
            albert = Runner("Albert", roomGo.transform, new Vector3(0, 0, 0), agentLayer);
            bailey = Runner("Bailey", roomGo.transform, new Vector3(0, 0, 3), agentLayer);
            roomGo.SetActive(true);
            return room;
        }

        private static GALVOTIAAgentController Runner(string name, Transform room, Vector3 at, int layer)
        {
            var agent = FightPlatesBuild.Humanoid(name, room, at, out var rig);
            foreach (var t in rig.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = layer;
            var detectorGo = new GameObject("MovementThresholdDetector");
            detectorGo.transform.SetParent(agent.transform, false);
            detectorGo.AddComponent<MovementThresholdDetector>();
            agent.gameObject.SetActive(true);
            return agent;
        }

        [Fact]
        public void OnRedTheDollKillsTheVisibleAgentThatMovesAndSparesTheStillOne()
        {
            var room = Room(out var doll, out var albert, out var bailey);
            var albertHand = albert.Rig.transform.GetChild(8);

            // Green light: moving is safe.
            int steps = 0;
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

        [Fact]
        public void TheTrackerSumsRewardsByNameAndListsTheBiggestFirst()
        {
            var tracker = new GALVOTIA.Video.V012.v015TotalRewardsTracker();
            tracker.SetUp();
            tracker.TrackRewardName(null, 0f, "unused"); // a zero scale is not tracked
            tracker.TrackRewardName(null, 1f, "rewardRemainingTime");
            tracker.AddReward("rewardForMovementDuringRedLight", -2f);
            tracker.AddReward("rewardForMovementDuringRedLight", -3f);
            tracker.AddReward("rewardReachedFinishLine", 4f);

            Assert.Equal(-1f, tracker.GetCumulativeReward(), 3);
            Assert.Equal("rewardForMovementDuringRedLight: -5\nrewardReachedFinishLine: 4\nrewardRemainingTime: 0\n",
                tracker.GetRewardTotalsString());

            tracker.ResetTracker();
            Assert.Equal(0f, tracker.GetCumulativeReward());
        }
    }
}
