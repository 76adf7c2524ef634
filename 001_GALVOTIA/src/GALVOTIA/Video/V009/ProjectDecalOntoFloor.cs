using GALVOTIA;
using Drawing;
using UnityEngine;

namespace GALVOTIA.Video.V009
{
    /// <summary>
    /// Each frame, casts straight down onto the Ground layer and moves the canvas to the point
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
                canvas.transform.position = hit.point;
            }
        }
    }
}
