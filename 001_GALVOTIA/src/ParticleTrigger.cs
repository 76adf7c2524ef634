/*
 * Starts every assigned particle system each time this object is enabled, skipping null entries
 * and doing nothing for an empty or unassigned array.
 */
using UnityEngine;

public class ParticleTrigger : MonoBehaviour
{
    public ParticleSystem[] particleSystems;
    private void OnEnable()
    {
        // Start the particle system
        if (particleSystems != null && particleSystems.Length > 0)
        {
            foreach (ParticleSystem ps in particleSystems)
            {
                if(ps != null)
                    ps.Play();
            }
        }
    }

}
