/*
 * Pushes a rigidbody tagged "albert" along this object's up axis while it stays in the trigger,
 * then keeps pushing with a fading force for residualWindDuration seconds after it leaves. A
 * "moveableObstacle" in the trigger sets windSpeed to zero until OnEnable restores
 * defaultWindSpeed.
 */
using UnityEngine;

public class Wind : MonoBehaviour
{

    [Header("Wind Strength")]
    public float windSpeed = 10f;
    public float defaultWindSpeed = 10f;
    public float residualWindDuration = 1f;

    private float residualWindTimer = 0f;
    private Rigidbody playerRigidbody;

    private void OnEnable()
    {
        windSpeed = defaultWindSpeed;
        residualWindTimer = 0;
    }

    private void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("albert"))
        {
            playerRigidbody = other.GetComponent<Rigidbody>();
            if (playerRigidbody != null)
            {
                playerRigidbody.AddForce(transform.up * windSpeed, ForceMode.Force);
                residualWindTimer = residualWindDuration;  // Reset the timer while wind is active
            }
        }
        if (other.CompareTag("moveableObstacle"))
        {
            windSpeed = 0f;
        }
    }

    private void FixedUpdate()
    {
        if (residualWindTimer > 0f)
        {
            residualWindTimer -= Time.fixedDeltaTime;

            if (playerRigidbody != null)
            {
                // The factor falls linearly from 1 to 0: with residualWindDuration 1 and a 0.02 s
                // step, the first step gives 0.98 of windSpeed.
                float fadeFactor = residualWindTimer / residualWindDuration;
                playerRigidbody.AddForce(transform.up * windSpeed * fadeFactor, ForceMode.Force);
            }
        }
    }
}
