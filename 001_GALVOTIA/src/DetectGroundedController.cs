using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//this checks if the agent is currently grounded.
public class DetectGroundedController : MonoBehaviour
{
    private GALVOTIAAgentController agent;
    
    // Use a HashSet to track all colliders we're currently touching
    private HashSet<Collider> touchingColliders = new HashSet<Collider>();
    
    // Add a cooldown flag to prevent immediate re-grounding after jump
    private bool isJumpCooldown = false;
    
    public event Action OnBecameGrounded;

    void Start()
    {
        agent = GetComponentInParent<GALVOTIAAgentController>();
    }
    
    private void OnTriggerEnter(Collider other)
    {
        // Other agents tagged "albert" or "kai" count as ground, so standing on one grounds the
        // agent.
        if(other.CompareTag("ground") || other.CompareTag("albert") || other.CompareTag("kai"))
        {
            touchingColliders.Add(other);
            UpdateGroundedState();
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        // Only colliders that entered with a matching tag are tracked, so other exits are ignored.
        if(touchingColliders.Contains(other))
        {
            touchingColliders.Remove(other);
            UpdateGroundedState();
        }
    }
    
    private void UpdateGroundedState()
    {
        // Grounded only when touching something and not in cooldown
        if (!isJumpCooldown && touchingColliders.Count > 0)
        {
            agent.isGrounded = true;
            // Raised on every grounding update, not only on a change from airborne, so listeners
            // may get repeated calls.
            OnBecameGrounded?.Invoke();
        }
        else
        {
            agent.isGrounded = false;
        }
    }
    
    // Call this method when jumping to temporarily prevent grounding
    public void StartJumpCooldown()
    {
        // Overlapping calls each start a coroutine, and the first to finish clears the flag for
        // all of them.
        StartCoroutine(JumpCooldown());
    }
    
    private IEnumerator JumpCooldown()
    {
        isJumpCooldown = true;
        
        // Wait for a small amount of time to allow physics to separate the collider from ground
        yield return new WaitForSeconds(0.25f); // 0.25 seconds cooldown
        
        // Trigger enter and exit events during the cooldown are still recorded, so this re-check
        // picks up contact that was made meanwhile.
        isJumpCooldown = false;
        
        // Re-evaluate grounded state after cooldown
        UpdateGroundedState();
    }
}
