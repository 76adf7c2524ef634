using System.Reflection;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Video.V012;
using TMPro;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Issue 11: fighting.</summary>
    public class FightingTests : SceneTest
    {
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .SetValue(target, value);

        /// <summary>A training fighting room under a RoomManager with Albert and Kai and their streak boxes.</summary>
        private static FightingRoomController Fight(out GALVOTIAAgentController albert, out GALVOTIAAgentController kai,
            out TMP_Text albertStreak, out TMP_Text kaiStreak)
        {
            var manager = FightPlatesBuild.Managers();
            manager.gameObject.SetActive(false);
            var roomGo = new GameObject("FightingRoom");
            roomGo.transform.SetParent(manager.transform, false);
            var room = roomGo.AddComponent<FightingRoomController>();
            albertStreak = new GameObject("AlbertStreak").AddComponent<TextMeshProUGUI>();
            kaiStreak = new GameObject("KaiStreak").AddComponent<TextMeshProUGUI>();
            Set(room, "albertWinStreakTextBox", albertStreak);
            Set(room, "kaiWinStreakTextBox", kaiStreak);
            albert = FightPlatesBuild.Humanoid("Albert", roomGo.transform, Vector3.zero, out _);
            kai = FightPlatesBuild.Humanoid("Kai", roomGo.transform, new Vector3(3, 0, 0), out _);
            albert.gameObject.SetActive(true);
            kai.gameObject.SetActive(true);
            manager.gameObject.SetActive(true);
            return room;
        }

        [Fact]
        public void AFightSplitsTheTeamsEndsWhenATeamIsOutAndKeepsStreaks()
        {
            var room = Fight(out var albert, out var kai, out var albertStreak, out var kaiStreak);
            EngineLoop.Step(20);
            Assert.Equal(new[] { albert }, room.alberts);
            Assert.Equal(new[] { kai }, room.kais);
            int attempts = room.AttemptCount;

            kai.KillAgent();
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
            var chest = albert.GetComponentsInChildren<HumanoidLimb>(true)[2];
            Assert.Equal("Chest", chest.name);

            int attempts = room.AttemptCount;
            box.transform.position = chest.transform.position;
            EngineLoop.Step(2);

            // Albert died, so the attempt ended with Kai's win (the agent is already reset)
            Assert.Equal(attempts + 1, room.AttemptCount);
            Assert.Equal("1", kaiStreak.text);
        }
    
        [Fact]
        public void AGrabberLocksATouchedBodyToTheHandAndLetsItGo()
        {
            FightPlatesBuild.Managers();
            var agent = FightPlatesBuild.Humanoid("Albert", null, Vector3.zero, out var rig);
            var hand = rig.GetComponentsInChildren<HumanoidLimb>(true)[8];
            Assert.Equal("Hand_L", hand.name);
            var grabber = hand.gameObject.AddComponent<Grabber>();
            var triggerGo = new GameObject("Interaction");
            triggerGo.transform.SetParent(hand.transform, false);
            triggerGo.AddComponent<BoxCollider>().isTrigger = true;
            triggerGo.AddComponent<AgentInteractionTrigger>();
            agent.gameObject.SetActive(true);
            var body = new GameObject("Opponent").AddComponent<Rigidbody>();
            body.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            body.transform.position = hand.transform.position;
            EngineLoop.Step(2);

            grabber.Execute((int)Grabber.GrabAction.Grab);
            Assert.Equal(body, grabber.GrabbedObject);
            var joint = System.Array.Find(hand.GetComponents<ConfigurableJoint>(), j => j.connectedBody == body);
            Assert.NotNull(joint);
            Assert.Equal(ConfigurableJointMotion.Locked, joint.xMotion);

            grabber.Execute((int)Grabber.GrabAction.Release);
            EngineLoop.Step(1);
            Assert.Null(grabber.GrabbedObject);
            Assert.DoesNotContain(hand.GetComponents<ConfigurableJoint>(), j => j.connectedBody == body);
        }
    }
}
