/*
 * Records and replays the state of replayable entities in the current recording room, one frame
 * per physics step. Attempt start and end phase events drive it: if a flag is set, an attempt
 * start restarts recording or replay, and an attempt end writes the recording to a JSON file.
 * While recording, FixedUpdate asks each entity in replayObjects to record the current frame
 * number; while replaying, it asks each entity to apply that frame number. The counter advances in
 * both cases. Saving turns each entity's frames into JSON strings tagged with the object name and
 * frame type. Loading matches them back to objects by name and rebuilds each frame with that type.
 */
using GALVOTIA.Agent.Humanoid;
using UnityEngine;
using Ingvar.LiveWatch;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine.SceneManagement;
using System;
using TMPro;

namespace GALVOTIA.Recording.Replay
{
    public class ReplayManager : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI debugtext;
        List<ReplayableEntity> replayObjects = new List<ReplayableEntity>();

        private static ReplayManager _instance;

        /// <summary>
        /// Found lazily by a scene search on first access and then cached. The setter replaces the
        /// cached instance, and if that leaves it null or destroyed, the next get searches again.
        /// </summary>
        public static ReplayManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<ReplayManager>();
                }
                return _instance;
            }
            set { _instance = value; }
        }




        [SerializeField] private bool isRecording;

        [SerializeField]
        public bool isReplaying;

        private float recordingStartTime;


        /// <summary>
        /// Physics-step counter that every start and stop method resets to zero. Recording and
        /// replay both pass it to entities as the frame index.
        /// </summary>
        private int currentFrameNumber;

        private ReplaySessionDataSO currentReplaySession;
        /// <summary>
        /// Relative to the working directory. SaveFilePath appends "/" again, so the final path
        /// contains a doubled separator, which file APIs tolerate.
        /// </summary>
        private string config_replaysFolder = "Assets/RalbeNor/Assets/Replays/";

        private DateTime datetimeRecordingStarted;


        [SerializeField] private bool recordOnPlay;

        private string Odin_FileToPlayFriendlyName => Path.GetFileName(fileToPlay);

        [SerializeField] private string fileToPlay;

        /// <summary>
        /// Builds the path anew on each read and creates the scene folder as a side effect. The
        /// stamp is a two-digit year, month and day, a dash, then the 24-hour hour and minute, and
        /// spaces are removed from the scene and room names. For example, scene "Test Scene" and
        /// room "Room 1" with 3 agents on attempt 2 give a file under TestScene ending in
        /// "__Room1_a3_Attempt2.json". Two saves in the same minute with the same room, agent count
        /// and attempt share one path, and the later save replaces the earlier file.
        /// </summary>
        private string SaveFilePath
        {
            get
            {
                string sceneName = SceneManager.GetActiveScene().name.Replace(" ", "");
                string dateTime = datetimeRecordingStarted.ToString("yyMMdd-HHmm")
                    .Replace(" ", "")
                    .Replace("\\", "-");

                string dirPath = config_replaysFolder + "/" + sceneName;

                Directory.CreateDirectory(dirPath);

                string roomName = RoomManager.Instance.CurrentRecordingRoom.gameObject.name.Replace(" ", "");
                string ext = "json";
                string fileName =
                    $"{dateTime}__{roomName}{$"_a{RoomManager.Instance.CurrentRecordingRoom.Agents.Count}"}{$"_Attempt{RoomManager.Instance.CurrentRecordingRoom.AttemptCount}"}";

                return $"{dirPath}/{fileName}.{ext}";
            }
        }

        private void Awake()
        {
            // In training sessions nothing is subscribed and recordOnPlay is ignored, so the
            // manager stays inert.
            if (SessionType.IsTraining) return;
            // At attempt end the recording is saved while isRecording stays true. The next attempt
            // start therefore calls StartRecording again, which resets the frame counter and the
            // date stamp.
            PhasePublisher.Subscribe(Phases.AttemptEnd,
                a =>
                {
                    if (isRecording)
                    {
                        SaveReplayData();
                    }
                }
                , false, RoomManager.Instance.CurrentRecordingRoom);

            PhasePublisher.Subscribe(Phases.AttemptStart,
                a =>
                {
                    if (isRecording)
                    {
                        StartRecording();
                    }

                    // With replay on, each attempt start reloads fileToPlay and plays it again
                    // from frame zero.
                    if (isReplaying)
                    {
                        StartReplay();
                    }
                }
                , false, RoomManager.Instance.CurrentRecordingRoom);

            // Starts recording at once, before any attempt start event arrives.
            if (recordOnPlay)
            {
                StartRecording();
            }

            InitializeLiveWatchDebug();
        }

        private void OnDestroy()
        {
            replayObjects.Clear();
        }

        private void InitializeLiveWatchDebug()
        {
            // Shows currentFrameNumber in LiveWatch, coloured red while recording and green while
            // replaying. LateUpdate refreshes all watches once per rendered frame.
            var debugWatchValueFormat = Watch.GetOrAdd(nameof(currentFrameNumber), () => currentFrameNumber);
            debugWatchValueFormat = debugWatchValueFormat.AddConditionalValueFormat(a => isRecording, new WatchValueFormat(WatchColors.Red));
            debugWatchValueFormat.AddConditionalValueFormat(a => isReplaying, new WatchValueFormat(WatchColors.Green));
        }

        /// <summary>
        /// Runs once per physics step, so one frame number equals one fixed timestep. Recording is
        /// checked first, so if both flags were set in the inspector, only recording would run.
        /// debugtext is written on every step and must be assigned.
        /// </summary>
        private void FixedUpdate()
        {
            string label = "REPLAYS OFF";
            Color color = Color.white;
            if (isRecording)
            {
                foreach (var replayableEntity in replayObjects)
                {
                    Debug.Log("record");
                    replayableEntity.RecordFrame(currentFrameNumber);
                }

                currentFrameNumber++;
                label = "Replay Rec.";
                color = Color.red;
            }
            else if (isReplaying)
            {
                foreach (var replayableEntity in replayObjects)
                {
                    replayableEntity.ReplayFrame(currentFrameNumber);
                }

                currentFrameNumber++;
                label = "Replaying";
                color = Color.green;
            }

            debugtext.text = label;
            debugtext.color = color;
            debugtext.outlineColor = Color.black;
        }

        private void LateUpdate()
        {
            Watch.UpdateAll();
        }

        public void StartRecording()
        {
            // Replaces the entity list instead of extending it, using every ReplayableEntity under
            // the RoomManager, inactive ones included. Entities added earlier through
            // RegisterReplayObject from outside that hierarchy are dropped.
            replayObjects = RoomManager.Instance.GetComponentsInChildren<ReplayableEntity>(true).ToList();
            // The attempt is reset only from the second attempt on. If the room is missing, the
            // null-conditional chain yields null, null > 1 is false, and no reset happens.
            if (RoomManager.Instance?.CurrentRecordingRoom?.AttemptCount > 1)
            {
                RoomManager.Instance?.CurrentRecordingRoom?.Helper.ResetAttempt(true);
            }

            isRecording = true;
            isReplaying = false;
            // Fixes the date stamp that SaveFilePath uses for this recording.
            datetimeRecordingStarted = DateTime.Now;
            currentFrameNumber = 0;
            // Takes each entity out of replay mode; for the agent entities this makes their
            // rigidbodies non-kinematic again before recording.
            foreach (var replayableEntity in replayObjects)
            {
                replayableEntity.StopReplay();
            }
        }

        /// <summary>
        /// Order matters here. LoadReplayData rebuilds replayObjects from the room's children, so
        /// the loop below reaches the freshly loaded entities. If the file is missing, loading only
        /// logs an error, and replay still starts over the previous list.
        /// </summary>
        public void StartReplay()
        {
            RoomManager.Instance.CurrentRecordingRoom.Helper.ResetAttempt(true);
            LoadReplayData(fileToPlay);

            isRecording = false;
            isReplaying = true;
            currentFrameNumber = 0;
            foreach (var replayableEntity in replayObjects)
            {
                replayableEntity.StartReplay();
            }
        }

        /// <summary>
        /// The flags and counter are cleared even outside play mode, but entities and the room are
        /// changed only while the application is playing.
        /// </summary>
        public void StopAll()
        {
            isRecording = false;
            isReplaying = false;
            currentFrameNumber = 0;

            if (!Application.isPlaying) return;

            foreach (var replayableEntity in replayObjects)
            {
                replayableEntity.StopReplay();
            }

            RoomManager.Instance.CurrentRecordingRoom.Helper.ResetAttempt(true);
        }

        /// <summary>
        /// Saves before clearing the flags. SaveFilePath still reads the current room and attempt, so
        /// saving must happen before any reset changes them.
        /// </summary>
        public void Debug_StopAllAndSave()
        {
            SaveReplayData();
            isRecording = false;
            isReplaying = false;
            currentFrameNumber = 0;
            foreach (var replayableEntity in replayObjects)
            {
                replayableEntity.StopReplay();
            }

            RoomManager.Instance.CurrentRecordingRoom.Helper.ResetAttempt(true);
        }

        /// <summary>
        /// The Contains check keeps each entity listed once. StartRecording and LoadReplayData
        /// still replace the whole list.
        /// </summary>
        public void RegisterReplayObject(ReplayableEntity replayableEntity)
        {
            if (!replayObjects.Contains(replayableEntity))
            {
                replayObjects.Add(replayableEntity);
            }
        }

        /// <summary>
        /// Removing an entity that is not in the list does nothing.
        /// </summary>
        public void UnregisterReplayObject(ReplayableEntity replayableEntity)
        {
            if (replayObjects.Contains(replayableEntity))
            {
                replayObjects.Remove(replayableEntity);
            }
        }



        /// <summary>
        /// Each frame is stored as its own JSON string inside the session JSON, so frames of
        /// different types can share one list. A frame that comes out empty or as "{}", or that
        /// throws, is logged and left out, and the rest are still saved. The session is then
        /// written pretty-printed, overwriting any file already at SaveFilePath.
        /// </summary>
        public void SaveReplayData()
        {
            Debug.Log("[ReplayManager] Starting SaveReplayData...");
            var session = ScriptableObject.CreateInstance<ReplaySessionDataSO>();
            var curRoom = RoomManager.Instance.CurrentRecordingRoom;
            session.attemptNumber = curRoom.AttemptCount;
            session.roomName = curRoom.name;
            session.maxTimerTime = curRoom.MaxTimerTime;

            int totalFrames = 0;
            foreach (var replayableEntity in replayObjects)
            {
                var frames = replayableEntity.GetReplayData();
                Debug.Log($"[ReplayManager] Serializing {frames.Count} frames for object {replayableEntity.gameObject.name} ({replayableEntity.GetType().Name})");
                var serializedFrames = new List<string>();
                foreach (var frame in frames)
                {
                    try
                    {
                        var json = JsonUtility.ToJson(frame);
                        if (string.IsNullOrEmpty(json) || json == "{}")
                        {
                            Debug.LogWarning($"[ReplayManager] Frame for {replayableEntity.gameObject.name} of type {frame.GetType().Name} serialized to empty JSON. Frame: {frame}");
                        }
                        else
                        {
                            serializedFrames.Add(json);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"[ReplayManager] Exception serializing frame for {replayableEntity.gameObject.name}: {ex}");
                    }
                }
                Debug.Log($"[ReplayManager] {serializedFrames.Count}/{frames.Count} frames serialized for {replayableEntity.gameObject.name}");
                totalFrames += serializedFrames.Count;
                // LoadReplayData matches entities on objectName and passes frameTypeFullName to
                // Type.GetType to rebuild each frame.
                var data = new ReplayableEntityData
                {
                    objectName = replayableEntity.gameObject.name,
                    replayInstanceID = replayableEntity.GetReplayInstanceID(),
                    frameTypeFullName = replayableEntity.GetFrameType().FullName,
                    serializedFrames = serializedFrames
                };
                session.replayObjectsData.Add(data);
            }
            Debug.Log($"[ReplayManager] Total frames serialized: {totalFrames}");
            if (session.replayObjectsData.Count == 0)
            {
                Debug.LogWarning("[ReplayManager] No replay objects were serialized! The asset will be empty.");
            }
            string sessionJson = JsonUtility.ToJson(session, true);
            // SaveFilePath is read twice here, once to write and once to log. Each read recomputes
            // the path from the current room state and creates the folder again.
            File.WriteAllText(SaveFilePath, sessionJson);
            Debug.Log("Saved Replay (Runtime): " + SaveFilePath);
        }

        public void LoadReplayData(string filePath)
        {
            Debug.Log($"[ReplayManager] Loading replay data from {filePath}");
            // A missing file gives no session and an early return. An existing file is parsed into
            // a new session object, overwriting its defaults.
            var session = File.Exists(filePath) ? ScriptableObject.CreateInstance<ReplaySessionDataSO>() : null;
            if (session != null) JsonUtility.FromJsonOverwrite(File.ReadAllText(filePath), session);
            if (session == null)
            {
                Debug.LogError($"[ReplayManager] Failed to load replay data from {filePath}");
                return;
            }
            Debug.Log($"[ReplayManager] Loaded session data: {session.replayObjectsData.Count} objects");

            currentReplaySession = session;
            var curRoom = RoomManager.Instance.CurrentRecordingRoom;
            // Rebuilds the entity list from the current room only, inactive objects included, and
            // discards the previous list.
            replayObjects = curRoom.GetComponentsInChildren<ReplayableEntity>(true).ToList();
            foreach (var objectData in session.replayObjectsData)
            {
                Debug.Log($"[ReplayManager] Initializing replay object: {objectData.objectName} with {objectData.serializedFrames.Count} frames");
                // Matching is by GameObject name and the first hit wins: when two objects share a
                // name, only the first one gets frames. Room entities that have no entry in the
                // file are left untouched.
                var replayableEntity = replayObjects.Find(obj => obj.gameObject.name == objectData.objectName);
                if (replayableEntity != null)
                {
                    var frames = new List<Frame>();
                    foreach (var json in objectData.serializedFrames)
                    {
                        try
                        {
                            // A full name without an assembly resolves only from the calling
                            // assembly and the core library. The lookup repeats for every frame,
                            // and when it fails every frame of that object is skipped, so the
                            // object receives an empty list.
                            var type = System.Type.GetType(objectData.frameTypeFullName);
                            if (type == null)
                            {
                                Debug.LogError("[ReplayManager] Could not resolve frame type: " + objectData.frameTypeFullName);
                                continue;
                            }
                            var frame = (Frame)JsonUtility.FromJson(json, type);
                            if (frame == null)
                            {
                                Debug.LogWarning("[ReplayManager] Frame JSON could not be deserialized: " + json);
                            }
                            else
                            {
                                frames.Add(frame);
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError($"[ReplayManager] Exception deserializing frame for {objectData.objectName}: {ex}");
                        }
                    }
                    Debug.Log($"[ReplayManager] {frames.Count}/{objectData.serializedFrames.Count} frames deserialized for {objectData.objectName}");
                    // Receives only the frames that deserialized, so this list may be shorter than
                    // the saved one.
                    replayableEntity.SetReplayData(frames);
                }
                else
                {
                    Debug.LogError("[ReplayManager] ReplayManager looking for object with name '" + objectData.objectName + "' but couldn't find it");
                }
            }
        }

        private bool Odin_IsApplicationPlaying()
        {
            return Application.isPlaying;
        }

        /// <summary>
        /// Multiplying by the tint keeps only the tint's channels, so while replaying a white GUI
        /// colour becomes pure green with its alpha unchanged. White leaves the colour as it is.
        /// </summary>
        private Color Odin_GetReplayButtonColor()
        {
            Color color = GUI.color;
            Color tint = ((!isReplaying) ? Color.white : Color.green);
            return color * tint * tint;
        }

        /// <summary>
        /// Uses the same tinting as the replay button, but with red while recording.
        /// </summary>
        private Color Odin_GetRecordButtonColor()
        {
            Color color = GUI.color;
            Color tint = ((!isRecording) ? Color.white : Color.red);
            return color * tint * tint;
        }

        private bool Odin_GetReplayButtonEnabled()
        {
            // Replay stays enabled while already replaying, so it can be restarted. Both buttons
            // are disabled in training sessions and outside play mode.
            if (SessionType.IsTraining) return false;
            if (!Odin_IsApplicationPlaying())
            {
                return false;
            }
            return true;
        }

        private bool Odin_GetRecordButtonEnabled()
        {
            if (SessionType.IsTraining) return false;
            // Unlike replay, recording cannot be started again while it is already running.
            if (isRecording || !Odin_IsApplicationPlaying())
            {
                return false;
            }
            return true;
        }
    }
}
