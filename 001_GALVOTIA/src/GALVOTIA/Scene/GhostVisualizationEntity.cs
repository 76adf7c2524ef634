using Drawing;
using Unity.MLAgents.Sensors;
using UnityEngine;
using UnityEngine.Serialization;

namespace GALVOTIA.Scene
{
    // Attach Logic & Reference GO Parts onto this GhostVisualization Prototype
    // This will then provide a way to then Instantiate the correct version (which one done to a GhostVisual Inst Mng)
    public class GhostVisualizationEntity : MonoBehaviour
    {
        // given these values on init
        public int InstanceID { get; private set; }
        
        // also given on spawn/instantiate
        public Collider[] AllColliders;
        /// <summary>
        /// Sensors are not filled in by PreparePrototype, so they are set elsewhere.
        /// </summary>
        public RayPerceptionSensor[] AllSensors;
        
        private bool prepared;
        private bool d_Selected;
        
        
        
        /// <summary>
        /// Unity calls the gizmo callbacks only in the editor, so the highlight colour only tracks
        /// selection there.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            d_Selected = true;
        }

        private void OnDrawGizmos()
        {
            d_Selected = false;
        }

        private void FixedUpdate()
        {
            // Unprepared entities, such as the prototypes themselves, draw no label.
            if (!prepared)
                return;
            
            var color = d_Selected ? Color.magenta : Color.white;
            if (gameObject.activeInHierarchy)
            {
                string instanceID = prepared ? $"{InstanceID}" : "N/A"; 
                Draw.DashedLine(transform.position, transform.position + Vector3.up * 1.9f, 0.25f, 0.25f, color);
                Draw.Label2D(transform.position + Vector3.up * 2f, $"{instanceID}" ?? "", color);
            }
        }

        /// <summary>
        /// Stores the instance ID, caches the colliders and leaves the object inactive until the
        /// controller enables it.
        /// </summary>
        public void PreparePrototype(int instanceID)
        {
            InstanceID = instanceID;
            // Colliders are captured once, so ones added later are not ignored by other instances.
            // Inactive ones count too: a copy of a prototype disabled on start is itself inactive.
            AllColliders = GetComponentsInChildren<Collider>(true);
            gameObject.SetActive(false);
            prepared = true;
        }

        /// <summary>
        /// True when both belong to the same ghost instance.
        /// </summary>
        public bool CompareInstance(int otherInstanceID)
        {
            if (otherInstanceID == InstanceID)
                return true;
            
            return false;
        }
        
        public bool CompareInstance(GhostVisualizationEntity otherEntity)
        {
            if (otherEntity.InstanceID == InstanceID)
                return true;
            
            return false;
        }
        
    }
}
