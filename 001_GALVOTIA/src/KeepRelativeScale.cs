using UnityEngine;

/// <summary>
/// Runs in the editor too, so the scale updates while editing.
/// </summary>
[ExecuteAlways]
public class KeepRelativeScale : MonoBehaviour
{
    public Vector3 desiredScale = Vector3.one;
    [Min(0f)]
    public float desiredSize = 1f;

    private Vector3 lastParentScale;
    private Quaternion lastParentRotation;
    private Vector3 lastDesiredScale;
    private float lastDesiredSize;

    void Start()
    {
        UpdateScale();
    }

    void OnValidate()
    {
        if (isActiveAndEnabled)
            UpdateScale();
    }

    void Update()
    {
        // In edit mode the scale is recomputed every frame; in play mode only when the parent or
        // the inputs change.
        if (!Application.isPlaying)
        {
            UpdateScale();
            return;
        }

        if (transform.parent != null)
        {
            if (transform.parent.lossyScale != lastParentScale ||
                transform.parent.rotation != lastParentRotation)
            {
                UpdateScale();
            }
        }

        // An epsilon test, so tiny float noise in desiredSize does not trigger a recompute each
        // frame.
        if (desiredScale != lastDesiredScale || Mathf.Abs(desiredSize - lastDesiredSize) > Mathf.Epsilon)
        {
            UpdateScale();
        }
    }

    /// <summary>
    /// The cached values are refreshed before computing, so the change checks in Update compare
    /// against this call's inputs.
    /// </summary>
    void UpdateScale()
    {
        if (transform.parent != null)
        {
            lastParentScale = transform.parent.lossyScale;
            lastParentRotation = transform.parent.rotation;
        }
        lastDesiredScale = desiredScale;
        lastDesiredSize = desiredSize;

        // Final desired world scale
        Vector3 targetWorldScale = desiredScale * desiredSize;

        if (transform.parent == null)
        {
            transform.localScale = targetWorldScale;
            return;
        }

        // Get parent's lossy scale. A scale is no direction: it runs along the object's own axes,
        // which the parent's rotation turns with them, so only the parent's scale is cancelled.
        Vector3 parentLossyScale = transform.parent.lossyScale;

        // Make sure we don't divide by zero
        Vector3 localScale = new Vector3(
            Mathf.Abs(parentLossyScale.x) > float.Epsilon ? targetWorldScale.x / parentLossyScale.x : 1f,
            Mathf.Abs(parentLossyScale.y) > float.Epsilon ? targetWorldScale.y / parentLossyScale.y : 1f,
            Mathf.Abs(parentLossyScale.z) > float.Epsilon ? targetWorldScale.z / parentLossyScale.z : 1f
        );

        transform.localScale = localScale;
    }
}
