using GALVOTIA;
using Drawing;
using UnityEngine;

namespace GALVOTIA.Video.V009
{
    /// <summary>
    /// Each frame, casts straight down onto the Ground layer and moves the canvas to the object
    /// that was hit.
    /// </summary>
    public class ProjectDecalOntoFloor : MonoBehaviour
    {
        [SerializeField] private Canvas canvas;

        private void Update()
        {
            if (Physics.Raycast(transform.position, Vector3.down, out var hit, 1000f, LayerMask.GetMask("Ground")))
            {
                Draw.ingame.Line(transform.position, hit.transform.position);
                // Uses the hit object's position rather than the hit point, so the canvas snaps to
                // that object's origin.
                canvas.transform.position = hit.transform.position;
            }
        }
    }
}
