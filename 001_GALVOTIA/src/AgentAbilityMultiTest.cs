/*
 * Runs a test ability with two discrete branches, Jump and Move, each with three choices, and a
 * list of continuous values that sets a direction and a force. ActivateContinuous stores the
 * direction, from values 0 and 1 normalized, and the force, from value 2, in fields.
 * ActivateDiscrete then reads those fields to push the rig's rb. So the last continuous values
 * received decide how hard and which way the discrete actions push. The heuristic methods fill
 * both arrays from the keyboard for manual testing. Update draws the stored direction and force as
 * a label at the rig.
 */
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Agent;
using UnityEngine;

public class AgentAbilityMultiTest : AgentAbilityMulti
{
    // Define our action branches
    static class Jump
    {
        /// <summary>
        /// The position in actionIndices is the value the Jump branch receives: 0 does nothing, 1
        /// jumps with the stored force, and 2 jumps with twice that force.
        /// </summary>
        public static DiscreteBranchInfo Info = new DiscreteBranchInfo()
        {
            name = "Jump",
            size = 3,
            actionIndices = new string[]
            {
                "None",
                "Jump",
                "Super Jump"
            }
        };
    }

    static class Move
    {
        public static DiscreteBranchInfo Info = new DiscreteBranchInfo()
        {
            name = "Move",
            size = 3,
            actionIndices = new string[]
            {
                "None",
                "Forward",
                "Backward"
            }
        };
    }

    // Branch layout of this ability
    public MultiAbilityInfo MultiAbilityInfo { get; } = new MultiAbilityInfo(
        new DiscreteBranchInfo[]{Jump.Info, Move.Info}, 
        3, 
        "Move & Jump"
    );
    
    // Track current actions for debugging and state management
    private Vector3 _currentDirection;
    private float _currentForce;
    
    void Update()
    {
        Drawing.Draw.Label2D(Agent.Rig.transform.position, $"{_currentDirection}\n" +
                                                           $"{_currentForce}\n" +
                                                           $"\n", 64);
    }
    
    /// <summary>
    /// Values arrive in the branch order of MultiAbilityInfo, so index 0 is Jump and index 1 is
    /// Move. Any value other than 1 or 2 makes that branch do nothing.
    /// </summary>
    public override void ActivateDiscrete(int[] discreteValues)
    {
        // Process jump branch (branch 0)
        ProcessJumpBranch(discreteValues[0]);
        
        // Process move branch (branch 1)
        ProcessMoveBranch(discreteValues[1]);
        
        Debug.Log($"jump value: {discreteValues[0]}");
        Debug.Log($"move value: {discreteValues[1]}");
    }
    
    private void ProcessMoveBranch(int moveAction)
    {
        bool isForward = moveAction == 1;
        bool isBackward = moveAction == 2;
        
        if (isForward)
        {
            MoveCharacter(1f);
        }
        else if (isBackward)
        {
            MoveCharacter(-1f);
        }
    }
    
    private void ProcessJumpBranch(int jumpAction)
    {
        bool isJump = jumpAction == 1;
        bool isSuperJump = jumpAction == 2;
        
        if (isJump || isSuperJump)
        {
            // Calculate jump force based on jump type
            float jumpForce = isSuperJump ? _currentForce * 2f : _currentForce;
            // For example, a stored force of 1.5 gives an upward impulse of 1.5 for Jump and 3 for
            // Super Jump.
            ApplyJumpForce(jumpForce);
        }
    }

    public override void ActivateContinuous(float[] continuousValues)
    {
        Debug.Log($"continuous values length: {continuousValues.Length}");
        // Update current movement parameters from continuous actions
        _currentDirection = new Vector3(continuousValues[0], continuousValues[1], 0).normalized;
        // Both jump impulses and move forces use this value unscaled. The heuristic sends 1, or
        // 1.5 while LeftControl is held.
        _currentForce = continuousValues[2];
    }
    
    protected override MultiAbilityInfo CreateMultiAbilityInfo()
    {
        return MultiAbilityInfo;
    }

    public override void HeuristicMultiDiscrete(int[] discreteOut)
    {
        // Branch 0: Jump control (Space bar)
        if (Input.GetKey(KeyCode.Space))
        {
            // Simple jump vs super jump with left shift
            discreteOut[0] = Input.GetKey(KeyCode.LeftShift) ? 2 : 1;
        }
        else
        {
            discreteOut[0] = 0; // None
        }
        
        // Branch 1: Movement control (W/S keys)
        if (Input.GetKey(KeyCode.W))
        {
            discreteOut[1] = 1; // Forward
        }
        else if (Input.GetKey(KeyCode.S))
        {
            discreteOut[1] = 2; // Backward
        }
        else
        {
            discreteOut[1] = 0; // None
        }
    }
    
    public override void HeuristicMultiContinuous(float[] continuousOut)
    {
        // Movement direction from arrow keys or WASD
        continuousOut[0] = Input.GetAxis("Horizontal");
        continuousOut[1] = Input.GetAxis("Vertical");
        
        // Speed control with LeftControl for speed boost
        continuousOut[2] = Input.GetKey(KeyCode.LeftControl) ? 1.5f : 1f;
    }
    
    private void ApplyJumpForce(float force)
    {
        rb.AddForce(Vector3.up * force, ForceMode.Impulse);
    }
    
    /// <summary>
    /// The stored 2D direction is laid onto the ground plane, with its y becoming z, and flipped
    /// for Backward. Normalizing again keeps the push equal to the stored force. For example,
    /// direction (0.6, 0.8) moving forward pushes along (0.6, 0, 0.8) times the force. A zero
    /// direction pushes nothing.
    /// </summary>
    private void MoveCharacter(float directionMultiplier)
    {
        Vector3 moveDirection = new Vector3(
            _currentDirection.x * directionMultiplier, 
            0, 
            _currentDirection.y * directionMultiplier
        ).normalized;
        
        rb.AddForce(moveDirection * _currentForce, ForceMode.Force);
    }
}
