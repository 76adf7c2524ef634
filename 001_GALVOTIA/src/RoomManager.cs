using System.Linq;
using MEC;
using UnityEngine;

/// <summary>
/// Scene-wide parent of the rooms and their agents. It holds the session settings, starts every
/// room below it, and keeps track of the room being recorded.
/// Agents below a RoomManager wait for their room to initialize them; agents without one
/// initialize themselves.
/// </summary>
public class RoomManager : MonoBehaviour
{
    private static RoomManager _instance;

    /// <summary>
    /// Set in Awake. Read earlier (by another component's Awake or a field initialiser), or after
    /// the instance was destroyed, the scene is searched, so the manager is found whatever order
    /// the scene wakes in. Null only when the scene has no RoomManager.
    /// </summary>
    public static RoomManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<RoomManager>();
            return _instance;
        }
    }

    #region Settings

    [Header("Settings")]
    public RecordingSettings GlobalRecordingSettings = new();

    public MimicLearningSettings GlobalMimicLearningSettings = new();

    /// <summary>
    /// Recording or training session, as SessionType tells it; set through
    /// GlobalRecordingSettings.Recording.
    /// </summary>
    public bool IsRecording => GlobalRecordingSettings.Recording;

    [Tooltip("Logs every room phase change.")]
    public bool debugRoomPhases;

    [Tooltip("Layers that count as obstacles for agents' raycasts.")]
    public LayerMask obstacleLayerMask;

    #endregion

    #region Recording room

    [Tooltip("The room recorded first. Set in the scene, since the replay manager filters on it as it wakes; if left empty, the first room is taken.")]
    [SerializeField] private RoomController currentRecordingRoom;

    /// <summary>
    /// While recording, the room that started last; in training, whatever the scene set.
    /// </summary>
    public RoomController CurrentRecordingRoom
    {
        get => currentRecordingRoom;
        private set => currentRecordingRoom = value;
    }

    #endregion

    #region MonoBehaviour

    private void Awake()
    {
        _instance = this;
        // Unfiltered, so the starts of all rooms arrive here.
        PhasePublisher.Subscribe(Phases.RoomStart, OnAnyRoomStarted, false);
    }

    /// <summary>
    /// Rooms subscribe to their phases in their own Awake, so they are started here, once every
    /// object has woken.
    /// </summary>
    private void Start()
    {
        InitializeRooms();
    }

    private void OnDestroy()
    {
        PhasePublisher.Unsubscribe(Phases.RoomStart, OnAnyRoomStarted);
        if (_instance == this)
            _instance = null;
    }

    #endregion

    #region Rooms

    /// <summary>
    /// Initializes every active room below this manager that is not disabled, each in its own MEC
    /// coroutine. In training every room starts as soon as it is initialized and cycles through its
    /// attempts on its own. While recording only the current recording room starts; the others
    /// wait until something starts them (e.g. StartRoomOnTriggerEnter).
    /// </summary>
    public void InitializeRooms()
    {
        // _InitializeRoom re-enables a disabled room, so disabled rooms are left out here.
        var rooms = GetComponentsInChildren<RoomController>().Where(room => !room.RoomDisabled).ToList();

        if (IsRecording && CurrentRecordingRoom == null)
            CurrentRecordingRoom = rooms.FirstOrDefault();

        foreach (var room in rooms)
        {
            var startRoomAfterInit = !IsRecording || room == CurrentRecordingRoom;
            Timing.RunCoroutine(room._InitializeRoom(null, startRoomAfterInit));
        }
    }

    private void OnAnyRoomStarted(RoomEventArgs args)
    {
        if (IsRecording)
            CurrentRecordingRoom = args.RoomController;
    }

    #endregion
}
