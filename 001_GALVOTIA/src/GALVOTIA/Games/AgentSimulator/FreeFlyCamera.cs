/*
 * Flies the object like a free camera: input axes move it along its own right and forward, E and Q
 * move it up and down, and holding the right mouse button turns it.
 */
using UnityEngine;

namespace GALVOTIA.Games.AgentSimulator
{
    public class FreeFlyCamera : MonoBehaviour
    {
        public float moveSpeed = 10f;
        public float lookSpeed = 2f;

        private float yaw;
        private float pitch;

        void Update()
        {
            float moveX = Input.GetAxis("Horizontal");
            float moveZ = Input.GetAxis("Vertical");
            float moveY = 0f;
            if (Input.GetKey(KeyCode.E))
                moveY = 1f;
            if (Input.GetKey(KeyCode.Q))
                moveY = -1f;

            Vector3 move = (transform.right * moveX) + (transform.forward * moveZ) + (transform.up * moveY);
            transform.position += move * moveSpeed * Time.deltaTime;

            if (Input.GetMouseButton(1)) // Right mouse button
            {
                yaw += Input.GetAxis("Mouse X") * lookSpeed;
                pitch -= Input.GetAxis("Mouse Y") * lookSpeed;
                transform.rotation = Quaternion.Euler(pitch, yaw, 0f);
            }
        }
    }
}
