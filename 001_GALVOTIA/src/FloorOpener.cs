/*
 * Opens a floor by moving it a fixed offset with a DOTween tween, and closes it by moving it back
 * the same offset, optionally hiding a ceiling object while it is open. It records its starting
 * pose in Awake. Outside training, it snaps back to that pose whenever another room starts.
 */
using Drawing;
using DG.Tweening;
using UnityEngine;

public class FloorOpener : MonoBehaviourGizmos
{
    [SerializeField] private Vector3 moveAmount;
    [SerializeField] private float duration = 2f;
    [SerializeField] private Ease easeType = Ease.Linear;
    
    [SerializeField] private GameObject NextCeiling;
    [SerializeField] private bool shouldReEnableNextCeiling;
    
    private Vector3 startingPos;
    private Quaternion startingRot;
    
    void Awake()
    {
        PhasePublisher.Subscribe(Phases.RoomStart, OnOtherRoomStartHandler, false);
        startingPos = this.transform.position;
        startingRot = this.transform.rotation;
    }

    private void ResetObject()
    {
        this.transform.position = startingPos;
        this.transform.rotation = startingRot;
    }

    public override void DrawGizmos() {
        base.DrawGizmos();
        if (GizmoContext.InSelection(this)) {
            Draw.DashedLine(transform.position, transform.position + moveAmount, 0.25f, 0.25f, Color.yellow);
        }
    }

    private void OnOtherRoomStartHandler(RoomEventArgs args)
    {
        if (SessionType.IsTraining) {
            return;
        }
        if (args.RoomController != GetComponentInParent<RoomController>()) {
            ResetObject();
        }
    }

    [ContextMenu("Test Open Floor")]
    public void OpenFloor()
    {
        if (NextCeiling != null)
        {
            NextCeiling.SetActive(false);
        }
        // The move is relative: with moveAmount (0, -3, 0) the floor drops 3 units from where it
        // is now and CloseFloor raises it 3, so the pair returns to the start only if each tween
        // completes.
        transform.DOMove(moveAmount, this.duration)
            .SetRelative()
            .SetEase(this.easeType)
            .OnComplete(() => {
                if (this.shouldReEnableNextCeiling && this.NextCeiling != null) {
                    // The ceiling comes back half a second after the open tween finishes.
                    DOVirtual.DelayedCall(0.5f, () => {
                        this.NextCeiling.SetActive(true);
                    });
                }
            });
    }

    public void CloseFloor()
    {
        transform.DOMove(-moveAmount, duration)
            .SetRelative()
            .SetEase(this.easeType);
    }
}
