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

            Assert.True(room.AttemptCount >= 1);
            Assert.Equal("1.00", albertText.text);
            Assert.Equal("-1.00", kaiText.text);
            Assert.False(kai.GetHandlerOfType<TagRewardHandler>().isRunner);
            Assert.True(albert.GetHandlerOfType<TagRewardHandler>().isRunner);
        }
    
        [Fact]
        public void ATagRewardsTheCatcherAndEndsTheAttemptEarly()
        {
            var (room, albert, kai, albertText, kaiText) = TagScene();
            room.MaxTimerTime = 100f;
            EngineLoop.Run(0.5f);
            int attempt = room.AttemptCount;

            room.TagHappened();

            Assert.Equal("-1.00", albertText.text);
            Assert.Equal("1.00", kaiText.text);
            EngineLoop.Run(5f); // cooldown: no reversal after a tag
            Assert.Equal("-1.00", albertText.text);
            Assert.True(room.AttemptCount > attempt);
        }

        [Fact]
        public void MazeRewardsPaysOncePerNewTile()
        {
            var maze = ScriptableObject.CreateInstance<MazeRewards>();
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            profile.rewardModules.Add(maze);
            var managers = FightPlatesBuild.Managers(false, null, ("Albert", profile));
            var roomGo = new GameObject("Maze");
            roomGo.SetActive(false);
            roomGo.transform.SetParent(managers.transform, false);
            roomGo.AddComponent<OneCubeRoom>().MaxTimerTime = 100f;
            var albert = Cube("Albert", roomGo.transform, new Vector3(0.5f, 0, 0.5f));
            albert.gameObject.AddComponent<MazeHandler>();
            albert.gameObject.SetActive(true);
            roomGo.SetActive(true);

            EngineLoop.Run(0.5f);
            Assert.Equal(0.1f, albert.GetTotalRewardValue(maze, "Default"), 4);

            albert.transform.position = new Vector3(2.5f, 0, -0.5f); // tile (2, -1)
            EngineLoop.Run(0.5f);
            Assert.Equal(0.2f, albert.GetTotalRewardValue(maze, "Default"), 4);
            Assert.True(albert.GetHandlerOfType<MazeHandler>().tilesExplored.ContainsKey(new Vector2Int(2, -1)));
        }
    }
}
