// Stand-in for ALINE's debug drawing (namespace Drawing): every call is accepted and nothing is drawn.
using System;
using Unity.Mathematics;
using UnityEngine;

namespace Drawing
{
    public class MonoBehaviourGizmos : MonoBehaviour
    {
        /// <summary>
        /// Nothing here calls this, whereas ALINE calls it on each enabled component so the
        /// component can draw its gizmos.
        /// </summary>
        public virtual void DrawGizmos() { }
    }

    public static class GizmoContext
    {
        // There is no editor, so nothing is ever selected.
        public static bool InSelection(Component c) => false;
    }

    public struct CommandBuilder
    {
        public struct ScopeDraw : IDisposable
        {
            public void Dispose() { }
        }

        /// <summary>
        /// Gives a scope whose Dispose does nothing, so no duration applies; in ALINE, what is
        /// drawn inside the scope stays visible for that many seconds.
        /// </summary>
        public ScopeDraw WithDuration(float duration) => default;

        public void Line(float3 a, float3 b) { }
        public void Line(float3 a, float3 b, Color color) { }
        public void DashedLine(float3 a, float3 b, float dash, float gap) { }
        public void DashedLine(float3 a, float3 b, float dash, float gap, Color color) { }
        public void Arrow(float3 from, float3 to, Color color) { }
        public void Arc(float3 center, float3 start, float3 end) { }
        public void SphereOutline(float3 center, float radius, Color color) { }
        public void Cross(float3 position, float size, Color color) { }
        public void SolidPlane(float3 center, float3 normal, float2 size, Color color) { }
        public void Label2D(float3 position, string text, float sizeInPixels) { }
        public void Label2D(float3 position, string text, Color color) { }
        public void Label2D(float3 position, string text, float sizeInPixels, Color color) { }
    }

    public static class Draw
    {
        /// <summary>
        /// A default builder, so in-game drawing is dropped too; ALINE's ingame builder draws in
        /// standalone builds as well as in the editor.
        /// </summary>
        public static CommandBuilder ingame => default;
        private static CommandBuilder builder => default;

        public static CommandBuilder.ScopeDraw WithDuration(float duration) => builder.WithDuration(duration);

        public static void Line(float3 a, float3 b, Color color) => builder.Line(a, b, color);
        public static void DashedLine(float3 a, float3 b, float dash, float gap) => builder.DashedLine(a, b, dash, gap);
        public static void DashedLine(float3 a, float3 b, float dash, float gap, Color color) => builder.DashedLine(a, b, dash, gap, color);
        public static void Arrow(float3 from, float3 to, Color color) => builder.Arrow(from, to, color);
        public static void Cross(float3 position, float size, Color color) => builder.Cross(position, size, color);
        public static void SolidPlane(float3 center, float3 normal, float2 size, Color color) => builder.SolidPlane(center, normal, size, color);
        public static void Label2D(float3 position, string text, float sizeInPixels) => builder.Label2D(position, text, sizeInPixels);
        public static void Label2D(float3 position, string text, Color color) => builder.Label2D(position, text, color);
        public static void Label2D(float3 position, string text, float sizeInPixels, Color color) => builder.Label2D(position, text, sizeInPixels, color);
    }
}
