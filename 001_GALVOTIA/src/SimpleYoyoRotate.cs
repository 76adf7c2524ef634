/*
 * Rocks the object's local rotation back and forth about one Euler axis with an endlessly looping
 * DOTween yoyo built in Start. The two other Euler angles keep the values they had then, and delay
 * sets how far into the cycle the loop starts.
 */
using UnityEngine;
using DG.Tweening;

[AddComponentMenu("GALVOTIA/Movement/Simple Yoyo Rotate")]
public class SimpleYoyoRotate : MonoBehaviour
{
    public enum Axis { X, Y, Z }

    public Ease easeType = Ease.InOutSine;
    public float duration = 1.0f;
    public float from = -10f;
    public float to = 10f;
    public Axis axis = Axis.X;
    [Min(0f)]
    public float delay = 0f;      

    private Tween rotationTween;

    void Start()
    {
        RecreateTween();
    }

    void RecreateTween()
    {
        if (!Application.isPlaying)
            return;

        rotationTween?.Kill(false);

        // The smaller angle is always the start: from = 10, to = -10 still rocks from -10 to 10
        // degrees.
        float minVal = Mathf.Min(from, to);
        float maxVal = Mathf.Max(from, to);

        Vector3 fromEuler = AxisVector(minVal);
        Vector3 toEuler = AxisVector(maxVal);

        // RotateMode.Fast takes the shortest way between the two rotations.
        rotationTween = transform.DOLocalRotate(toEuler, duration, RotateMode.Fast)
            .From(fromEuler)
            .SetEase(easeType)
            .SetLoops(-1, LoopType.Yoyo);

        float doubleDuration = duration * 2f;
        float wrappedDelay = Mathf.Repeat(delay, doubleDuration);
        rotationTween.Goto(wrappedDelay, true);
    }

    private Vector3 AxisVector(float value)
    {
        // Local Euler angles, as DOLocalRotate sets the local rotation.
        Vector3 current = transform.localEulerAngles;
        switch (axis)
        {
            case Axis.X: return new Vector3(value, current.y, current.z);
            case Axis.Y: return new Vector3(current.x, value, current.z);
            case Axis.Z: return new Vector3(current.x, current.y, value);
            default: return current;
        }
    }
}
