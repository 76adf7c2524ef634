using UnityEngine;

/// <summary>
/// Test mover: drifts along +X at a randomly changing speed while bobbing on a sine wave.
/// </summary>
public class DebugMovement : MonoBehaviour
{
    [Header("Horizontal Movement")]
    [SerializeField] private float minSpeed = 0.5f;
    [SerializeField] private float maxSpeed = 3f;
    [SerializeField] private float changeInterval = 1f;
    [SerializeField] private float lerpSpeed = 2f; // Speed of lerping horizontal speed

    [Header("Vertical Sine Movement")]
    [SerializeField] private float minSineAmplitude = 0.5f;
    [SerializeField] private float maxSineAmplitude = 2f;
    [SerializeField] private float minSineFrequency = 0.5f;
    [SerializeField] private float maxSineFrequency = 2f;

    private float currentSpeed;
    private float targetSpeed;
    private float sineAmplitude;
    private float sineFrequency;
    private float timeSinceLastChange;
    private float elapsedTime;
    private float baseY;
    private float previousSineValue = 0f;

    // Start is called before the first frame update
    void Start()
    {
        baseY = transform.position.y;
        SetNewTargetValues();
        currentSpeed = targetSpeed;
    }

    // Update is called once per frame
    void Update()
    {
        elapsedTime += Time.deltaTime;

        // Lerp between the current and target speed for smooth transition
        currentSpeed = Mathf.Lerp(currentSpeed, targetSpeed, lerpSpeed * Time.deltaTime);

        // Apply sine wave motion on the Y-axis based on the current amplitude and frequency
        float sineValue = Mathf.Sin(elapsedTime * Mathf.PI * 2 * sineFrequency);  // Sine wave calculation
        float newYPosition = baseY + sineValue * sineAmplitude;

        // Apply horizontal movement and sine wave motion
        float newXPosition = transform.position.x + currentSpeed * Time.deltaTime;
        transform.position = new Vector3(newXPosition, newYPosition, transform.position.z);

        // Increment time since last change
        timeSinceLastChange += Time.deltaTime;

        // Check if time to update target values
        if (timeSinceLastChange >= changeInterval)
        {
            // Adjust baseY to smooth out the sine wave transition
            AdjustBaseY(sineValue);

            // Set new target values
            SetNewTargetValues();
            timeSinceLastChange = 0f; // Reset timer
        }

        previousSineValue = sineValue;
    }

    // Helper function to set new target values for horizontal and sine wave movement
    private void SetNewTargetValues()
    {
        targetSpeed = Random.Range(minSpeed, maxSpeed);
        sineAmplitude = Random.Range(minSineAmplitude, maxSineAmplitude);
        sineFrequency = Random.Range(minSineFrequency, maxSineFrequency);
    }

    // Adjust BaseY to smooth out sine wave transition at the moment of changing amplitude
    private void AdjustBaseY(float currentSine)
    {
        // Uses the old amplitude, since new values are not drawn yet: e.g. sine 0.5, amplitude 2
        // at height 3 gives baseY 2.
        float amplitudeDifference = currentSine * sineAmplitude;  // Calculate the difference in amplitude
        baseY = transform.position.y - amplitudeDifference;  // Adjust baseY to ensure smooth wave transition
    }
}
