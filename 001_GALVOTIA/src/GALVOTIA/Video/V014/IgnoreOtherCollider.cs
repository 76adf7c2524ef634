/*
 * Turns off physics contact between this object's collider and one assigned collider, once, at
 * Awake.
 */
using UnityEngine;

namespace GALVOTIA.Video.V014{
	[AddComponentMenu("GALVOTIA/Physics/Ignore Other Collider")]
	public class IgnoreOtherCollider : MonoBehaviour {

		public Collider other;

		void Awake () {
			Physics.IgnoreCollision (GetComponent<Collider>(), other, true);
		}

	}

}
