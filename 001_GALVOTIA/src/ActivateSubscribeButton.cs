/*
 * Plays a button-press animation the first time any collider enters this trigger, then disables
 * the trigger. At each attempt start, if resets are allowed, it re-enables the trigger, clears the
 * hit flag and plays the reset animation.
 */
using UnityEngine;

public class ActivateSubscribeButton : MonoBehaviour
{
    public bool isTakeReset = true;
    public bool isHitOnce = false;
    private Collider objectCollider;
    public Animator animator;

    private void Awake()
    {
        PhasePublisher.Subscribe(Phases.AttemptStart, ResetButton, null);
    }
    void Start()
    {
        objectCollider = GetComponent<Collider>();
        if (animator == null)
        {
            Debug.LogWarning("Animator component is not assigned! Please assign it in the Inspector.");
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!isHitOnce)
        {
            // The flag and the disabled collider both block a second press until ResetButton runs.
            isHitOnce = true;
            if (animator != null)
            {
                animator.SetTrigger("Activate");  // Fire the animator trigger
            }

            if(objectCollider != null)
                objectCollider.enabled = false;
        }
    }
    void ResetButton()
    {
        if (isTakeReset)
        {
            if(objectCollider != null)
                objectCollider.enabled = true;

            isHitOnce = false;
            if (animator != null)
            {
                animator.SetTrigger("Reset");  // Fire the animator trigger
            }
        }
    }
}
