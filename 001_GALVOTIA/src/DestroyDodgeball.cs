using UnityEngine;

/// <summary>
/// Drops a colliding dodgeball 5 units down instead of destroying it.
/// </summary>
public class DestroyDodgeball : MonoBehaviour
{
    private void OnCollisionEnter(Collision collision)
    {
        var dodgeball = collision.gameObject.GetComponent<GALVOTIA.Video.V008.Dodgeball>();
        if (dodgeball != null)
        {
            Vector3 currentPosition = dodgeball.gameObject.transform.position;

            // Update only the y value, keep x and z the same
            dodgeball.gameObject.transform.position = new Vector3(currentPosition.x, currentPosition.y - 5, currentPosition.z);
        }
            
    }
}
