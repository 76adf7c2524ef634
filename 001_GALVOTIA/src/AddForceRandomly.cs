using UnityEngine;

/// <summary>
/// Every intervalInSeconds, pushes the Rigidbody with a random force scaled by 100 per axis.
/// </summary>
public class AddForceRandomly : MonoBehaviour
{
    // Set the force multiplier for each axis
    [SerializeField]
    private float xForceMultiplier = 1.0f;
    [SerializeField]
    private float yForceMultiplier = 1.0f;
    [SerializeField]
    private float zForceMultiplier = 1.0f;
    [SerializeField]
    private float intervalInSeconds = 1.0f;

    private float timer;
    // Apply force using FixedUpdate for physics calculations
    private void FixedUpdate()
    {
        timer += Time.fixedDeltaTime;
        
        if (timer >= intervalInSeconds)
        {
            // Generate random forces for each axis
            float randomXForce = Random.Range(-1f, 1f) * (xForceMultiplier * 100f);
            float randomYForce = Random.Range(-1f, 1f) * (yForceMultiplier * 100f);
            float randomZForce = Random.Range(-1f, 1f) * (zForceMultiplier * 100f);

            // Apply the random force to the Rigidbody
            GetComponent<Rigidbody>().AddForce(randomXForce, randomYForce, randomZForce);

            // Reset the timer after applying the force
            timer = 0f;
        }
    }

}
