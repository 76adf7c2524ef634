/*
 * Records and replays the pose of an agent's rig root and its active state, storing a frame only
 * when one of them changes. Position and rotation are kept as integers scaled by 10000 and
 * truncated toward zero. The Position and Rotation properties decode them for both the change
 * check and replay. During replay the rig's rigidbody is kinematic and ignores gravity, and
 * stopping replay restores both.
 */
using System;
using UnityEngine;

namespace GALVOTIA.Recording.Replay.Types
{
    public class AgentSimpleReplayableEntity : ReplayableEntity
    {
        private GALVOTIAAgentController agent;

        public override void Initialize()
        {
            base.Initialize();
            agent = GetComponent<GALVOTIAAgentController>();
        }

        // Inner class for serialization.
        [Serializable]
        public class AgentSimpleFrame : Frame
        {
            public int[] PositionScaled;
            public int[] RotationScaled;
            public bool IsActive;

            /// <summary>
            /// Example: x = 1.23456 becomes 12345 and reads back as 1.2345. Components beyond about
            /// ±214748 do not fit in an int.
            /// </summary>
            public AgentSimpleFrame(Vector3 position, Quaternion rotation, bool isActive)
            {
                PositionScaled = new int[3];
                PositionScaled[0] = (int)(position.x * 10000);
                PositionScaled[1] = (int)(position.y * 10000);
                PositionScaled[2] = (int)(position.z * 10000);

                RotationScaled = new int[4];
                RotationScaled[0] = (int)(rotation.x * 10000);
                RotationScaled[1] = (int)(rotation.y * 10000);
                RotationScaled[2] = (int)(rotation.z * 10000);
                RotationScaled[3] = (int)(rotation.w * 10000);

                IsActive = isActive;
            }

            public Vector3 Position => new Vector3(PositionScaled[0] / 10000f, PositionScaled[1] / 10000f, PositionScaled[2] / 10000f);
            public Quaternion Rotation => new Quaternion(RotationScaled[0] / 10000f, RotationScaled[1] / 10000f, RotationScaled[2] / 10000f, RotationScaled[3] / 10000f);
        }

        public override Type GetFrameType()
        {
            return typeof(AgentSimpleFrame);
        }

        protected override Frame CreateFrame()
        {
            return new AgentSimpleFrame(agent.Rig.transform.position, agent.Rig.transform.rotation, gameObject.activeInHierarchy);
        }

        protected override bool ShouldRecordFrame(Frame _currentFrame)
        {
            var currentFrame = (AgentSimpleFrame)_currentFrame;
            var lastFrame = (AgentSimpleFrame)_lastFrame;
            // The first frame after a reset is always kept.
            if (lastFrame == null) return true;

            // Decoded values are compared, so changes smaller than the 0.0001 step, or within
            // Unity's approximate equality for vectors and quaternions, do not add a frame.
            bool isDifferent = lastFrame.IsActive != currentFrame.IsActive ||
                               lastFrame.Position != currentFrame.Position ||
                               lastFrame.Rotation != currentFrame.Rotation;
            return isDifferent;
        }

        protected override void ApplyFrame(Frame f)
        {
            var frame = f as AgentSimpleFrame;
            if (frame == null) return;

            gameObject.SetActive(frame.IsActive);

            // Moves the rig's transform, not this component's, which matches what CreateFrame
            // reads.
            agent.Rig.transform.position = frame.Position;
            agent.Rig.transform.rotation = frame.Rotation;

            _lastFrame = frame;
        }

        public override void StartReplay()
        {
            base.StartReplay();
            var rb = agent.Rig.GetComponent<Rigidbody>();
            rb.isKinematic = true;
            rb.useGravity = false;
        }

        public override void StopReplay()
        {
            base.StopReplay();
            // StopReplay can run before Initialize has set agent, for example from StartRecording.
            if (!agent) return;
            var rb = agent.Rig.GetComponent<Rigidbody>();
            rb.isKinematic = false;
            rb.useGravity = true;
        }
    }
}
