/*
 * Moves the object back and forth along one axis with an endlessly looping DOTween yoyo, built
 * when the RoomStart phase is published rather than on load. The other two coordinates are taken
 * from the position at that moment, and the delay field shifts where in the cycle the loop begins.
 */
using UnityEngine;
using DG.Tweening;

[AddComponentMenu("GALVOTIA/Movement/Simple Yoyo Move")]
public class SimpleYoyoMove : MonoBehaviour
{
    public enum Axis { X, Y, Z }

    public Ease easeType = Ease.InOutSine;
    public float duration = 1.0f;
    public float from = -1f;
    public float to = 1f;
    public Axis axis = Axis.X;
    [Min(0f)]
    public float delay = 0f;      
    [SerializeField]
    public bool useLocalPosition = false;

    private Tween moveTween;

    void Start()
    {
        PhasePublisher.Subscribe(
            Phases.RoomStart, 
            () =>
            {
                RecreateTween();
        
            }
        );
    }

    void RecreateTween()
    {
        if (!Application.isPlaying)
            return;

        moveTween?.Kill(false);

        // Sorting the ends means the tween always starts at the smaller value: from = 1, to = -1
        // still moves from -1 to 1.
        float minVal = Mathf.Min(from, to);
        float maxVal = Mathf.Max(from, to);

        Vector3 fromVec = AxisVector(minVal);
        Vector3 toVec = AxisVector(maxVal);

        if (useLocalPosition)
            moveTween = transform.DOLocalMove(toVec, duration)
                .From(fromVec)
                .SetEase(easeType)
                .SetLoops(-1, LoopType.Yoyo);
        else
            moveTween = transform.DOMove(toVec, duration)
                .From(fromVec)
                .SetEase(easeType)
                .SetLoops(-1, LoopType.Yoyo);

        float doubleDuration = duration * 2f;
        // The delay is wrapped into one there-and-back cycle of 2 * duration and jumped to. With
        // duration 1 and delay 3, the loop starts 1 s in, at the larger value.
        float wrappedDelay = Mathf.Repeat(delay, doubleDuration);
        moveTween.Goto(wrappedDelay, true);
    }

    private Vector3 AxisVector(float value)
    {
        Vector3 current = useLocalPosition ? transform.localPosition : transform.position;
        switch(axis)
        {
            case Axis.X: return new Vector3(value, current.y, current.z);
            case Axis.Y: return new Vector3(current.x, value, current.z);
            case Axis.Z: return new Vector3(current.x, current.y, value);
            default: return current;
        }
    }
}
