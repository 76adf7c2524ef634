/*
 * Swings the object in an arc around the position it had at Awake, using one endlessly looping
 * DOTween tween that animates a phase from 0 to π and back. SetPendulumPhase turns that phase into
 * an offset on two chosen axes: the sine times depth on the horizontal axis, and minus the
 * absolute cosine times height on the vertical one.
 */
using UnityEngine;
using DG.Tweening;

[AddComponentMenu("GALVOTIA/Movement/Pendulum Move")]
public class PendulumMove : MonoBehaviour
{
    public enum Axis { X, Y, Z }
    public Axis horizontalAxis = Axis.X;
    public Axis verticalAxis = Axis.Y;
    public float height = 1f;
    public float depth = 1.0f;
    public float duration = 2f;
    public bool useLocalPosition = false;

    private Tween moveTween;
    private Vector3 initialPosition;

    public void Awake()
    {
        Debug.Log("PendulumMove OnRoomStart");
        initialPosition = useLocalPosition ? transform.localPosition : transform.position;
        RecreateTween();
    }

    void RecreateTween()
    {
        if (!Application.isPlaying)
            return;

        moveTween?.Kill(false);

        // Reset to initial position
        transform.position = initialPosition;
        // Each leg of the yoyo takes half of duration, so one out-and-back swing takes the full
        // duration.
        float oneWayDuration = duration/2f;

        moveTween = DOTween.To(
            () => 0f,
            SetPendulumPhase, 
            Mathf.PI,
            oneWayDuration
        )
        .SetEase(Ease.InOutSine)
        .SetLoops(-1, LoopType.Yoyo);
    }
        
    private void SetPendulumPhase(float phase)
    {
        // With depth = 1 and height = 1: phase 0 gives offset (0, -1), phase π/2 gives (1, 0), and
        // phase π gives (0, -1). The object sits lowest at both ends and rises to its start height
        // at the side.
        Vector3 pos = initialPosition;
        // Horizontal (sine)
        pos = SetAxis(pos, horizontalAxis, GetAxis(initialPosition, horizontalAxis) + Mathf.Sin(phase) * depth);
        // Vertical (downward only, cosine)
        pos = SetAxis(pos, verticalAxis, GetAxis(initialPosition, verticalAxis) - Mathf.Abs(Mathf.Cos(phase)) * height);

        if (useLocalPosition)
            transform.localPosition = pos;
        else
            transform.position = pos;
    }

    private float GetAxis(Vector3 vec, Axis axis)
    {
        switch (axis)
        {
            case Axis.X:
                return vec.x;
            case Axis.Y:
                return vec.y;
            case Axis.Z:
                return vec.z;
            default:
                return 0f;
        }
    }

    private Vector3 SetAxis(Vector3 vec, Axis axis, float val)
    {
        switch (axis)
        {
            case Axis.X:
                vec.x = val;
                break;
            case Axis.Y:
                vec.y = val;
                break;
            case Axis.Z:
                vec.z = val;
                break;
        }
        return vec;
    }
}
