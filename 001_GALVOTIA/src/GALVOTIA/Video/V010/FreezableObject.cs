/*
 * Makes a physics object freezable in place. Freezing switches on an overlay copy of the object's
 * mesh, makes its rigidbody kinematic, shows a coloured lock marker and a force-field child, and
 * records which agent did it. Awake builds the overlay, force field and lock from prefabs held by
 * the enclosing HideAndSeekRoom, so that room must sit above the object in the hierarchy before
 * Freeze or Unfreeze is called. Unfreeze reverses these steps, and OnReset sends room resets
 * through it. Each state change is reported through OnFrozenChanged with the freezing agent, or
 * with null on unfreeze.
 */
using GALVOTIA.Physic;
using GALVOTIA.Scene;
using UnityEngine;

namespace GALVOTIA.Video.V010
{
    public class FreezableObject : MonoBehaviour, GALVOTIA.Scene.IResettable, IInteractable
    {
        [SerializeField]
        private Color agentLockColor = Color.white;
                [SerializeField]
        private Color defaultLockColor = Color.black;

        public GALVOTIAAgentController LastAgentToFreeze { get; private set; }
        public bool IsFrozen { get; private set; }

        private HideAndSeekRoom room;
        private Rigidbody rb;
        private MeshRenderer frozenMesh;
        private MeshRenderer lockMesh;
        private GameObject lockObject;
        private GameObject forceFieldObject;
        [SerializeField]
        private Color kaiLockColor;

        public event FrozenChangedHandler OnFrozenChanged;
        public delegate void FrozenChangedHandler(bool frozen, GALVOTIAAgentController agent);

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
            room = GetComponentInParent<HideAndSeekRoom>();

            // The guard lets InitializeFrozenMesh be called before Awake without building a second
            // overlay and lock.
            if (!frozenMesh) InitializeFrozenMesh();

            if (!rb)
            {
                Debug.LogError("FreezableObject requires a rigidbody!");
            }
        }

        public void Freeze(GALVOTIAAgentController agent)
        {
            // Stored before the colour choice below, which reads it; FreezeAbility also reads it
            // to decide who may change the object later.
            LastAgentToFreeze = agent;


            // view
            frozenMesh.enabled = true;

            // physics
            rb.isKinematic = true;

            // Lock
            lockObject.SetActive(true);
            // Kai's lock takes Kai's own agent colour; every other agent's lock, and a replayed
            // freeze whose agent is gone, uses agentLockColor.
            lockMesh.material.SetColor("BaseColor", LastAgentToFreeze != null && LastAgentToFreeze.AgentInfo.AgentName == "Kai" ? (Color)LastAgentToFreeze.AgentInfo.AgentColor : agentLockColor);

            // Effect
            forceFieldObject.SetActive(true);

            // The flag is set only after the visual and physics changes, so OnFrozenChanged
            // handlers see the finished frozen state.
            IsFrozen = true;
            OnFrozenChanged?.Invoke(IsFrozen, agent);
        }

        public void Unfreeze()
        {
            LastAgentToFreeze = null;

            // view
            frozenMesh.enabled = false;

            // physics
            rb.isKinematic = false;

            // Lock
            lockObject.SetActive(false);

            IsFrozen = false;

            if (forceFieldObject)
            {
                forceFieldObject.SetActive(false);
            }
            // Listeners get a null agent here, while Freeze passes the freezing agent.
            OnFrozenChanged?.Invoke(IsFrozen, null);
        }

        public void InitializeFrozenMesh()
        {
            // mesh
            var m = Instantiate(room.frozenMeshPrefab, transform);
            var fm = m.GetComponent<MeshFilter>();

            frozenMesh = m.GetComponent<MeshRenderer>();

            // The frozen-mesh prefab needs at least one child, because its first child becomes the
            // force-field effect; that effect starts hidden.
            forceFieldObject = frozenMesh.gameObject.transform.GetChild(0).gameObject;
            forceFieldObject.SetActive(false);

            // Gives the overlay this object's own mesh, so the frozen look matches its shape.
            fm.mesh = GetComponent<MeshFilter>().mesh;

            // Lock
            lockObject = Instantiate(room.lockSpritePrefab, transform.position + transform.parent.TransformDirection((Vector3.up * 1.25f)), Quaternion.identity, transform);
            // The lock above was placed 1.25 units along the parent's up direction from this
            // object and parented to it, so it moves with the object; that placement needs a
            // parent transform.
            lockMesh = lockObject.GetComponent<MeshRenderer>();
            lockMesh.material.SetColor("BaseColor", defaultLockColor);

            // When the lock carries a ProjectShadow, that shadow is given this object's transform
            // to follow.
            if (lockObject.TryGetComponent(out ProjectShadow projectShadow))
            {
                projectShadow.AssignFollowObject(this.transform);
            }

            // The lock starts hidden with the default colour; Freeze shows it and recolours it.
            lockObject.SetActive(false);
        }

        public void OnReset()
        {
            Unfreeze();
        }

        /// <summary>
        /// Interaction does nothing here; freezing comes from FreezeAbility acting on a grabbed
        /// object.
        /// </summary>
        public void OnInteracted(GALVOTIAAgentController agent)
        {

        }

        public void OnReleased()
        {
        }
    }
}
