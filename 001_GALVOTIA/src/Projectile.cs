using UnityEngine;

/// <summary>
/// A bullet that flies straight at its target each physics step, facing it.
/// </summary>
public class Projectile : MonoBehaviour
{
    [SerializeField] private float speed = 20f;

    private Transform target;

    public void SetTarget(Transform newTarget)
    {
        target = newTarget;
    }

    private void FixedUpdate()
    {
        if (target == null)
            return;

        Vector3 toTarget = target.position - transform.position;
        if (toTarget != Vector3.zero)
            transform.rotation = Quaternion.LookRotation(toTarget.normalized);
        transform.position = Vector3.MoveTowards(transform.position, target.position, speed * Time.fixedDeltaTime);
    }
}
