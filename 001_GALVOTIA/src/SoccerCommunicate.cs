/*
 * An agent ability with a two-option discrete action that switches a communication collider
 * object. Option 1 turns it off and any other value turns it on, keeping the public flag in step
 * with the object's active state. Reset turns it off, and while it is on, the editor draws a wire
 * sphere at the rig, red for Albert and blue otherwise.
 */
using GALVOTIA;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Scene;
using UnityEngine;
using UnityEngine.InputSystem;

public class SoccerCommunicate : AgentAbility, IResettable
{
    public override AbilityInfo AbilityInfo { get; } = new AbilityInfo(ActionBufferType.Discrete, "Soccer Communicate", 2);

    public bool communicationColliderOn = false;
    public GameObject communicationColliderGameObject;

    private void Update()
    {
        // The P key triggers the hide branch directly, bypassing the policy; with no keyboard
        // (a headless build) there is nothing to read.
        if (Keyboard.current != null && Keyboard.current.pKey.wasPressedThisFrame)
        {
            OnDiscreteActivate(1);
        }
    }
    
    protected override void OnDiscreteActivate(int value)
    {
        Execute(value);
    }

    protected override void Execute(float value)
    {
        // The value arrives as a float, so only exactly 1 hides the collider.
        if (value == 1)
        {
            communicationColliderOn = false;
            communicationColliderGameObject.SetActive(false);
        }
        else
        {
            communicationColliderOn = true;
            communicationColliderGameObject.SetActive(true);
        }
    }

    public void OnReset()
    {
        communicationColliderOn = false;
        communicationColliderGameObject.SetActive(false);
    }

    public void OnDrawGizmos()
    {
        if (communicationColliderOn)
        {
            if(Agent.AgentName == "Albert")
                Gizmos.color = Color.red;
            else
                Gizmos.color = Color.blue;
            
            Gizmos.DrawWireSphere(Agent.Rig.transform.position, 0.5f);
        }
    }
    
}
