/*
 * Stops this collider from colliding with every collider under the same humanoid rig whose
 * component has the same id, and optionally with each limb's collider.
 */
using GALVOTIA.Agent.Humanoid;
using UnityEngine;

public class NoSameAgentCollision : MonoBehaviour
{
    [SerializeField] private string id;
    [SerializeField] private bool ignoreCollisionWithLimbs;
    private AgentRigHumanoid rigHumanoid;

    public Collider Collider { get; private set; }
    private NoSameAgentCollision[] nosameScripts;


    void Awake()
    {
        rigHumanoid = GetComponentInParent<AgentRigHumanoid>();
        nosameScripts = rigHumanoid.GetComponentsInChildren<NoSameAgentCollision>();
        Collider = GetComponent<Collider>();
    }

    private void Start()
    {
        // Done in Start so every sibling's Awake has already cached its Collider; the list
        // includes this component itself, which matches its own id.
        foreach (var scr in nosameScripts)
        {
            if (scr.id == id)
            {
                Physics.IgnoreCollision(this.Collider, scr.Collider, true);
            }
            
            if (ignoreCollisionWithLimbs)
            {
                foreach (var limb in rigHumanoid.Limbs)
                {
                    Physics.IgnoreCollision(this.Collider, limb.GetComponent<Collider>());
                }
            }
        }
        
        
    }


    
}
