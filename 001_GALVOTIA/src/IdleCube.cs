/*
 * Gives a decorative cube idle motion when eyes are enabled in the recording settings. A coroutine
 * now and then turns it slightly and nudges it forward or back, and a physics-step countdown
 * triggers a blink on its eye animator at random intervals.
 */
using System.Collections;
using UnityEngine;

public class IdleCube : MonoBehaviour
{
    // References
    [HideInInspector] public RoomController roomController;

    // Custom
    public float rotationRange = 8f;
    /// <summary>
    /// Largest distance, in either direction along the cube's forward axis, of a single nudge.
    /// </summary>
    public float movementRange = 0.1f;
    public float idleDuration = 1f;
    /// <summary>
    /// Chance per cycle of staying put; at 0.8, about one cycle in five moves.
    /// </summary>
    public float stationaryProbability = 0.8f;

    [SerializeField] private Animator Eyes;
    [SerializeField] private float MinBlinkTime = 1f;
    [SerializeField] private float MaxBlinkTime = 5f;

    private float timeToBlink;

    private Vector3 originalPosition;
    private Quaternion originalRotation;

    private void Start()
    {
        roomController = GetComponentInParent<RoomController>();

        originalPosition = transform.localPosition;
        // Rotation targets are built from this value, so turns never stack beyond ±rotationRange.
        originalRotation = transform.localRotation;

        // The idle coroutine is started only here, so enabling eyes later starts blinking but not
        // idle motion.
        if (RoomManager.Instance.GlobalRecordingSettings.EnableEyes)
        {
            StartCoroutine(IdleAnimation());
        }

        timeToBlink = GetTimeToBlink();
    }

    private IEnumerator IdleAnimation()
    {
        while (true)
        {
            if (UnityEngine.Random.value > stationaryProbability)
            {
                float rotationAmount = Random.Range(-rotationRange, rotationRange);
                Quaternion targetRotation = Quaternion.Euler(0f, rotationAmount, 0f) * originalRotation;

                float elapsedTime = 0f;
                while (elapsedTime < idleDuration)
                {
                    // Lerping from the current rotation each frame eases the turn in, and the line
                    // after the loop snaps to the exact target.
                    transform.localRotation = Quaternion.Lerp(transform.localRotation, targetRotation, elapsedTime / idleDuration);
                    elapsedTime += Time.deltaTime;
                    yield return null;
                }

                transform.localRotation = targetRotation;

                float movementAmount = Random.Range(-movementRange, movementRange);
                // Offsets are added to the current position, so repeated nudges can drift away
                // from the start.
                Vector3 targetPosition = transform.localPosition + transform.forward * movementAmount;

                elapsedTime = 0f;
                Vector3 startingPosition = transform.localPosition;
                while (elapsedTime < idleDuration)
                {
                    transform.localPosition = Vector3.Lerp(startingPosition, targetPosition, elapsedTime / idleDuration);
                    elapsedTime += Time.deltaTime;
                    yield return null;
                }

                transform.localPosition = targetPosition;
            }

            // Every cycle waits idleDuration, whether or not the cube moved.
            yield return new WaitForSeconds(idleDuration);
        }
    }

    private void FixedUpdate()
    {
        if (RoomManager.Instance.GlobalRecordingSettings.EnableEyes)
        {
            timeToBlink -= Time.fixedDeltaTime;
            if (timeToBlink <= 0)
            {
                PlayEyeAnimation();
                timeToBlink = GetTimeToBlink();
            }
        }
    }

    public void PlayEyeAnimation()
    {
        // Without an animator or a controller, blinking does nothing.
        if (Eyes == null || Eyes.runtimeAnimatorController == null)
        {
            return;
        }

        Eyes.SetTrigger("BlinkTrigger");
    }

    private float GetTimeToBlink()
    {
        // Returns a delay between MinBlinkTime and MaxBlinkTime seconds, which is 1 to 5 by
        // default.
        return Random.Range(MinBlinkTime, MaxBlinkTime);
    }
}
