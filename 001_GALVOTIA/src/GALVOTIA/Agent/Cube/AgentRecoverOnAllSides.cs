/*
 * Watches a cube agent's tilt and ground contacts each physics step, and when it has lain tipped
 * on the ground long enough, tweens its rigidbody back upright. Contacts arrive through the parent
 * collision callbacks and are kept as a list of distinct objects, and the ground check looks for
 * any of them tagged "ground". While the agent is tipped on the ground, the collider's dynamic
 * friction is set to a fixed value, and it is restored otherwise. Initialize must find an
 * AgentRigSimple, or the module stays inert.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using GALVOTIA.Agent;
using GALVOTIA.Modules;
using GALVOTIA.Physic;
using GALVOTIA.Scene;

namespace GALVOTIA.Agent.Cube
{
    /// <summary>
    /// Allows a "cube" agent to roll over if it gets knocked on it's side
    /// The cube model is centered at transform.position + (0, scale/2, 0) and therefore it should have a pivot at [0.5, 0, 0.5]
    /// </summary>
    [AddComponentMenu("GALVOTIA/Modules/Agent/Recover On All Sides")]
    public class AgentRecoverOnAllSides : Module, IResettable, IChildCollisionListener
    {
        /// <summary>
        /// Compared with one minus the cosine of the tilt from world up; 0.1 accepts tilts under
        /// about 26 degrees, where the cosine stays above 0.9.
        /// </summary>
        [SerializeField, Range(0f,1f)] private float uprightTolerance = 0.1f;
        /// <summary>
        /// Seconds the agent must have been tipped and grounded without a break before an
        /// uprighting starts.
        /// </summary>
        [SerializeField] private float timeUntilCountedAsStuck = 1f;

        public bool Uprighting { get; private set; }

        private float timeLastUpright;
        private float timeLastAirborne;
        private float initialFriction;
        private Collider collider;
        private AgentRigSimple simpleRig;

        private bool initialized;

        protected override ModuleType GetModuleType() => ModuleType.Agent;

        protected override void Initialize()
        {
            // Returning here leaves initialized false, so FixedUpdate does nothing and
            // IsTippedOver reports false.
            if (Agent.Rig is not AgentRigSimple)
            {
                Debug.LogError("This module only works with an AgentRigSimple");
                return;
            }
            simpleRig = Agent.Rig as AgentRigSimple;
            base.Initialize();

            collider = simpleRig.Collider;
            // Kept so the friction can be restored once the agent is upright or airborne again.
            initialFriction = collider.material.dynamicFriction;
            
            initialized = true;
        }

        private void FixedUpdate()
        {
            if (!initialized) return;
            
            var upright = IsUpright();
            var touchingGround = CheckIfTouchingGround();

            if (upright)
            {
                timeLastUpright = Time.time;
            }

            if (!touchingGround)
            {
                timeLastAirborne = Time.time;
            }

            // If we're already uprighting don't bother assessing more
            if (Uprighting) return;
            
            // Both timestamps are refreshed on every step the agent is upright or airborne, so the
            // gaps measure an unbroken spell tipped and grounded; with the default 1 s, a cube
            // resting on its side rolls back one second after it landed there.
            if (!upright && touchingGround && Time.time - timeLastUpright >= timeUntilCountedAsStuck &&
                Time.time - timeLastAirborne >= timeUntilCountedAsStuck)
            {
                MakeUpright();
            }

            // Not reached while an uprighting runs, so friction keeps the tipped value it was
            // given on the step the tween began.
            if (!upright && touchingGround)
            {
                collider.material.dynamicFriction = notUprightFriction;
            }
            else
            {
                collider.material.dynamicFriction = initialFriction;
            }
        }

        public void OnReset()
        {
            Uprighting = false;
            // Killing the tween drops its OnComplete callback, which is why Uprighting is cleared
            // here by hand.
            simpleRig.Rb.DOKill();
        }

        private bool IsUpright()
        {
            // If close enough to an "upright" angle, we are upright
                if (Mathf.Abs(Vector3.Dot(simpleRig.transform.up, Vector3.up) - 1) < uprightTolerance)
                    return true;
            return false;
        }

        public bool IsTippedOver()
        {
            if (!initialized)
                return false;
            if (!IsUpright() && CheckIfTouchingGround())
                return true;
            return false;
        }

        private bool CheckIfTouchingGround()
        {
            foreach (var gO in gameObjectsInContactWith)
            {
                if (gO.CompareTag("ground"))
                    return true;
            }

            return false;
        }

        private void MakeUpright()
        {
            Uprighting = true;

            var rb = simpleRig.Rb;
            // Turns the current orientation by the shortest rotation that points its up axis at
            // world up, leaving the rest of the orientation as it was.
            var rotation = Quaternion.FromToRotation(transform.up, Vector3.up);
            rotation *= transform.rotation;
            
            // One-second tween on the rigidbody; Uprighting blocks any new assessment until it
            // completes.
            rb.DORotate(rotation.eulerAngles, 1).OnComplete(() => { Uprighting = false; });
        }

        private List<GameObject> gameObjectsInContactWith = new List<GameObject>();
        private float notUprightFriction = 1;

        /// <summary>
        /// The contains check keeps each object once, so a single exit removes it even after
        /// several enters.
        /// </summary>
        public void OnParentCollisionEnter(Collision other)
        {
            if (!gameObjectsInContactWith.Contains(other.gameObject))
            {
                gameObjectsInContactWith.Add(other.gameObject);
            }
        }

        public void OnParentCollisionExit(Collision other)
        {
            if (gameObjectsInContactWith.Contains(other.gameObject))
            {
                gameObjectsInContactWith.Remove(other.gameObject);
            }
        }
    }
}
