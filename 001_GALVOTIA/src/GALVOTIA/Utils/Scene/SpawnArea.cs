using UnityEngine;

namespace GALVOTIA.Utils.Scene
{
    /// <summary>
    /// A flat rectangular area agents can spawn in: the unit square of this object's local XZ
    /// plane, scaled, rotated and placed by its transform. A new area made by SpawnChooser has a
    /// local scale of (1, 0.2, 1), so it covers 1 by 1 around its position.
    /// </summary>
    public class SpawnArea : MonoBehaviour
    {
        /// <summary>
        /// A random point of the area, at the height of its centre plane. Example: an area at
        /// (10, 0, 0) scaled (4, 0.2, 2) gives x in [8, 12], y 0 and z in [-1, 1].
        /// </summary>
        public Vector3 GetRandomPosition()
        {
            var localPoint = new Vector3(Random.Range(-0.5f, 0.5f), 0f, Random.Range(-0.5f, 0.5f));
            return transform.TransformPoint(localPoint);
        }
    }
}
