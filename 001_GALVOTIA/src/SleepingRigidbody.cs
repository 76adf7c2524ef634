using UnityEngine;

/// <summary>
/// Keeps a prop's Rigidbody asleep (kinematic) from Awake until WakeUp, so it stays where it was
/// placed until something wakes it.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class SleepingRigidbody : MonoBehaviour
{
    private Rigidbody rb;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.isKinematic = true;
    }

    /// <summary>
    /// Hands the body back to physics.
    /// </summary>
    public void WakeUp()
    {
        rb.isKinematic = false;
    }
}
