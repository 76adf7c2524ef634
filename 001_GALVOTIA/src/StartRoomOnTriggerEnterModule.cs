/*
 * Module that starts its room at most once, when StartThisRoom is called, typically after
 * IsAllowingRoomChange permits it.
 */
using GALVOTIA.Modules;

public class StartRoomOnTriggerEnterModule : Module
{
    private enum StartRequisite
    {
        Regardless,
        WhenReady
    }

    [UnityEngine.SerializeField] private StartRequisite startRequisite = StartRequisite.WhenReady;

    private string helptext;
    private RoomController roomController;
    /// <summary>
    /// Latch so that StartThisRoom starts the room at most once per instance, even if several
    /// agents enter.
    /// </summary>
    private bool hasTriggered = false;

    protected override ModuleType GetModuleType()
    {
        return ModuleType.RC;
    }

    /// <summary>
    /// Rooms change only outside training and while this room is not started; WhenReady also waits
    /// for the recording room to reach RoomEnd.
    /// </summary>
    public bool IsAllowingRoomChange()
    {
        if (SessionType.IsTraining)
        {
            return false;
        }
        // The room is looked up on first use and cached.
        if (!roomController) roomController = GetComponentInParent<RoomController>();
        if (roomController.PhaseController.CurrentPhase != Phases.RoomNotStarted) return false;
        // Regardless returns true as soon as this room is in RoomNotStarted, whatever the
        // recording room's phase.
        if (startRequisite == StartRequisite.Regardless) return true;
        if (startRequisite == StartRequisite.WhenReady && RoomManager.Instance.CurrentRecordingRoom.PhaseController.CurrentPhase == Phases.RoomEnd) return true;
        return false;
    }

    public void StartThisRoom()
    {
        if (hasTriggered) return;
        hasTriggered = true;
        GetComponentInParent<RoomController>().Helper.StartRoom();
    }
}
