/*
 * Pushes the Rigidbody it belongs to in the direction opposite its local forceDirection, and draws
 * that direction as a red gizmo arrow. The Rigidbody is found on this object or a parent, in Awake
 * or on first activation.
 */
using Drawing;
using UnityEngine;

namespace GALVOTIA.Video.V014
{
    public class ThrusterEntity : MonoBehaviourGizmos
    {
        [SerializeField] private Vector3 forceDirection;

        private Rigidbody rb;

        private void Awake()
        {
            if (rb == null)
                rb = this.GetComponent<Rigidbody>();
            if (rb == null)
                rb = this.GetComponentInParent<Rigidbody>();
        }

        public override void DrawGizmos()
        {
            // Normalized so the arrow is one unit long whatever the length of forceDirection.
            var localDirection = forceDirection.normalized;


            Draw.Arrow(this.transform.position,
                this.transform.position + this.transform.TransformDirection(localDirection),
                color: Color.red);
        }

        public void Activate(float force)
        {
            // Covers Activate being called before Awake has found the body.
            if (rb == null)
                rb = this.GetComponentInParent<Rigidbody>();

            // Because the direction is normalized, only the force argument sets the strength; a
            // zero forceDirection gives no force.
            var localDirection = forceDirection.normalized;

            // negate because we want the force on the opposite direction to where the thruster is pointing
            rb.AddForce(-this.transform.TransformDirection(localDirection) * force);
        }
    }
}
