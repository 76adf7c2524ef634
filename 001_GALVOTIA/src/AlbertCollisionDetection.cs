/*
 * Fires the Inspector-assigned event when a collider tagged "albert" or "Agent" enters this
 * trigger. By default it then deactivates its own GameObject, so it fires once until reactivated.
 */
using UnityEngine;
using UnityEngine.Events;

public class AlbertCollisionDetection : MonoBehaviour
{
    public UnityEvent onTriggerEvent;

    [Tooltip("Enable this if the GameObject should be deactivated after the trigger event.")]
    public bool isSelfDeactivating = true;

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("albert") || other.gameObject.CompareTag("Agent"))
        {
            onTriggerEvent.Invoke();

            if (isSelfDeactivating)
            {
                gameObject.SetActive(false); // Deactivate the GameObject
            }
        }
    }
}
