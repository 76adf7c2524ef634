using UnityEngine;

public class LaserBlast : MonoBehaviour
{
    [Header("Projectile Settings")]
    public GameObject bulletPrefab; // Reference to the bullet prefab
    public Transform firePoint; // Where the laser should be fired from
    public GameObject testTarget;
    [SerializeField] private bool shouldFireTest;

    /// <summary>
    /// Falls back to this object's transform so firing always has an origin.
    /// </summary>
    void Start()
    {
        if (firePoint == null)
        {
            firePoint = transform;
        }

        if (!shouldFireTest)
        {
            return;
        }
        // Fire towards the test target's position at the start
        FireAt(testTarget.transform);
    }

    // Fires a bullet, aimed at the given target when one is provided
    public void FireAt(Transform target)
    {
        if (bulletPrefab == null)
        {
            Debug.LogWarning("Bullet prefab not assigned in LaserBlast script!");
            return;
        }

        // Instantiate the bullet at the firePoint
        GameObject bullet = Instantiate(bulletPrefab, firePoint.position, 
            target != null ? GetTargetRotation(target.position) : firePoint.rotation);

        // Apply the target tracking if a target is provided
        if (target != null)
        {
            Projectile projectile = bullet.GetComponent<Projectile>();
            if (projectile != null)
            {
                projectile.SetTarget(target);
                Debug.Log("FIRE at" + target.name);
            }
            else
            {
                // Rotate the bullet towards the target immediately
                bullet.transform.rotation = GetTargetRotation(target.position);
            }
        }
    }

    // Helper function to calculate the rotation towards the target
    private Quaternion GetTargetRotation(Vector3 targetPosition)
    {
        // When the target sits on the fire point the direction is zero and LookRotation has no
        // facing to use.
        Vector3 direction = (targetPosition - firePoint.position).normalized;
        return Quaternion.LookRotation(direction);
    }
}
