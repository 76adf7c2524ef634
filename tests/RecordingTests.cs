using System.IO;
using System.Linq;
using System.Reflection;
using GALVOTIA.Agent;
using GALVOTIA.Recording.Replay;
using GALVOTIA.Recording.Replay.Types;
using TMPro;
using Unity.MLAgents.Policies;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Issue 6: replay recording, replay and ghost visualization.</summary>
    public class RecordingTests : SceneTest
    {
        private readonly string replaysFolder = Path.Combine(Path.GetTempPath(), "galvotia-replays-" + System.Guid.NewGuid().ToString("N"));

        public override void Dispose()
        {
            base.Dispose();
            if (Directory.Exists(replaysFolder)) Directory.Delete(replaysFolder, true);
        }

        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .SetValue(target, value);

        /// <summary>What a recording scene holds.</summary>
        private class Scene
        {
            public RoomManager Manager;
            public OneCubeRoom Room;
            public GALVOTIAAgentController Agent;
            public ReplayManager Replay;
            public Rigidbody Crate;
            public Rigidbody Ball;
            public GameObject Lamp;
            public TextMeshProUGUI Score;
        }

        /// <summary>
        /// A recording RoomManager with one cube room (a cube agent, a crate with a transform
        /// entity, a ball with a rigidbody entity, a lamp with an active-state entity and a score
        /// text with a text entity), a RewardManager, and a ReplayManager set to record.
        /// </summary>
        private Scene BuildRecordingScene(bool record = true)
        {
            var s = new Scene();
            var managers = new GameObject("Managers");
            managers.SetActive(false);
            s.Manager = managers.AddComponent<RoomManager>();
            s.Manager.GlobalRecordingSettings.Recording = true;
            var rewards = new GameObject("RewardManager").AddComponent<RewardManager>();
            rewards.rewardProfiles.Add(new RewardManager.AgentRewardProfile
                { agentName = "Cube", rewardProfile = ScriptableObject.CreateInstance<RewardProfile>() });

            var roomGo = new GameObject("Room 1");
            roomGo.transform.SetParent(managers.transform, false);
            s.Room = roomGo.AddComponent<OneCubeRoom>();
            s.Room.MaxTimerTime = 100;
            Set(s.Manager, "currentRecordingRoom", s.Room);

            var agentGo = new GameObject("Cube");
            agentGo.transform.SetParent(roomGo.transform, false);
            agentGo.AddComponent<BehaviorParameters>();
            s.Agent = agentGo.AddComponent<GALVOTIAAgentController>();
            var info = ScriptableObject.CreateInstance<GALVOTIAAgentInfo>();
            info.AgentName = "Cube";
            info.RigType = RigType.Cube;
            s.Agent.AgentInfo = info;
            var rigGo = new GameObject("Rig");
            rigGo.transform.SetParent(agentGo.transform, false);
            rigGo.AddComponent<Rigidbody>();
            rigGo.AddComponent<BoxCollider>();
            rigGo.AddComponent<AgentRigSimple>();
            var abilities = new GameObject("Abilities");
            abilities.transform.SetParent(agentGo.transform, false);
            abilities.AddComponent<AgentAbilityController>();

            var crate = new GameObject("Crate");
            crate.transform.SetParent(roomGo.transform, false);
            crate.transform.position = new Vector3(5, 0, 0);
            s.Crate = crate.AddComponent<Rigidbody>();
            crate.AddComponent<TransformReplayableEntity>();

            var ball = new GameObject("Ball");
            ball.transform.SetParent(roomGo.transform, false);
            ball.transform.position = new Vector3(-5, 0, 0);
            s.Ball = ball.AddComponent<Rigidbody>();
            ball.AddComponent<RigidbodyReplayableEntity>();

            s.Lamp = new GameObject("Lamp");
            s.Lamp.transform.SetParent(roomGo.transform, false);
            s.Lamp.AddComponent<GameObjectActiveReplayableEntity>();

            var score = new GameObject("Score");
            score.transform.SetParent(roomGo.transform, false);
            s.Score = score.AddComponent<TextMeshProUGUI>();
            s.Score.text = "0";
            score.AddComponent<TextReplayableEntity>();

            var replayGo = new GameObject("ReplayManager");
            replayGo.transform.SetParent(managers.transform, false);
            s.Replay = replayGo.AddComponent<ReplayManager>();
            Set(s.Replay, "debugtext", replayGo.AddComponent<TextMeshProUGUI>());
            Set(s.Replay, "isRecording", record);
            Set(s.Replay, "config_replaysFolder", replaysFolder);

            managers.SetActive(true);
            return s;
        }

        private string[] SavedFiles() =>
            Directory.Exists(replaysFolder) ? Directory.GetFiles(replaysFolder, "*.json", SearchOption.AllDirectories) : new string[0];

        [Fact]
        public void RecordingSavesEveryEntityOfTheAttemptAsJson()
        {
            Debug.unityLogger.logEnabled = true;
            var s = BuildRecordingScene();
            EngineLoop.Step(10);
            System.Console.WriteLine($"DBG init={s.Room.HasInitialized} agent={s.Agent.HasInitialized} phase={s.Room.CurrentPhase}");
            Assert.Equal(Phases.AttemptStart, s.Room.CurrentPhase);

            s.Crate.linearVelocity = Vector3.forward;
            ((AgentRigSimple)s.Agent.Rig).Rb.linearVelocity = Vector3.right;
            EngineLoop.Step(10);
            s.Lamp.SetActive(false);
            s.Score.text = "1";
            EngineLoop.Step(10);
            s.Room.Helper.ResetAttempt(true);

            var file = Assert.Single(SavedFiles());
            var session = ScriptableObject.CreateInstance<ReplaySessionDataSO>();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), session);
            Assert.Equal("Room 1", session.roomName);
            var byName = session.replayObjectsData.ToDictionary(d => d.objectName);
            Assert.Equal(new[] { "Ball", "Crate", "Cube", "Lamp", "Score" }, byName.Keys.OrderBy(k => k));
            Assert.Equal(typeof(AgentSimpleReplayableEntity.AgentSimpleFrame).FullName, byName["Cube"].frameTypeFullName);
            Assert.True(byName["Crate"].serializedFrames.Count >= 20);   // it moved every step
            Assert.True(byName["Cube"].serializedFrames.Count >= 20);
            Assert.Single(byName["Ball"].serializedFrames);                // still: only the first frame
            Assert.Equal(2, byName["Lamp"].serializedFrames.Count);       // on, then off
            Assert.Equal(2, byName["Score"].serializedFrames.Count);      // "0", then "1"
            var lastText = (TextFrame)JsonUtility.FromJson(byName["Score"].serializedFrames[1], typeof(TextFrame));
            Assert.Equal("1", lastText.Text);
        }
    }
}
