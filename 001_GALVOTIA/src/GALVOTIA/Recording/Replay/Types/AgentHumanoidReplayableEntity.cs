/*
 * Records and replays a humanoid agent rig limb by limb, and takes a frame on every recording
 * step. Each frame holds the active state and, for each limb, an ID with position and rotation as
 * integer arrays that ApplyFrame divides by 10000 to get world values. During replay every limb's
 * rigidbody is made kinematic and gravity-free so physics does not override the written
 * transforms. Stopping replay turns both back on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static GALVOTIA.Agent.Humanoid.AgentRigHumanoid;
using GALVOTIA.Agent.Humanoid;

namespace GALVOTIA.Recording.Replay.Types
{
    public class AgentHumanoidReplayableEntity : ReplayableEntity
    {
        private GALVOTIAAgentController agent;
        private AgentRigHumanoid rig;

        /// <summary>
        /// Integer form of one limb pose: Position holds x, y, z and Rotation holds x, y, z, w,
        /// each read back as value / 10000. For example, Position {12345, 0, -5000} is applied as
        /// (1.2345, 0, -0.5).
        /// </summary>
        [Serializable]
        public class LimbTransformSurrogate
        {
            public string LimbID;
            public int[] Position;
            public int[] Rotation;
        }

        /// <summary>
        /// Needs an agent controller on this object whose rig is an AgentRigHumanoid. Any other rig
        /// leaves rig null, and later rig calls fail.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            agent = GetComponent<GALVOTIAAgentController>();
            rig = agent.Rig as AgentRigHumanoid;
        }

        // Inner class for serialization.
        [Serializable]
        public class AgentHumanoidFrame : Frame
        {
            public List<LimbTransformSurrogate> LimbTransforms = new List<LimbTransformSurrogate>();
            public bool IsActive;
            // Store any serialization issues encountered during construction.
            public List<string> ConstructionIssues = new List<string>();

            /// <summary>
            /// Checks each source entry in order (null entry, missing ID, position length, rotation
            /// length) and records only the first failure, leaving that entry out of the frame.
            /// Valid arrays are cloned, so later changes to the rig's arrays cannot alter a
            /// recorded frame. ConstructionIssues is a public field and is saved with the frame.
            /// </summary>
            public AgentHumanoidFrame(AgentRigHumanoid.LimbTransformData transformData, bool isActive)
            {
                foreach (var surrogate in transformData.LimbTransforms)
                {
                    if (surrogate == null)
                    {
                        ConstructionIssues.Add("Null LimbTransformSurrogate in LimbTransforms list.");
                    }
                    else if (string.IsNullOrEmpty(surrogate.LimbID))
                    {
                        ConstructionIssues.Add("LimbID is null or empty for a surrogate.");
                    }
                    else if (surrogate.Position == null || surrogate.Position.Length != 3)
                    {
                        ConstructionIssues.Add($"Position is invalid for limb with ID {surrogate.LimbID}.");
                    }
                    else if (surrogate.Rotation == null || surrogate.Rotation.Length != 4)
                    {
                        ConstructionIssues.Add($"Rotation is invalid for limb with ID {surrogate.LimbID}.");
                    }
                    else
                    {
                        LimbTransforms.Add(new LimbTransformSurrogate
                        {
                            LimbID = surrogate.LimbID,
                            Position = (int[])surrogate.Position.Clone(),
                            Rotation = (int[])surrogate.Rotation.Clone()
                        });
                    }
                }
                IsActive = isActive;
            }
        }

        public override Type GetFrameType()
        {
            return typeof(AgentHumanoidFrame);
        }

        protected override Frame CreateFrame()
        {
            return new AgentHumanoidFrame(rig.GetLimbTransforms(), gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Unlike the other entity types, this one takes a frame even when nothing moved.
        /// </summary>
        protected override bool ShouldRecordFrame(Frame _currentFrame)
        {
            return true;
        }

        protected override void ApplyFrame(Frame f)
        {
            var frame = f as AgentHumanoidFrame;
            if (frame == null) return;
            Debug.Log(frame.LimbTransforms.Count);
            // The active state is applied before the limbs. Limbs are looked up by ID and placed
            // in world space, and the divisions by 10000 undo the integer scaling.
            gameObject.SetActive(frame.IsActive);

            foreach (var limbTransformSurrogate in frame.LimbTransforms)
            {
                var limbTransform = rig.GetLimbByLimbId(limbTransformSurrogate.LimbID);

                var position = limbTransformSurrogate.Position;
                var rotation = limbTransformSurrogate.Rotation;

                limbTransform.transform.position = new Vector3((float)position[0] / 10000, (float)position[1] / 10000, (float)position[2] / 10000);
                limbTransform.transform.rotation = new Quaternion((float)rotation[0] / 10000, (float)rotation[1] / 10000, (float)rotation[2] / 10000, (float)rotation[3] / 10000);
            }

            _lastFrame = frame;
        }

        public override void StartReplay()
        {
            base.StartReplay();
            // turn off actor's rigidbody and possibly gravity
            foreach (var limb in rig.Limbs)
            {
                var rb = limb.GetComponent<Rigidbody>();
                rb.isKinematic = true;
                rb.useGravity = false;
            }
        }

        public override void StopReplay()
        {
            base.StopReplay();
            // !rig is true for a null or destroyed rig, which covers a call made before
            // Initialize. Null limbs are skipped as well.
            if (!rig) return;

            // turn on actor's rigidbody and possibly gravity
            foreach (var limb in rig.Limbs)
            {
                if (limb == null) continue;

                var rb = limb.GetComponent<Rigidbody>();
                rb.isKinematic = false;
                // Gravity is switched on whatever its setting was before replay.
                rb.useGravity = true;
            }
        }
    }
}
