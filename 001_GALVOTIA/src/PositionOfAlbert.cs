/*
 * Makes this object follow the first object found with targetTag each physics step, copying its
 * world position and rotation except on locked axes, which keep the values this object had in
 * Start. The tag search repeats every FixedUpdate until a match exists, and again after the target
 * is destroyed.
 */
using UnityEngine;

public class PositionOfAlbert : MonoBehaviour
{
    [Header("This script lets you reference Albert or other tags even through unity events.")]
    public string targetTag = "albert";
    private GameObject targetObject;

    [Header("Constraints")]
    public bool lockPositionX;
    public bool lockPositionY;
    public bool lockPositionZ;
    public bool lockRotationX;
    public bool lockRotationY;
    public bool lockRotationZ;
    private Vector3 originalPosition;
    private Vector3 originalRotation;

    void Start()
    {
        originalPosition = transform.position;
        originalRotation = transform.eulerAngles;
    }

    void FixedUpdate()
    {
        if (targetObject == null)
        {
            GameObject[] objectsWithTag = GameObject.FindGameObjectsWithTag(targetTag);
            if (objectsWithTag.Length > 0)
            {
                targetObject = objectsWithTag[0];
            }
        }

        if (targetObject != null)
        {
            Vector3 targetPosition = targetObject.transform.position;
            Vector3 targetRotation = targetObject.transform.eulerAngles;

            if (lockPositionX) targetPosition.x = originalPosition.x;
            if (lockPositionY) targetPosition.y = originalPosition.y;
            if (lockPositionZ) targetPosition.z = originalPosition.z;

            // Locks apply to Euler angles: with lockRotationX and lockRotationY set, only the
            // target's Z angle is taken, and the other two keep their starting values.
            if (lockRotationX) targetRotation.x = originalRotation.x;
            if (lockRotationY) targetRotation.y = originalRotation.y;
            if (lockRotationZ) targetRotation.z = originalRotation.z;

            transform.position = targetPosition;
            transform.rotation = Quaternion.Euler(targetRotation);
        }
    }
}
