/*
 * Rigidbody-based rig that caches its Rigidbody, Collider and eye controller in Initialize. It
 * forwards each collision enter and exit to listener components below it and to relay components
 * above it. On respawn it stops the body and places it at the spawn point, keeping only the spawn
 * yaw.
 */
using GALVOTIA.Physic;
using UnityEngine;


namespace GALVOTIA.Agent {
    [RequireComponent(typeof(Rigidbody))]
    public class AgentRigSimple : AgentRig {
        public Rigidbody Rb { get; private set; }
        public Collider Collider { get; private set; }
        [field: SerializeField]
        public float MinBlinkTime { get; private set; } = 1f;
        [field: SerializeField]
        public float MaxBlinkTime { get; private set; } = 5f;

        private void OnCollisionEnter(Collision other) {
            // Listeners are queried on every contact, so components added at runtime are included;
            // both lookups also return matching components on this GameObject itself.
            foreach (IChildCollisionListener childCollisionListener in GetComponentsInChildren<IChildCollisionListener>()) {
                childCollisionListener.OnParentCollisionEnter(other);
            }

            foreach (ICollisionRelayAncestor collisionRelayAncestor in GetComponentsInParent<ICollisionRelayAncestor>()) {
                collisionRelayAncestor.OnChildCollisionEnter(other);
            }
        }

        private void OnCollisionExit(Collision other) {
            foreach (IChildCollisionListener childCollisionListener in GetComponentsInChildren<IChildCollisionListener>()) {
                childCollisionListener.OnParentCollisionExit(other);
            }

            foreach (ICollisionRelayAncestor collisionRelayAncestor in GetComponentsInParent<ICollisionRelayAncestor>()) {
                collisionRelayAncestor.OnChildCollisionExit(other);
            }
        }

        public override void Initialize() {
            // Each reference is fetched only while unset, so calling Initialize again keeps
            // existing references.
            if (!Rb) {
                Rb = GetComponent<Rigidbody>();
            }

            if (!Collider) {
                Collider = GetComponent<Collider>();
            }

            if (!Eyes) {
                Eyes = GetComponentInChildren<GALVOTIAAgentBodyEyeController>();
            }

            Initialized = true;
        }


        public override void OnAgentKilled() {
        }

        public override void ResetRig(AgentSpawnData spawnData) {
            // Velocities are left alone on a kinematic body, which is driven by its transform
            // rather than by physics.
            if (Rb && !Rb.isKinematic) {
                Rb.linearVelocity = Vector3.zero;
                Rb.angularVelocity = Vector3.zero;
            }

            transform.position = spawnData.SpawnPosition;
            // Pitch and roll are dropped, so the agent stays upright; e.g. a spawn rotation of
            // (30, 90, 10) becomes a plain 90° turn about Y.
            transform.rotation = Quaternion.Euler(0f, spawnData.SpawnRotation.y, 0f);
            isGrounded = false;
        }
    }
}
