/*
 * Moves and turns a Rigidbody-carrying object toward the room's agent rig on the horizontal plane
 * each frame. The target is only resolved when the RoomStart phase is published, looked up through
 * the parent RoomController; until then Update does nothing.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

public class BotFollowAgent : MonoBehaviour
{
    [SerializeField] private float rotationSpeed = 10f;
    [SerializeField] private float moveSpeed = 10f;
    
    private GALVOTIAAgentController agentToFollow;
    private Rigidbody rb;

    void Start()
    {
        PhasePublisher.Subscribe(
            Phases.RoomStart, 
            () =>
            {
                agentToFollow = GetComponentInParent<RoomController>().GetComponentInChildren<GALVOTIAAgentController>();        
            }
        );

        rb = GetComponent<Rigidbody>();
    }

    void Update()
    {
        if (agentToFollow == null) return;

        Vector3 targetWorldPos = agentToFollow.Rig.transform.position;

        // Heights are zeroed so the step of at most moveSpeed * deltaTime is measured on the XZ
        // plane; the object's own height is then put back.
        Vector3 newPos = Vector3.MoveTowards(
            new Vector3(transform.position.x, 0, transform.position.z),
            new Vector3(targetWorldPos.x, 0, targetWorldPos.z),
            moveSpeed * Time.deltaTime
        );
        rb.MovePosition(new Vector3(newPos.x, transform.position.y, newPos.z));

        Vector3 directionToTarget = agentToFollow.Rig.transform.position - transform.position;
        // Only yaw is turned toward the target, by at most rotationSpeed * Time.fixedDeltaTime
        // degrees per frame.
        directionToTarget.y = 0f;

        Quaternion targetRotation = Quaternion.LookRotation(directionToTarget);

        float smoothYAngle = Mathf.MoveTowardsAngle(
            transform.eulerAngles.y,
            targetRotation.eulerAngles.y,
            rotationSpeed * Time.fixedDeltaTime
        );
        transform.rotation = Quaternion.Euler(0f, smoothYAngle, 0f);
    }
}
