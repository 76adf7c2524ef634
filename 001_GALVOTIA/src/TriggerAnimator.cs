using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wall that starts its animator when "albert" enters during recording, and restarts it each
/// attempt.
/// </summary>
public class TriggerAnimator : MonoBehaviour
{
    // The Animator component to be enabled or toggled
    [SerializeField] private Animator animator;

    // The delay before activating the Animator (for the first trigger)
    [SerializeField] private float activationDelay = 2f;

    // Collider for detecting trigger event
    private Collider triggerCollider;
    [SerializeField] private GameObject TrophyController;

    void Start()
    {
        // Find the collider component
        triggerCollider = GetComponent<Collider>();
    }

    void Awake()
    {
        PhasePublisher.Subscribe(Phases.AttemptStart, ResetWall, null);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Outside recording sessions the trigger does nothing.
        if(!SessionType.IsRecording)
            return;
        
        // Check if the trigger is caused by the specified agent
        if (other.CompareTag("albert"))
        {
            // Disable the collider so it can't be triggered again
            triggerCollider.enabled = false;

            // Start a coroutine to delay the enabling of the Animator
            StartCoroutine(EnableAnimatorAfterDelay());
            if (TrophyController != null)
            {
                TrophyController.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The collider is not re-enabled here, so the trigger fires once until enabled elsewhere.
    /// </summary>
    void ResetWall()
    {
        // Restart the wall, then open it after a delay
        animator.SetTrigger("WallRestart");
        StartCoroutine(DelayedWallOpen());
    }
    private IEnumerator DelayedWallOpen()
    {
        // Give time for Room to Drop.
        yield return new WaitForSeconds(5f);
        animator.SetTrigger("WallOpen");
    }

    private IEnumerator EnableAnimatorAfterDelay()
    {
        // Wait for the specified activation delay
        yield return new WaitForSeconds(activationDelay);

        // Enable the animator
        animator.enabled = true;
    }
}
