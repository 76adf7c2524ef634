/*
 * Keeps a Cinemachine virtual camera on whichever agent the parent HurdlesRoomController reports
 * as leading, polling it every frame.
 */
using Cinemachine;
using UnityEngine;

namespace GALVOTIA.Video.V011
{
    public class FollowLeadAgent : MonoBehaviour
    {
        [SerializeField] private GALVOTIAAgentController _leadAgent;
        private CinemachineVirtualCamera _virtualCamera;
        private HurdlesRoomController _hurdlesRoomController;

        // Start is called before the first frame update
        void Start()
        {
            _virtualCamera = GetComponent<CinemachineVirtualCamera>();
            _hurdlesRoomController = GetComponentInParent<HurdlesRoomController>();
            // Only the leader is recorded here; Follow and LookAt are first set when Update sees
            // the leader change.
            _leadAgent = _hurdlesRoomController.GetAgentInLead();
        }

        // Update is called once per frame
        void Update()
        {
            if (_leadAgent != _hurdlesRoomController.GetAgentInLead())
            {
                ChangeFollowTarget();
            }
        }

        /// <summary>
        /// Follow and LookAt both take the new leader's transform.
        /// </summary>
        private void ChangeFollowTarget()
        {
            _leadAgent = _hurdlesRoomController.GetAgentInLead();
            var leadTransform = _leadAgent.gameObject.transform;
            _virtualCamera.Follow = leadTransform;
            _virtualCamera.LookAt = leadTransform;
        }
    }
}
