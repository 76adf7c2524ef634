using Unity.MLAgents.Sensors;
using UnityEngine;

namespace GALVOTIA.Utils.Observations
{
    /// <summary>
    /// Spreads a scalar or a direction over several observations, so a policy sees where a value
    /// lies in its range instead of one raw number.
    /// </summary>
    public static class ObservationUtils
    {
        /// <summary>
        /// Adds count values: the value is mapped onto [0, 1] between min and max (clamped) and
        /// shared between count evenly spaced slots, each slot giving 1 at its centre and falling
        /// to 0 one slot away. With count 1 the single value is the mapped position itself.
        /// </summary>
        public static void PositionalEmbedding(VectorSensor sensor, float value, float min, float max, int count = 1)
        {
            float t = Mathf.Approximately(max, min) ? 0f : Mathf.Clamp01((value - min) / (max - min));
            if (count <= 1)
            {
                sensor.AddObservation(t);
                return;
            }

            for (int i = 0; i < count; i++)
            {
                float centre = (float)i / (count - 1);
                sensor.AddObservation(Mathf.Max(0f, 1f - Mathf.Abs(t - centre) * (count - 1)));
            }
        }

        /// <summary>
        /// Adds count + 1 values: the signed angle of offset around up, measured from forward and
        /// embedded over [-maxAngle, maxAngle] in count slots, then the offset's length over
        /// maxDistance (clamped to [0, 1]). The offset is drawn from origin for debugging.
        /// </summary>
        public static void RotationalEmbedding(VectorSensor sensor, Vector3 forward, Vector3 up, Vector3 offset, int count, float maxAngle, float maxDistance, Vector3 origin)
        {
            Vector3 flatForward = Vector3.ProjectOnPlane(forward, up);
            Vector3 flatOffset  = Vector3.ProjectOnPlane(offset, up);
            float   angle       = flatOffset == Vector3.zero ? 0f : Vector3.Angle(flatForward, flatOffset);
            // Angle is unsigned; the side of the offset around up gives the sign (left negative).
            if (Vector3.Dot(Vector3.Cross(flatForward, flatOffset), up) < 0f) angle = -angle;

            PositionalEmbedding(sensor, angle, -maxAngle, maxAngle, count);
            sensor.AddObservation(maxDistance > 0f ? Mathf.Clamp01(offset.magnitude / maxDistance) : 0f);

            Drawing.Draw.Line(origin, origin + offset, Color.yellow);
        }
    }
}
