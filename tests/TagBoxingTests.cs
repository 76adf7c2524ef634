using System.Reflection;
using GALVOTIA.Agent;
using TMPro;
using Unity.MLAgents.Policies;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Area 12: tag, boxing, maze, movement and target rooms, built as a scene would hold them.</summary>
    public class TagBoxingTests : SceneTest
    {
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .SetValue(target, value);

        /// <summary>A cube agent below the room: controller, behaviour, a simple rig and an ability controller; inactive.</summary>
        private static GALVOTIAAgentController Cube(string agentName, Transform room, Vector3 position)
        {
            var root = new GameObject(agentName);
            root.SetActive(false);
            root.transform.SetParent(room, false);
            root.transform.localPosition = position;
            root.AddComponent<BehaviorParameters>();
            var agent = root.AddComponent<GALVOTIAAgentController>();
            var info = ScriptableObject.CreateInstance<GALVOTIAAgentInfo>();
            info.AgentName = agentName;
            info.RigType = RigType.Cube;
            agent.AgentInfo = info;
            var rig = new GameObject("Rig");
            rig.transform.SetParent(root.transform, false);
            rig.AddComponent<Rigidbody>();
            rig.AddComponent<BoxCollider>();
            rig.AddComponent<AgentRigSimple>();
            var abilities = new GameObject("Abilities");
            abilities.transform.SetParent(root.transform, false);
            abilities.AddComponent<AgentAbilityController>();
            return agent;
        }

        private static (TagRoom room, GALVOTIAAgentController albert, GALVOTIAAgentController kai, TextMeshProUGUI albertText, TextMeshProUGUI kaiText) TagScene()
        {
            var managers = FightPlatesBuild.Managers();
            var roomGo = new GameObject("TagRoom");
            roomGo.SetActive(false);
            roomGo.transform.SetParent(managers.transform, false);
            var room = roomGo.AddComponent<TagRoom>();
            room.MaxTimerTime = 1f;
            var display = roomGo.AddComponent<TagRewardDisplayController>();
            var albertText = new GameObject("AlbertText").AddComponent<TextMeshProUGUI>();
            var kaiText = new GameObject("KaiText").AddComponent<TextMeshProUGUI>();
            Set(display, "albertRewardText", albertText);
            Set(display, "kaiRewardText", kaiText);
            room.rewardDisplayController = display;

            var albert = Cube("Albert", roomGo.transform, new Vector3(-3, 0, 0));
            albert.gameObject.AddComponent<TagRewardHandler>();
            var kai = Cube("Kai", roomGo.transform, new Vector3(3, 0, 0));
            kai.gameObject.AddComponent<TagRewardHandler>();
            kai.gameObject.AddComponent<TagCatcherHandler>();
            albert.gameObject.SetActive(true);
            kai.gameObject.SetActive(true);
            roomGo.SetActive(true);
            return (room, albert, kai, albertText, kaiText);
        }

        [Fact]
        public void TagRoomRewardsTheRunnerWhenNoTagHappensByTheCooldown()
        {
            var (room, albert, kai, albertText, kaiText) = TagScene();

            EngineLoop.Run(3f);

            Assert.True(room.AttemptCount >= 1, $"{room.HasInitialized} {room.CurrentPhase} {albert.HasInitialized} {room.Agents.Count} {room.timerTimeRemaining}");
            Assert.Equal("1.00", albertText.text);
            Assert.Equal("-1.00", kaiText.text);
            Assert.False(kai.GetHandlerOfType<TagRewardHandler>().isRunner);
            Assert.True(albert.GetHandlerOfType<TagRewardHandler>().isRunner);
        }
    }
}
