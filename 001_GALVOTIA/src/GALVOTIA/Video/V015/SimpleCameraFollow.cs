using System.Collections.Generic;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Scene;
using DG.Tweening;
using UnityEngine;

namespace GALVOTIA.Video.V015
{
    /// <summary>
    /// Camera of the red light, green light room: slides along x with the leading agent (kept
    /// offsetX from it, between minX and maxX) and holds still while an agent is held on the
    /// finish line or once the game is over; the end sequence moves, turns and zooms it.
    /// </summary>
    public class SimpleCameraFollow : MonoBehaviour
    {
        [SerializeField] private v015RoomController room;
        [SerializeField] private float offsetX;
        [SerializeField] private float minX = float.MinValue;
        [SerializeField] private float maxX = float.MaxValue;
        [SerializeField] private float followSpeed = 5f;

        /// <summary>
        /// Rotation the end sequence turns back to after the finale.
        /// </summary>
        public Quaternion startingEndRot { get; set; }

        /// <summary>
        /// Set when the round ends; the camera then stops following.
        /// </summary>
        public bool gameOver { get; set; }

        private Camera cam;

        private void Awake()
        {
            cam = GetComponent<Camera>();
            startingEndRot = transform.rotation;
        }

        private void LateUpdate()
        {
            if (gameOver || room == null || room.agentFinished) return;

            GALVOTIAAgentController lead = room.GetAgentInLead();
            if (lead == null) return;

            float targetX = Mathf.Clamp(LeadX(lead) + offsetX, minX, maxX);
            Vector3 p = transform.position;
            transform.position = new Vector3(Mathf.Lerp(p.x, targetX, Mathf.Clamp01(followSpeed * Time.deltaTime)), p.y, p.z);
        }

        private static float LeadX(GALVOTIAAgentController agent)
        {
            return agent.Rig is AgentRigHumanoid humanoid ? humanoid.GetMainLimbs()[0].transform.position.x : agent.Rig.transform.position.x;
        }

        /// <summary>
        /// Slides to maxX over the given seconds.
        /// </summary>
        public void MoveToMaxPosition(float time)
        {
            Vector3 p = transform.position;
            transform.DOMove(new Vector3(maxX, p.y, p.z), time);
        }

        /// <summary>
        /// Turns, over one second, to look at the mean rig position of the given agents.
        /// </summary>
        public void RotateTowardCenterOfAgents(IReadOnlyList<GALVOTIAAgentController> agents)
        {
            Vector3 sum = Vector3.zero;
            int count = 0;
            foreach (var agent in agents)
            {
                if (agent == null || agent.Rig == null) continue;
                sum += agent.Rig is AgentRigHumanoid humanoid ? humanoid.MainTransform.position : agent.Rig.transform.position;
                count++;
            }

            if (count == 0) return;
            Vector3 toCenter = sum / count - transform.position;
            if (toCenter == Vector3.zero) return;
            transform.DORotateQuaternion(Quaternion.LookRotation(toCenter), 1f);
        }

        /// <summary>
        /// Eases the camera's field of view to fov over the given seconds.
        /// </summary>
        public void LerpCameraFOV(float fov, float time)
        {
            if (!cam) return;
            DOTween.To(() => cam.fieldOfView, v => cam.fieldOfView = v, fov, time);
        }
    }
}
