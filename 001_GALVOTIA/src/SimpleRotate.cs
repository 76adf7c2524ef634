/*
 * Turns the object by speed degrees per second around a local axis that is chosen once in Start
 * and stepped in FixedUpdate.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

/// <summary>
/// Rotates an object about a local axis at a constant speed.
/// Useful for platforms such as fans.
/// </summary>
[AddComponentMenu("GALVOTIA/Movement/Simple Rotate")]
public class SimpleRotate : MonoBehaviour
{
    public enum Axis { X, Y, Z }

    // In degrees/sec
    public float speed = 90.0f;
    public Axis axis = Axis.X;

    /// <summary>
    /// Set only by SetRotationAxis, so a change to axis after Start has no effect until that method
    /// runs again.
    /// </summary>
    private Vector3 rotationAxis;
    [Unit(Units.RoundsPerSecond)]
    private float rotationsPerSecond => speed / 360f;

    void Start()
    {
        SetRotationAxis();
    }

    void FixedUpdate()
    {
        // Each physics step turns speed * fixedDeltaTime degrees; 90 deg/s at a 0.02 s step is 1.8
        // degrees.
        transform.Rotate(rotationAxis, speed * Time.fixedDeltaTime, Space.Self);
    }

    private void SetRotationAxis()
    {
        switch (axis)
        {
            case Axis.X:
                rotationAxis = Vector3.right;
                break;
            case Axis.Y:
                rotationAxis = Vector3.up;
                break;
            case Axis.Z:
                rotationAxis = Vector3.forward;
                break;
            default:
                rotationAxis = Vector3.right;
                break;
        }
    }

    private void ResetRotation()
    {
        SetRotationAxis();
    }
}
