/*
 * When something collides with this object, the agent controller above the touched object is
 * killed, if there is one.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace GALVOTIA.Video.V014{
	public class Mine : MonoBehaviour {
		private void OnCollisionEnter(Collision collision)
		{
			if(collision.gameObject.GetComponentInParent<GALVOTIAAgentController>())
			{
			collision.gameObject.GetComponentInParent<GALVOTIAAgentController>().KillAgent();
			}
		}
	}
}
