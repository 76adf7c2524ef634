/*
 * Drives two coordinates of the object's position with two independent, endlessly looping DOTween
 * yoyo tweens, each with its own ease, duration and start offset. Awake builds both tweens through
 * RecreateTween. Each tween's setter reads the current position, replaces only its own axis and
 * writes it back, so the two motions combine without overwriting each other. The first tween runs
 * from from.x to to.x on axis1, the second from from.y to to.y on axis2.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Allows two-axis yoyo motion with fully independent tween timing.
/// Useful for Lissajous curves or asymmetric motion on a single axis (e.g. faster up, slower down).
/// </summary>
[AddComponentMenu("GALVOTIA/Movement/Advanced Yoyo Move")]
public class AdvancedYoyoMove : MonoBehaviour
{
    public enum Axis { X, Y, Z }

    public Ease easeType1 = Ease.InOutSine;
    public Ease easeType2 = Ease.InOutSine;
    public float duration1 = 1.0f;
    public float duration2 = 1.0f;
    public Vector2 from = new Vector2(-1f, 0f);
    public Vector2 to = new Vector2(1f, 0f);
    public Axis axis1 = Axis.X;
    public Axis axis2 = Axis.Y;
    [Min(0f)]
    public float delay1 = 0f;      
    [Min(0f)]
    public float delay2 = 0f;      
    public bool useLocalPosition = false;

    /// <summary>
    /// Kept so RecreateTween can kill the previous tween before building a new one; moveTween2 does
    /// the same for the second axis.
    /// </summary>
    private Tween moveTween;
    private Tween moveTween2;

    public void Awake()
    {
        RecreateTween();
    }

    void RecreateTween()
    {
        if (!Application.isPlaying)
            return;

        // Kill(false) stops the old loops without jumping them to their end values, so the object
        // stays where it is.
        moveTween?.Kill(false);
        moveTween2?.Kill(false);

        Vector3 start = useLocalPosition ? transform.localPosition : transform.position;
        float fromX = from.x, toX = to.x;
        float fromY = from.y, toY = to.y;

        // First yoyo
        Tween xTween = DOTween.To(
            () => GetAxis(start, axis1),
            v =>
            {
                // Reading the live position at each step keeps whatever the other tween, or
                // anything else, wrote to the remaining coordinates.
                Vector3 cur = useLocalPosition ? transform.localPosition : transform.position;
                cur = SetAxis(cur, axis1, v);
                if (useLocalPosition) transform.localPosition = cur;
                else transform.position = cur;
            },
            toX,
            duration1
        )
        .From(fromX)
        .SetEase(easeType1)
        .SetLoops(-1, LoopType.Yoyo);

        float doubleDur1 = duration1 * 2f;
        // The delay is wrapped into one full there-and-back cycle and jumped to, so it acts as a
        // phase offset rather than a wait. With duration1 = 1 and delay1 = 2.5, the tween starts
        // 0.5 s into its first leg, halfway in time from from.x to to.x.
        float wrappedDelay1 = Mathf.Repeat(delay1, doubleDur1);
        xTween.Goto(wrappedDelay1, true);

        // Second yoyo
        Tween yTween = DOTween.To(
            () => GetAxis(start, axis2),
            v =>
            {
                Vector3 cur = useLocalPosition ? transform.localPosition : transform.position;
                cur = SetAxis(cur, axis2, v);
                if (useLocalPosition) transform.localPosition = cur;
                else transform.position = cur;
            },
            toY,
            duration2
        )
        .From(fromY)
        .SetEase(easeType2)
        .SetLoops(-1, LoopType.Yoyo);

        float doubleDur2 = duration2 * 2f;
        float wrappedDelay2 = Mathf.Repeat(delay2, doubleDur2);
        yTween.Goto(wrappedDelay2, true);

        // Each loop keeps its own handle: a sequence would turn its nested tweens' infinite loops
        // into one loop and drop their Goto offsets.
        moveTween = xTween;
        moveTween2 = yTween;
    }

    private float GetAxis(Vector3 vec, Axis axis)
    {
        switch (axis)
        {
            case Axis.X: return vec.x;
            case Axis.Y: return vec.y;
            case Axis.Z: return vec.z;
            default: return 0f;
        }
    }

    private Vector3 AxisVector(Vector2 value)
    {
        Vector3 current = useLocalPosition ? transform.localPosition : transform.position;
        current = SetAxis(current, axis1, value.x);
        current = SetAxis(current, axis2, value.y);
        return current;
    }

    private Vector3 SetAxis(Vector3 vec, Axis axis, float val)
    {
        switch (axis)
        {
            case Axis.X: vec.x = val; break;
            case Axis.Y: vec.y = val; break;
            case Axis.Z: vec.z = val; break;
        }
        return vec;
    }
}
