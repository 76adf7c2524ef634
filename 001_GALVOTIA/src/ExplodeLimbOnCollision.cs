/*
 * When a humanoid limb collides with this object, the limb is dismembered and its rig's explode
 * controller blows it apart.
 */
using GALVOTIA.Agent.Humanoid;
using UnityEngine;

public class ExplodeLimbOnCollision : MonoBehaviour
{
    private void OnCollisionEnter(Collision other)
    {
        if (other.gameObject.TryGetComponent<HumanoidLimb>(out var limb))
        {
            limb.Dismember();
            limb.Rig.GetComponentInChildren<HumanoidExplodeController>().ExplodeLimb(limb, 0, 0);
        }
    }
}
