/*
 * Each LateUpdate, rotates this object to look along the active Cinemachine virtual camera's view,
 * skipping frames when the active camera is of another type.
 */
using Cinemachine;
using UnityEngine;

public class BillboardUI : MonoBehaviour
{
    private Camera mainCamera;
    private CinemachineBrain cinemachineBrain;

    void Start()
    {
        mainCamera = Camera.main;
        cinemachineBrain = FindObjectOfType<CinemachineBrain>();
    }

    void LateUpdate()
    {
        CinemachineVirtualCamera vcam = cinemachineBrain.ActiveVirtualCamera as CinemachineVirtualCamera;

        if (vcam == null)
        {
            return;
        }
        
        // Pointing forward away from the camera keeps the UI's front facing the viewer.
        Vector3 directionToCamera = transform.position - vcam.transform.position;
        Quaternion lookRotation = Quaternion.LookRotation(directionToCamera, Vector3.up);
    
        transform.rotation = lookRotation;
    }
}
