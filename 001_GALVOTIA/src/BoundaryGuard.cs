using UnityEngine;

/// <summary>
/// Kills an agent of the opposing tag entering this trigger; only the tags "kai" and "albert" are
/// matched.
/// </summary>
public class BoundaryGuard : MonoBehaviour
{
    public string agentTag;
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag(agentTag))
            return; // Ignore if it's the same type as the guard

        // Check if the other object is a different agent
        if ((agentTag == "kai" && other.CompareTag("albert")) || 
            (agentTag == "albert" && other.CompareTag("kai")))
        {
            // Check if the other agent has the GALVOTIAAgentController component
            if (other.gameObject.TryGetComponent(out GALVOTIAAgentController agentController))
            {
                agentController.KillAgent(); // Kill the agent
            }
        }
    }
    
}
