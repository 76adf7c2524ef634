/*
 * Fires pooled wind projectiles from this object at a fixed interval while shooting is on.
 * StartShooting launches a coroutine that checks elapsed time every frame and calls Shoot, which
 * takes an object from the WindPoolingSystem, places it spawnOffset along this object's up axis
 * with matching rotation, sets its rigidbody velocity and schedules its return to the pool after
 * projectileLifetime seconds. isShooting keeps a second loop from starting and ends the loop when
 * cleared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WindProjectileShooter : MonoBehaviour
{
    [Header("The pool and its projectiles change how strong the wind is")]
    [Header("Look for the pool and its projectile and adjust it there")]
    [Header("Copying a prefab windprojectile and changing it based on the rooms needs is recommended")]
    [Header("---")]
    [Header("This can't be empty, look for PoolingSystem in the scene 1x1,2x2 or 3x3")]
    public WindPoolingSystem poolingSystem;

    public float shootInterval = 1f;
    public float projectileSpeed = 10f;
    public float spawnOffset = 1f;
    public float projectileLifetime = 5f;
    [HideInInspector]
    public bool isShooting = false;
    private Coroutine shootingCoroutine;

    private void Awake()
    {
        if (poolingSystem == null)
        {
            // Without an assigned pool, Awake falls back to the first WindPoolingSystem found in
            // the scene; if there is still none, Shoot logs an error and fires nothing at each
            // interval.
            poolingSystem = FindObjectOfType<WindPoolingSystem>();
            if (poolingSystem == null)
            {
                DebugEditor.LogWarning("No WindPoolingSystem found in the scene. Please ensure a PoolingSystem exists.", null);
            }
        }
    }

    private void OnDisable()
    {
        // Disabling stops this object's coroutines, so shooting has to be started again.
        isShooting = false;
    }

    public void StartShooting()
    {
        if (!isShooting)
        {
            isShooting = true;
            shootingCoroutine = StartCoroutine(ShootContinuously());
        }
    }

    public void StopShooting()
    {
        if (isShooting)
        {
            isShooting = false;
            if (shootingCoroutine != null)
            {
                // StopCoroutine does not stop pending ReturnToPoolAfterDelay coroutines, so projectiles
                // already in flight are still returned on time.
                StopCoroutine(shootingCoroutine);
            }
        }
    }

    private IEnumerator ShootContinuously()
    {
        // The first shot comes one full interval after StartShooting, not at once; with
        // shootInterval 1, shots fire about 1 s, 2 s and 3 s in, each measured from the frame of
        // the previous shot, so frame delays add up.
        float timeOfLastShot = Time.time;

        while (isShooting)
        {
            if (Time.time - timeOfLastShot >= shootInterval)
            {
                Shoot();
                timeOfLastShot = Time.time;
            }
            yield return null;
        }
    }

    private void Shoot()
    {
        if (poolingSystem == null)
        {
            DebugEditor.LogError("PoolingSystem is not assigned.", null);
            return;
        }

        GameObject projectile = poolingSystem.GetPooledObject();
        Vector3 spawnPosition = transform.position + transform.up * spawnOffset;
        projectile.transform.position = spawnPosition;
        projectile.transform.rotation = transform.rotation;
        Rigidbody projectileRigidbody = projectile.GetComponent<Rigidbody>();

        if (projectileRigidbody != null)
        {
            // Velocity is overwritten, so a reused projectile drops whatever motion it had on its
            // last flight.
            projectileRigidbody.linearVelocity = transform.up * projectileSpeed;
        }
        // The lifetime coroutine runs on the pool, so disabling the shooter does not keep the
        // projectile from being returned.
        poolingSystem.StartCoroutine(ReturnToPoolAfterDelay(projectile, projectileLifetime));
    }

    private IEnumerator ReturnToPoolAfterDelay(GameObject obj, float delay)
    {
        yield return new WaitForSeconds(delay);
        poolingSystem.ReturnObjectToPool(obj);
    }
}
