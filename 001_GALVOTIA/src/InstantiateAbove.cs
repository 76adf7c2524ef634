using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On start, enables physics on one object, hides another, and drops a prefab from above after a
/// delay.
/// </summary>
public class InstantiateAbove : MonoBehaviour
{
    // The object prefab to instantiate above the current object
    public GameObject objectToInstantiate;

    // The GameObject to activate/deactivate
    public GameObject objectToDeactivate;

    // The Rigidbody object to toggle usePhysics
    public Rigidbody objectWithRigidbody;

    // The delay before instantiating the new object
    public float instantiationDelay = 1f;

    // The distance above the current object to drop the new object from
    public float dropDistance = 10;

    private void Start()
    {
        // Start the delayed instantiation when the object is enabled
        StartCoroutine(InstantiateAfterDelay());

        // Toggle usePhysics on the assigned object with rigidbody
        if (objectWithRigidbody != null)
        {
            objectWithRigidbody.useGravity = true;
            objectWithRigidbody.isKinematic = false;
            // objectToDeactivate is hidden only when a Rigidbody is assigned.
            objectToDeactivate.SetActive(false);
        }
        else
        {
            Debug.LogWarning("No Rigidbody object assigned.");
        }
    }

    private IEnumerator InstantiateAfterDelay()
    {
        yield return new WaitForSeconds(instantiationDelay);

        // Check if the objectToInstantiate is assigned
        if (objectToInstantiate != null)
        {
            // Instantiate the object above the current object's position
            Vector3 spawnPosition = transform.position + new Vector3(0f, dropDistance, 0f);
            Instantiate(objectToInstantiate, spawnPosition, transform.rotation);
        }
        else
        {
            Debug.LogWarning("No object assigned to instantiate.");
        }
    }
}
