/*
 * Offers parameterless methods, callable from Unity events, that each play one named sound of the
 * SoundProfile singleton when the RoomManager's global recording settings have UseAudio on. Both
 * singletons are looked up at call time, so they must exist whenever a method fires. The gate here
 * is UseAudio, whereas HumanoidPP plays its button sound based on IsRecording.
 */
using UnityEngine;

public class UseSoundProfile : MonoBehaviour
{
    public void gateOpenSoundProfile()
    {
        // UseAudio is read on every call, so switching it during play takes effect from the next
        // sound; with it off, nothing else is touched.
        if (RoomManager.Instance.GlobalRecordingSettings.UseAudio == true)
        { SoundProfile.Instance.gateOpen.Play(); }
    }

    public void gateOpen1SoundProfile()
    {
        if (RoomManager.Instance.GlobalRecordingSettings.UseAudio == true)
        { SoundProfile.Instance.gateOpen1.Play(); }
    }

    public void gateCloseSoundProfile()
    {
        if (RoomManager.Instance.GlobalRecordingSettings.UseAudio == true)
        { SoundProfile.Instance.gateClose.Play(); }
    }

    public void doorCloseSoundProfile()
    {
        if (RoomManager.Instance.GlobalRecordingSettings.UseAudio == true)
        { SoundProfile.Instance.doorClose.Play(); }
    }

    public void button1SoundProfile()
    {
        if (RoomManager.Instance.GlobalRecordingSettings.UseAudio == true)
        { SoundProfile.Instance.button1.Play(); }
    }

    public void button2SoundProfile()
    {
        if (RoomManager.Instance.GlobalRecordingSettings.UseAudio == true)
        { SoundProfile.Instance.button2.Play(); }
    }

    public void FanSoundProfile()
    {
        if (RoomManager.Instance.GlobalRecordingSettings.UseAudio == true)
        { SoundProfile.Instance.fan.Play(); }
    }

    public void SpikeSoundProfile()
    {
        if (RoomManager.Instance.GlobalRecordingSettings.UseAudio == true)
        { SoundProfile.Instance.spike1.Play(); }
    }
    public void HydraulicPressSoundProfile()
    {
        if (RoomManager.Instance.GlobalRecordingSettings.UseAudio == true)
        { SoundProfile.Instance.hydraulicpress1.Play(); }
    }
    public void LavaBurnSoundProfile()
    {
        if (RoomManager.Instance.GlobalRecordingSettings.UseAudio == true)
        { SoundProfile.Instance.lavaburn1.Play(); }
    }
}
