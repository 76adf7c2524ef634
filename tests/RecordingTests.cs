/*
 * Checks replay recording, playback and ghost copies end to end by building small scenes in code,
 * stepping them with EngineLoop and then inspecting saved JSON files, transforms, rigidbodies and
 * texts. BuildRecordingScene and HideAndSeekBox assemble each scene while its managers object is
 * inactive, so every component and field is in place before anything starts. Private fields are
 * written by name through CubeBuild helpers. Each test instance saves into its own temporary
 * replays folder, and Dispose removes that folder after the base cleanup. Tests that replay a file
 * "in a later session" reset EngineLoop and empty PhasePublisher's static handler tables before
 * they build the second scene.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Recording.Replay;
using GALVOTIA.Recording.Replay.Types;
using GALVOTIA.Video.V010;
using TMPro;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Issue 6: replay recording, replay and ghost visualization.</summary>
    public class RecordingTests : SceneTest
    {
        /// <summary>
        /// A new folder name for each test instance, made from a dash-free GUID, so one test's
        /// saved replays never show up in another test's SavedFiles. The folder is not created
        /// here; SavedFiles treats a missing folder as holding no files.
        /// </summary>
        private readonly string replaysFolder = Path.Combine(Path.GetTempPath(), "galvotia-replays-" + System.Guid.NewGuid().ToString("N"));

        /// <summary>
        /// For a second scene within one test: the destroyed rooms' phase subscribers would
        /// otherwise run when the new room starts.
        /// </summary>
        private static void ClearPhaseSubscribers()
        {
            // Both static dictionaries are fetched by reflection as non-generic IDictionary and
            // emptied. GetValue(null) works because the fields are static. If either field is
            // renamed or stops being static, GetField returns null and this line throws.
            foreach (var name in new[] { "eventHandlers", "filteredHandlers" })
                ((System.Collections.IDictionary)typeof(PhasePublisher)
                    .GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        }

        public override void Dispose()
        {
            // The base cleanup runs first, then the folder is deleted recursively. The Exists
            // check covers tests that never saved a file.
            base.Dispose();
            if (Directory.Exists(replaysFolder)) Directory.Delete(replaysFolder, true);
        }

        /// <summary>
        /// Writes a field by name, including private serialized fields such as isRecording or
        /// config_replaysFolder that have no public setter.
        /// </summary>
        private static void Set(object target, string field, object value) => CubeBuild.Set(target, field, value);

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
        private Scene BuildRecordingScene(bool record = true, System.Action<Scene> hold = null)
        {
            // The collected references let each test reach the parts it moves or checks without
            // searching the hierarchy.
            var s = new Scene();
            // Each scene gets a fresh virtual keyboard, so tests can press keys without touching a
            // real input device.
            Keyboard.current = new Keyboard();
            var managers = new GameObject("Managers");
            // The managers root stays inactive while the room, agent and entities are attached
            // beneath it. No Awake or OnEnable runs on a half-built hierarchy; the SetActive(true)
            // at the end starts every component at once.
            managers.SetActive(false);
            s.Manager = managers.AddComponent<RoomManager>();
            // This is the global recording switch on RoomManager. It is separate from the
            // ReplayManager's own isRecording flag, which is set further down.
            s.Manager.GlobalRecordingSettings.Recording = true;
            var rewards = new GameObject("RewardManager").AddComponent<RewardManager>();
            // Reward profiles are matched by agent name, so this entry has to carry the same name
            // as the agent object created below.
            rewards.rewardProfiles.Add(new RewardManager.AgentRewardProfile
                { agentName = "Albert", rewardProfile = ScriptableObject.CreateInstance<RewardProfile>() });

            var roomGo = new GameObject("Room 1");
            roomGo.transform.SetParent(managers.transform, false);
            s.Room = roomGo.AddComponent<OneCubeRoom>();
            s.Room.MaxTimerTime = 100;
            // Tells the manager which room it records.
            Set(s.Manager, "currentRecordingRoom", s.Room);

            var agentGo = new GameObject("Albert");
            agentGo.transform.SetParent(roomGo.transform, false);
            // A single discrete action branch of size three for the cube agent. The kick and dash
            // test later widens this to three branches.
            agentGo.AddComponent<BehaviorParameters>().BrainParameters.ActionSpec = new ActionSpec(0, new[] { 3 });
            s.Agent = agentGo.AddComponent<GALVOTIAAgentController>();
            var info = ScriptableObject.CreateInstance<GALVOTIAAgentInfo>();
            info.AgentName = "Albert";
            // The cube rig type fits the AgentRigSimple rig that is attached under "Rig" below.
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
            abilities.AddComponent<CubeRotateAbility>();

            var crate = new GameObject("Crate");
            crate.transform.SetParent(roomGo.transform, false);
            // The crate at x = 5 and the ball at x = -5 sit well away from the agent at the
            // origin.
            crate.transform.position = new Vector3(5, 0, 0);
            s.Crate = crate.AddComponent<Rigidbody>();
            // A transform entity on the crate. The crate is the body the tests set moving, so it
            // should gain a frame on every step it moves.
            crate.AddComponent<TransformReplayableEntity>();

            var ball = new GameObject("Ball");
            ball.transform.SetParent(roomGo.transform, false);
            ball.transform.position = new Vector3(-5, 0, 0);
            s.Ball = ball.AddComponent<Rigidbody>();
            // The ball is never pushed, so the save test expects its rigidbody entity to hold only
            // its first frame.
            ball.AddComponent<RigidbodyReplayableEntity>();

            s.Lamp = new GameObject("Lamp");
            s.Lamp.transform.SetParent(roomGo.transform, false);
            // The lamp records its active state. Turning it off in the save test gives it exactly
            // a second frame.
            s.Lamp.AddComponent<GameObjectActiveReplayableEntity>();

            var score = new GameObject("Score");
            score.transform.SetParent(roomGo.transform, false);
            s.Score = score.AddComponent<TextMeshProUGUI>();
            s.Score.text = "0";
            // The score text starts at "0", so the first recorded text frame holds "0".
            score.AddComponent<TextReplayableEntity>();

            var replayGo = new GameObject("ReplayManager");
            replayGo.transform.SetParent(managers.transform, false);
            s.Replay = replayGo.AddComponent<ReplayManager>();
            // ReplayManager is given its own text component to write debug output into.
            Set(s.Replay, "debugtext", replayGo.AddComponent<TextMeshProUGUI>());
            // Set to false for sessions that only replay a file.
            Set(s.Replay, "isRecording", record);
            Set(s.Replay, "config_replaysFolder", replaysFolder);
            // The hold callback runs after everything is built but before activation. It lets a
            // test add components or change fields that must already be set when the scene wakes.
            hold?.Invoke(s);

            managers.SetActive(true);
            return s;
        }

        /// <summary>
        /// Lists every .json file in the replays folder and its subfolders, or an empty array when
        /// nothing has created the folder yet.
        /// </summary>
        private string[] SavedFiles() =>
            Directory.Exists(replaysFolder) ? Directory.GetFiles(replaysFolder, "*.json", SearchOption.AllDirectories) : new string[0];

        // Error path: recording starts as the scene wakes, before the cube's own entity is initialized.
        [Fact]
        public void RecordingOnPlayPassesOverAnAgentEntityNotYetInitialized()
        {
            // The builder is told not to record, and recordOnPlay is set instead. If isRecording
            // is true afterwards, the scene waking must have started the recording, at a point
            // where the agent entity added here is not yet initialized.
            var s = BuildRecordingScene(false, sc =>
            {
                sc.Agent.gameObject.AddComponent<AgentSimpleReplayableEntity>();
                Set(sc.Replay, "recordOnPlay", true);
            });
            // Reads the private flag back through the reflection helper.
            Assert.True(CubeBuild.Get<bool>(s.Replay, "isRecording"));
        }

        [Fact]
        public void RecordingSavesEveryEntityOfTheAttemptAsJson()
        {
            var s = BuildRecordingScene();
            // Ten steps are enough for the room to reach its attempt start phase.
            EngineLoop.Step(10);
            Assert.Equal(Phases.AttemptStart, s.Room.CurrentPhase);

            // From here on the crate and the agent's rig move every step, while the ball stays
            // still as a contrast.
            s.Crate.linearVelocity = Vector3.forward;
            ((AgentRigSimple)s.Agent.Rig).Rb.linearVelocity = Vector3.right;
            EngineLoop.Step(10);
            s.Lamp.SetActive(false);
            s.Score.text = "1";
            EngineLoop.Step(10);
            // Resetting the attempt with true writes the recorded attempt out, so exactly one file
            // is expected next.
            s.Room.Helper.ResetAttempt(true);

            var file = Assert.Single(SavedFiles());
            var session = ScriptableObject.CreateInstance<ReplaySessionDataSO>();
            // JsonUtility cannot create a ScriptableObject from JSON, so an instance is created
            // first and then overwritten from the file text.
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), session);
            Assert.Equal("Room 1", session.roomName);
            // ToDictionary throws on duplicate keys, so this line also checks that each object
            // name appears only once in the session.
            var byName = session.replayObjectsData.ToDictionary(d => d.objectName);
            Assert.Equal(new[] { "Albert", "Ball", "Crate", "Lamp", "Score" }, byName.Keys.OrderBy(k => k));
            Assert.Equal(typeof(AgentSimpleReplayableEntity.AgentSimpleFrame).FullName, byName["Albert"].frameTypeFullName);
            // The check is "at least 20" rather than an exact number, because the crate moved over
            // twenty steps and frames recorded before it moved may add to that count.
            Assert.True(byName["Crate"].serializedFrames.Count >= 20);   // it moved every step
            Assert.True(byName["Albert"].serializedFrames.Count >= 20);
            Assert.Single(byName["Ball"].serializedFrames);                // still: only the first frame
            Assert.Equal(2, byName["Lamp"].serializedFrames.Count);       // on, then off
            Assert.Equal(2, byName["Score"].serializedFrames.Count);      // "0", then "1"
            // Each frame is stored as its own JSON string, so it is decoded here with the concrete
            // frame type.
            var lastText = (TextFrame)JsonUtility.FromJson(byName["Score"].serializedFrames[1], typeof(TextFrame));
            Assert.Equal("1", lastText.Text);
        }

        [Fact]
        public void ReplayPlaysTheSavedAttemptBackAndTheAgentIgnoresItsActions()
        {
            // The recording half repeats the save test: the crate and rig move and the score
            // changes to "1" over 25 steps.
            var s = BuildRecordingScene();
            EngineLoop.Step(10);
            var rig = (AgentRigSimple)s.Agent.Rig;
            // The rig's position once the attempt has started. Later checks compare the replay
            // against it.
            var start = rig.transform.position;
            s.Crate.linearVelocity = Vector3.forward;
            rig.Rb.linearVelocity = Vector3.right;
            s.Score.text = "1";
            EngineLoop.Step(25);
            s.Room.Helper.ResetAttempt(true);     // saves the attempt
            var file = Assert.Single(SavedFiles());
            // After the reset and StopAll the rig is back at its start, but the score still reads
            // "1". The replay therefore has to write "0" back itself for the check on frame 0 to
            // pass.
            s.Replay.StopAll();
            Assert.Equal(start, rig.transform.position);
            Assert.Equal("1", s.Score.text);

            // D is held down from here to the end of the test, so any turn during replay would
            // show that input still drives the agent.
            Keyboard.current.dKey.SetPressed(true); // Albert turns right unless replaying
            // The agent is forced grounded so that the rotate ability is allowed to act on this
            // step.
            s.Agent.isGrounded = true;
            EngineLoop.Step(1);
            // A positive yaw rate shows that input does reach the agent while nothing is
            // replaying.
            Assert.True(rig.Rb.angularVelocity.y > 0);
            // Points the replay manager at the file saved above.
            Set(s.Replay, "fileToPlay", file);
            s.Replay.StartReplay();
            // Grounded is forced again after StartReplay, so a zero turn rate later cannot be put
            // down to the agent being airborne.
            s.Agent.isGrounded = true;
            // Starting a replay is expected to put the room straight back at the attempt start.
            Assert.Equal(Phases.AttemptStart, s.Room.CurrentPhase);

            EngineLoop.Step(1);                    // frame 0: the state as recording started
            Assert.Equal("0", s.Score.text);
            EngineLoop.Step(20);
            // During replay the rig is kinematic and does not turn even though D is still held.
            // Its x moves past the start as recorded, and the crate follows its recorded +z path.
            Assert.True(s.Agent.GetComponent<AgentSimpleReplayableEntity>().IsReplaying());
            Assert.True(rig.Rb.isKinematic);
            Assert.Equal(0f, rig.Rb.angularVelocity.y);
            Assert.True(rig.transform.position.x > start.x + 0.1f);
            Assert.True(s.Crate.transform.position.z > 0.1f);
            Assert.Equal("1", s.Score.text);
        }

        [Fact]
        public void RecordingAndReplayCoverTheLimbsOfAHumanoidAgent()
        {
            var s = BuildRecordingScene();
            // The managers are switched off so the humanoid Kai can be added and registered.
            // Reactivating them restarts the room with both agents present, and Kai needs its own
            // reward profile under its name.
            s.Manager.gameObject.SetActive(false);
            RewardManager.Instance.rewardProfiles.Add(new RewardManager.AgentRewardProfile
                { agentName = "Kai", rewardProfile = ScriptableObject.CreateInstance<RewardProfile>() });
            var kai = FightPlatesBuild.Humanoid("Kai", s.Room.transform, new Vector3(0, 0, 3), out var rig);
            kai.gameObject.SetActive(true);
            s.Manager.gameObject.SetActive(true);
            EngineLoop.Step(10);

            // The humanoid builder is expected to give Kai this entity; the assertion checks that
            // it did.
            var entity = kai.GetComponent<AgentHumanoidReplayableEntity>();
            Assert.NotNull(entity);
            var head = rig.Limbs.First(l => l.name == "Head").GetComponent<Rigidbody>();
            var headStart = head.position;
            // Moving the head upward gives the recording a limb path that is clearly off the rest
            // pose.
            head.linearVelocity = Vector3.up;            // recording frees the limbs
            EngineLoop.Step(20);
            var headEnd = head.position;
            // Twenty steps of upward velocity must raise the head by more than 0.3.
            Assert.True(headEnd.y > headStart.y + 0.3f);
            s.Room.Helper.ResetAttempt(true);
            var file = Assert.Single(SavedFiles());
            s.Replay.StopAll();
            head.linearVelocity = Vector3.zero;
            // The head is put back at its start, so only the replay can carry it up to headEnd
            // again.
            head.transform.position = headStart;

            Set(s.Replay, "fileToPlay", file);
            s.Replay.StartReplay();
            EngineLoop.Step(40);

            Assert.True(entity.IsReplaying());
            Assert.True(head.isKinematic);
            Assert.InRange(head.position.y, headEnd.y - 0.021f, headEnd.y); // the last step is recorded before it moves
            // The first recorded frame must hold one transform for each limb of the rig.
            Assert.Equal(rig.Limbs.Count(), ((AgentHumanoidReplayableEntity.AgentHumanoidFrame)entity.GetReplayData()[0]).LimbTransforms.Count);
        }

        [Fact]
        public void KickAndDashRecordTheActionValuesAsTheyChange()
        {
            var s = BuildRecordingScene();
            s.Manager.gameObject.SetActive(false);
            // Three discrete branches: the original turn branch plus one each for kick and dash.
            // They are set while the managers are inactive, so the agent starts with them.
            s.Agent.GetComponent<BehaviorParameters>().BrainParameters.ActionSpec = new ActionSpec(0, new[] { 3, 2, 4 });
            var abilities = s.Agent.GetComponentInChildren<AgentAbilityController>(true).transform;
            var kickGo = new GameObject("Kick");
            kickGo.transform.SetParent(abilities, false);
            kickGo.AddComponent<GALVOTIA.Video.V009.Kick>();
            var dashGo = new GameObject("Dash");
            dashGo.transform.SetParent(abilities, false);
            dashGo.AddComponent<GALVOTIA.Video.V009.Dash>();
            // The rig gets an interaction trigger and grounded detection alongside the new
            // abilities.
            s.Agent.Rig.gameObject.AddComponent<AgentInteractionTrigger>();
            s.Agent.Rig.gameObject.AddComponent<DetectGroundedController>();
            s.Manager.gameObject.SetActive(true);
            EngineLoop.Step(10);

            Keyboard.current.fKey.SetPressed(true);
            Keyboard.current.iKey.SetPressed(true);
            EngineLoop.Step(5);
            Keyboard.current.fKey.SetPressed(false);
            Keyboard.current.iKey.SetPressed(false);
            EngineLoop.Step(5);

            var kicks = kickGo.GetComponent<GALVOTIA.Video.V009.KickReplayableEntity>().GetReplayData();
            // Frames are kept only when the value changes: 0 at the start, 1 while the key is
            // held, and 0 again after release.
            Assert.Equal(new[] { 0, 1, 0 }, kicks.Select(f => ((GALVOTIA.Video.V009.KickFrame)f).actionValue));
            var dashes = dashGo.GetComponent<GALVOTIA.Video.V009.DashReplayableEntity>().GetReplayData();
            Assert.Equal(new[] { 0, 1, 0 }, dashes.Select(f => ((GALVOTIA.Video.V009.DashFrame)f).actionValue));
            Assert.Equal(5, kicks[2].frameNumber - kicks[1].frameNumber);   // held for five steps
        }

        [Fact]
        public void StorageIsSparseAndReplayAppliesTheLatestFrameAtOrBeforeTheStep()
        {
            // No scene here: the entity is driven by hand with explicit frame numbers.
            var crate = new GameObject("Crate");
            var entity = crate.AddComponent<TransformReplayableEntity>();
            for (int frame = 0; frame < 10; frame++)
            {
                crate.transform.position = new Vector3(frame < 5 ? 0 : 2, 0, 0); // moves once, at frame 5
                // Frames 0 to 4 record x = 0 and frames 5 to 9 record x = 2.
                entity.RecordFrame(frame);
            }
            // Only the two frames where the position changed are kept, as 0 and 5.
            Assert.Equal(new[] { 0, 5 }, entity.GetReplayData().Select(f => f.frameNumber));

            entity.StartReplay();
            // The crate is moved far away so the next assertion can only pass if ReplayFrame
            // writes a position.
            crate.transform.position = new Vector3(9, 9, 9);
            // Frame 4 has no stored frame of its own, so the latest at or before it, frame 0,
            // applies and gives x = 0. Frame 7 likewise takes frame 5 and gives x = 2.
            entity.ReplayFrame(4);
            Assert.Equal(Vector3.zero, crate.transform.position);
            entity.ReplayFrame(7);
            Assert.Equal(new Vector3(2, 0, 0), crate.transform.position);

            entity.StopReplay();
            entity.RecordFrame(0);                  // a new recording starts a fresh list
            Assert.Single(entity.GetReplayData());
        }

        [Fact]
        public void AnEntityMissingFromTheFileIsNotDrivenWhileTheOthersReplay()
        {
            var s = BuildRecordingScene();
            // The first session records ten still steps and then ten steps with the crate and rig
            // moving.
            EngineLoop.Step(10);
            var rig = (AgentRigSimple)s.Agent.Rig;
            s.Crate.linearVelocity = Vector3.forward;
            rig.Rb.linearVelocity = Vector3.right;
            EngineLoop.Step(10);
            s.Room.Helper.ResetAttempt(true);
            var file = Assert.Single(SavedFiles());

            // Resets the engine loop and clears the old room's phase subscribers, so the second
            // scene runs on its own.
            EngineLoop.Reset();                     // a later session replays the file
            ClearPhaseSubscribers();
            s = BuildRecordingScene(record: false);
            rig = (AgentRigSimple)s.Agent.Rig;
            // The replay looks objects up by name, so renaming the crate leaves its recorded data
            // with no match. The expected error text covers that lookup failure.
            s.Crate.gameObject.name = "Renamed crate";
            ExpectError("looking for object with name 'Crate' but couldn't find it");
            EngineLoop.Step(10);
            var crateStart = s.Crate.transform.position;
            Set(s.Replay, "fileToPlay", file);
            s.Replay.StartReplay();
            EngineLoop.Step(20); // the whole attempt: ten still steps, then ten moving

            // The renamed crate keeps its position and holds no replay data. Meanwhile the agent's
            // recording still moves the rig along +x.
            Assert.Equal(crateStart, s.Crate.transform.position);
            Assert.Empty(s.Crate.GetComponent<TransformReplayableEntity>().GetReplayData());
            Assert.True(rig.transform.position.x > 0.1f);
        }

        [Fact]
        public void AMissingReplayFileReplaysNothing()
        {
            var s = BuildRecordingScene(record: false);
            EngineLoop.Step(10);
            var rig = (AgentRigSimple)s.Agent.Rig;

            // A path in the replays folder that nothing ever writes, so loading fails.
            Set(s.Replay, "fileToPlay", Path.Combine(replaysFolder, "none.json"));
            ExpectError("Failed to load replay data from");
            s.Replay.StartReplay();
            // The rig is pushed after the failed start. Only its own physics can move it now.
            rig.Rb.linearVelocity = Vector3.right;
            EngineLoop.Step(10);

            Assert.False(s.Agent.GetComponent<AgentSimpleReplayableEntity>().IsReplaying());
            Assert.False(rig.Rb.isKinematic);
            Assert.True(rig.transform.position.x > 0.1f);  // its own physics moves it
            // Nothing was recording, so the folder stays empty.
            Assert.Empty(SavedFiles());
        }

        /// <summary>
        /// A hide-and-seek round (as HideAndSeekTests builds it) in a recording session, with a
        /// freezable box and a replay manager that records or replays.
        /// </summary>
        private FreezableObject HideAndSeekBox(bool record, out HideAndSeekRoom room, out GALVOTIAAgentController albert, out ReplayManager replay)
        {
            // The hide-and-seek round comes from HideAndSeekTests, and its first hider is used as
            // the one who freezes the box.
            room = HideAndSeekTests.Round(out var hiders, out _);
            albert = hiders[0];
            // Recording is switched on globally on whatever RoomManager the round created.
            RoomManager.Instance.GlobalRecordingSettings.Recording = true;
            // Small prefabs the room uses for frozen objects: a mesh with a child named
            // ForceField, and a lock object with a renderer.
            var frozenMesh = new GameObject("FrozenMesh");
            frozenMesh.AddComponent<MeshFilter>();
            frozenMesh.AddComponent<MeshRenderer>();
            new GameObject("ForceField").transform.SetParent(frozenMesh.transform, false);
            room.frozenMeshPrefab = frozenMesh;
            room.lockSpritePrefab = new GameObject("Lock");
            room.lockSpritePrefab.AddComponent<MeshRenderer>();
            // The box sits 4 units along z, half a unit up, with a rigidbody and a collider, so
            // freezing has a physical body to act on.
            var box = CubeBuild.Child("Box", room.transform, new Vector3(0, 0.5f, 4));
            box.AddComponent<MeshFilter>();
            box.AddComponent<BoxCollider>();
            box.AddComponent<Rigidbody>();
            var freezable = box.AddComponent<FreezableObject>();
            box.AddComponent<FreezableReplayableEntity>();
            // The replay manager is placed under RoomManager.Instance and configured just like the
            // one in BuildRecordingScene.
            replay = CubeBuild.Child("ReplayManager", RoomManager.Instance.transform, Vector3.zero).AddComponent<ReplayManager>();
            Set(replay, "debugtext", replay.gameObject.AddComponent<TextMeshProUGUI>());
            Set(replay, "isRecording", record);
            Set(replay, "config_replaysFolder", replaysFolder);
            return freezable;
        }

        [Fact]
        public void AFreezeReplayedFromItsFileInANewSceneFreezesAndUnfreezesTheBox()
        {
            var box = HideAndSeekBox(true, out var room, out var albert, out var replay);
            // Half a second lets the round start before the box is frozen for 25 steps and then
            // unfrozen.
            EngineLoop.Run(0.5f);
            box.Freeze(albert);
            EngineLoop.Step(25);
            box.Unfreeze();
            EngineLoop.Step(5);
            room.Helper.ResetAttempt(true);
            var file = Assert.Single(SavedFiles());

            EngineLoop.Reset();                     // a later session replays the file
            ClearPhaseSubscribers();
            // The second session builds a fresh round that only replays, with a new box found by
            // the same name.
            box = HideAndSeekBox(false, out _, out _, out replay);
            EngineLoop.Step(10);
            Set(replay, "fileToPlay", file);
            replay.StartReplay();
            // Thirty steps in, the replay has reached the recorded freeze. Thirty more pass the
            // unfreeze, after which the box must be non-kinematic again.
            EngineLoop.Step(30);
            Assert.True(box.IsFrozen);
            EngineLoop.Step(30);
            Assert.False(box.IsFrozen);
            Assert.False(box.GetComponent<Rigidbody>().isKinematic);
        }

        /// <summary>Counts the collisions its body has with other bodies.</summary>
        private class CollisionProbe : MonoBehaviour
        {
            /// <summary>
            /// Incremented on each OnCollisionEnter of the body this probe is attached to.
            /// </summary>
            public int Collisions;
            private void OnCollisionEnter(Collision other) => Collisions++;
        }

        [Fact]
        public void GhostVisualizationFillsTheRoomWithCopiesThatDoNotCollide()
        {
            var s = BuildRecordingScene(record: false);
            s.Manager.gameObject.SetActive(false);
            // Ghost visualization is turned on with three instances while the managers are still
            // inactive.
            s.Manager.GlobalRecordingSettings.ShouldRunGhostVisualization = true;
            s.Manager.GlobalRecordingSettings.NumOfGhostInstances = 3;
            var prototype = s.Agent.gameObject.AddComponent<GALVOTIA.Scene.GhostVisualizationEntity>();
            // The probe sits on the prototype's rig, so each copy made from the prototype is
            // expected to carry its own probe.
            s.Agent.Rig.gameObject.AddComponent<CollisionProbe>();
            var ghosts = new GameObject("Ghosts");
            ghosts.transform.SetParent(s.Room.transform, false);
            var controller = ghosts.AddComponent<GALVOTIA.Scene.GhostVisualizationController>();
            // The private list gets one entry: the agent's ghost entity as the prototype, which is
            // disabled when the scene starts.
            Set(controller, "prototypeEntitiesDataToInstance", new[]
                { new GALVOTIA.Scene.EntityToInstanceData { DisablePrototypeOnStart = true, Entity = prototype } });
            s.Manager.gameObject.SetActive(true);

            EngineLoop.Step(20);

            Assert.Equal(Phases.AttemptStart, s.Room.CurrentPhase);
            // The room's agents are expected to be the three copies, numbered 0 to 2, with the
            // inactive prototype removed from the list.
            Assert.Equal(3, s.Room.Agents.Count);
            Assert.DoesNotContain(s.Agent, s.Room.Agents);
            Assert.False(s.Agent.gameObject.activeSelf);
            Assert.Equal(new[] { 0, 1, 2 },
                s.Room.Agents.Select(a => a.GetComponent<GALVOTIA.Scene.GhostVisualizationEntity>().InstanceID));
            Assert.All(s.Room.Agents, a => Assert.True(a.gameObject.activeInHierarchy && a.HasInitialized));
            // The copies stand on one another, yet no contact is reported.
            Assert.Equal(s.Room.Agents[0].Rig.transform.position, s.Room.Agents[2].Rig.transform.position);
            // The copies share one position, so they overlap fully, yet no probe counted a
            // collision.
            Assert.All(s.Room.Agents, a => Assert.Equal(0, a.Rig.GetComponent<CollisionProbe>().Collisions));
        }
    }
}
