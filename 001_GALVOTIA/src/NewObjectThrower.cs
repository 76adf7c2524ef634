/*
 * Launches a rigidbody from a random spot around this transform. It clears the body's motion and
 * moves it to within radius of the thrower, on the plane perpendicular to the thrower's up axis.
 * It then sets its velocity to throwSpeed along a pitched, randomly yawed direction.
 */
using UnityEngine;

public class NewObjectThrower : MonoBehaviour
{
    [Header("Throw Settings")]
    [SerializeField] private float throwSpeed = 15f; // Downward speed

    [Header("Position Settings")]
    [SerializeField] private float radius = 1.0f; // Max distance from center

    [Header("Direction Settings")]
    [SerializeField] private float maxAngleDeviation = 5f; // Max yaw deviation
    [SerializeField] private float basePitchAngle = 20f;   // Slightly angled downward (pitch)
    [SerializeField] private Vector3 directionOverride = Vector3.forward;

    public void MoveAndThrow(Rigidbody rb)
    {
        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        rb.useGravity = true;
        rb.isKinematic = false;

        // Get a random point on the thrower's XZ plane
        Vector3 randomPoint = RandomPointOnPlane(transform.position, transform.up, radius);
        randomPoint.y += 0.5f; // Slightly above to prevent ground collision
        rb.transform.position = randomPoint;

        // A zero directionOverride falls back to the thrower's forward axis. Otherwise the
        // normalized override is used as a world-space direction.
        Vector3 baseDirection = directionOverride == Vector3.zero ? transform.forward : directionOverride.normalized;
        Vector3 pitchedDirection = (Quaternion.AngleAxis(-basePitchAngle, transform.right) * baseDirection).normalized;

        // After pitching, the direction is yawed around world up by a random angle of up to
        // maxAngleDeviation either way.
        Vector3 finalDirection = (Quaternion.AngleAxis(Random.Range(-maxAngleDeviation, maxAngleDeviation), Vector3.up) * pitchedDirection).normalized;
        rb.linearVelocity = finalDirection * throwSpeed;

        Debug.Log($"[MoveAndThrow] Velocity = {rb.linearVelocity} for {rb.gameObject.name}");
    }

    private Vector3 RandomPointOnPlane(Vector3 position, Vector3 normal, float radius)
    {
        Vector3 orthogonal;
        // Crossing a random vector with the normal gives a vector perpendicular to it. A zero
        // result, which happens when the sample is parallel to the normal, is retried so
        // normalization has a direction.
        do
        {
            orthogonal = Vector3.Cross(Random.insideUnitSphere, normal);
        } while (orthogonal == Vector3.zero);

        // The distance is uniform in [0, radius], so points gather toward the center rather than
        // spreading evenly over the disc.
        return position + orthogonal.normalized * Random.Range(0f, radius);
    }
}
