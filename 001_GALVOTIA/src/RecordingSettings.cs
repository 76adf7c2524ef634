using System;
using UnityEngine;

/// <summary>
/// Scene-wide switches for recording sessions, kept on the RoomManager
/// (RoomManager.GlobalRecordingSettings) and read on every use. The defaults suit training: no
/// recording, no audio, no cosmetic effects, no retries.
/// </summary>
[Serializable]
public class RecordingSettings
{
    [Header("Session")]
    [Tooltip("True for a recording session, false for training. SessionType reads it through RoomManager.IsRecording.")]
    public bool Recording;

    [Tooltip("Plays sounds (SoundProfile); off, every sound is skipped.")]
    public bool UseAudio;

    [Tooltip("Lets agents blink and idle cubes move.")]
    public bool EnableEyes;

    [Header("Fall From Sky")]
    [Tooltip("Agents spawn 5 units higher and fall in; ChestHandler then counts no ground time.")]
    public bool FallFromSky;

    [Tooltip("Passes of the fall-from-sky sequence before the room goes on; 0 or less still runs one.")]
    public int RetryFallFromSkyAmt = 1;

    [Header("Attempts")]
    [Tooltip("Repeats the first attempt RetryFirstAttemptAmt times before the attempt count moves on.")]
    public bool RetryFirstAttempt;

    public int RetryFirstAttemptAmt;

    [Tooltip("Attempt counters show FrozenAttemptValue instead of the real attempt number.")]
    public bool FrozenAttemptCounter;

    public int FrozenAttemptValue;

    [Header("Ghost Visualization")]
    [Tooltip("Rooms with a GhostVisualizationController run their agents as ghost instances.")]
    public bool ShouldRunGhostVisualization;

    public int NumOfGhostInstances = 1;
}
