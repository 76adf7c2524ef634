/*
 * Invokes OnCollisionWithAlbert whenever a non-trigger collision starts with an object tagged
 * "albert"; all other collisions are ignored.
 */
using UnityEngine;
using UnityEngine.Events;

public class SpinnerCollisionDetection : MonoBehaviour
{
    [Header("Event triggered on collision with 'albert'")]
    public UnityEvent OnCollisionWithAlbert;

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("albert"))
        {
            OnCollisionWithAlbert.Invoke();
        }
    }
}
