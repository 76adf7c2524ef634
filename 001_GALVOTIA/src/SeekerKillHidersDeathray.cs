using System.Linq;
using GALVOTIA.Modules;
using UnityEngine;
using GALVOTIA.Scene;
using Drawing;

/// <summary>
/// Agent module with cone direction and in-cone checks that draw their cone for debugging.
/// </summary>
public class SeekerKillHidersDeathray : Module
{
    [SerializeField]
    private int rayCount = 20;
    [SerializeField]
    private float fieldOfVision = 45;

    [SerializeField]
    private bool debug;
    public bool active;
    private bool flag_cancelRaycasts = false;
    private GALVOTIAAgentController agent;

    protected override void Initialize()
    {
        base.Initialize();

    }
    private void FixedUpdate()
    {
        if(!active)
        {
            return; 
         }
        
    }
    /// <summary>
    /// Returns 10 rays spread evenly from -coneAngle to +coneAngle about local up; the full width
    /// is twice coneAngle.
    /// </summary>
    public Vector3[] GetConeDirections(float coneAngle = 45f)
    {
        Vector3[] directions = new Vector3[10]; // 10 rays in the cone
        Vector3 forward = transform.forward;

        // Calculate the angle step between each ray
        float angleStep = coneAngle * 2 / (10 - 1);

        for (int i = 0; i < 10; i++)
        {
            // Calculate the angle for this ray
            float angle = -coneAngle + angleStep * i;

            // Create a rotation based on the horizontal angle
            Quaternion rotation = Quaternion.Euler(0, angle, 0);

            // Apply the rotation to the forward direction
            directions[i] = rotation * forward;
        }

        return directions;
    }


    /// <summary>
    /// Here coneAngle is the full width, so a 90-degree cone accepts targets within 45 degrees of
    /// the axis.
    /// </summary>
    public static bool IsPositionInCone3D(Vector3 coneOrigin, Vector3 coneDirection, float coneAngle, Vector3 targetPosition)
    {
        // Step 1: Calculate the vector from the cone's origin to the target position
        Vector3 toTarget = targetPosition - coneOrigin;

        // If the target is at the same position as the cone's origin, it's in the cone
        if (toTarget == Vector3.zero)
        {
            return true;
        }

        // Normalize the vector to only consider direction
        toTarget.Normalize();

        // Step 2: Normalize the cone's direction
        Vector3 normalizedConeDirection = coneDirection.normalized;

        // Step 3: Calculate the angle between the cone's direction and the target direction
        float angleBetweenTarget = Mathf.Acos(Mathf.Clamp(Vector3.Dot(normalizedConeDirection, toTarget), -1f, 1f)) * Mathf.Rad2Deg;

        // Drawing happens on every call, whatever the result.
        DrawCone(coneOrigin, normalizedConeDirection, coneAngle);

        // Step 4: Check if the angle is within the cone's field of view (converted to degrees)
        return angleBetweenTarget <= coneAngle * 0.5f;
    }
    /// <summary>
    /// Flattened version that ignores height; a vertical cone direction has no XZ heading and
    /// returns false.
    /// </summary>
    public static bool IsPositionInConeXZ(Vector3 coneOrigin, Vector3 coneDirection, float coneAngle, Vector3 targetPosition)
    {
        Vector3 toTarget = new Vector3(targetPosition.x - coneOrigin.x, 0, targetPosition.z - coneOrigin.z);
        if (toTarget == Vector3.zero) return true;
        toTarget.Normalize();

        Vector3 normalizedConeDirection = new Vector3(coneDirection.x, 0, coneDirection.z);
        if (normalizedConeDirection == Vector3.zero) return false;
        normalizedConeDirection.Normalize();

        float angleBetweenTarget = Mathf.Acos(Mathf.Clamp(Vector3.Dot(normalizedConeDirection, toTarget), -1f, 1f)) * Mathf.Rad2Deg;
        DrawConeXZ(coneOrigin, normalizedConeDirection, coneAngle);

        return angleBetweenTarget <= coneAngle * 0.5f;
    }

    /// <summary>
    /// Cyan outline, 10 units long, with a 20-segment arc between the edges.
    /// </summary>
    private static void DrawConeXZ(Vector3 origin, Vector3 directionXZ, float angle)
    {
        float coneLength = 10f;
        int segments = 20;

        // Calculate the left and right boundary directions of the cone on the XZ plane
        Vector3 leftBoundary = Quaternion.Euler(0, -angle / 2f, 0) * directionXZ * coneLength;
        Vector3 rightBoundary = Quaternion.Euler(0, angle / 2f, 0) * directionXZ * coneLength;

        // Draw lines from the origin to the left and right boundaries
        Draw.Line(origin, origin + leftBoundary, Color.cyan);
        Draw.Line(origin, origin + rightBoundary, Color.cyan);

        // Draw the arc that connects the boundaries
        Vector3 previousPoint = origin + leftBoundary;
        for (int i = 1; i <= segments; i++)
        {
            float currentAngle = -angle / 2f + (angle / segments) * i;
            Vector3 currentPoint = origin + Quaternion.Euler(0, currentAngle, 0) * directionXZ * coneLength;
            Draw.Line(previousPoint, currentPoint, Color.cyan);
            previousPoint = currentPoint;
        }
    }

    // Visualizes the cone with Draw.Line
    private static void DrawCone(Vector3 coneOrigin, Vector3 coneDirection, float coneAngle)
    {
        float length = 10f;

        // Rotate the cone direction to form the left and right boundaries
        var leftBoundary = Quaternion.AngleAxis(-coneAngle * 0.5f, Vector3.up) * coneDirection;
        var rightBoundary = Quaternion.AngleAxis(coneAngle * 0.5f, Vector3.up) * coneDirection;

        // Visualize the boundaries of the cone
        Draw.Line(coneOrigin, coneOrigin + leftBoundary * length, Color.green);
        Draw.Line(coneOrigin, coneOrigin + rightBoundary * length, Color.green);

        // Interpolate between the left and right boundaries to visualize the cone arc.
        DrawConeArc(coneOrigin, coneDirection, coneAngle, length);
    }

    private static void DrawConeArc(Vector3 coneOrigin, Vector3 coneDirection, float coneAngle, float coneLength)
    {
        int segments = 20; // Number of line segments to approximate the arc
        float angleStep = coneAngle / segments;

        var previousPoint = coneOrigin + Quaternion.AngleAxis(-coneAngle * 0.5f, Vector3.up) * coneDirection * coneLength;

        for (int i = 1; i <= segments; i++)
        {
            float angle = -coneAngle * 0.5f + angleStep * i;
            var newPoint = coneOrigin + Quaternion.AngleAxis(angle, Vector3.up) * coneDirection * coneLength;
            Draw.Line(previousPoint, newPoint, Color.green);
            previousPoint = newPoint;
        }
    }

    protected override ModuleType GetModuleType()
    {
        return ModuleType.Agent;
    }

}
