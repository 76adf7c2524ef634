using System;

/// <summary>
/// SessionType Static class is used to determine if the current room is a Recording or Training session.
/// This class Throws an Exception if the wrong session type is accessed. 
/// </summary>
public static class SessionType
{
    /// <summary>
    /// Reads RoomManager.Instance on every access, so a RoomManager must exist before either
    /// property is used.
    /// </summary>
    public static bool IsRecording 
    {
        get
        {
            if (RoomManager.Instance.IsRecording)
            {
                return true;
            }

            return false;
        }
    }
    
    /// <summary>
    /// Always the exact opposite of IsRecording. No third session state exists.
    /// </summary>
    public static bool IsTraining
    {
        get
        {
            if (!RoomManager.Instance.IsRecording)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Always throws. Callers use it to reject code paths that are invalid for the current session
    /// type.
    /// </summary>
    public static void ThrowRecordingNotAllowedException(string extraInfo = "")
    {
        throw new Exception("SessionType Recording was accessed when it is not allowed. " + extraInfo);
    }

    public static void ThrowTrainingNotAllowedException(string extraInfo = "")
    {
        throw new Exception("SessionType Training was accessed when it is not allowed. " + extraInfo);
    }
}
