// Stand-in for UnityEngine's Camera, Canvas, RectTransform, Screen, QualitySettings, Gizmos and GUI: settings are stored, nothing is shown.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private const float NearClipPlane = 0.3f;

        // The first enabled camera on an active object tagged MainCamera, as in Unity.
        public static Camera main
        {
            get
            {
                foreach (var cam in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (cam.enabled && cam.gameObject.tag == "MainCamera") return cam;
                return null;
            }
        }

        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        [field: SerializeField] public int cullingMask { get; set; } = -1;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // Perspective ray from the near plane through a screen pixel (origin bottom-left).
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tanHalf = MathF.Tan(fieldOfView * 0.5f * MathF.PI / 180f);
            float aspect = (float)pixelWidth / pixelHeight;
            var local = new Vector3((2f * pos.x / pixelWidth - 1f) * tanHalf * aspect, (2f * pos.y / pixelHeight - 1f) * tanHalf, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * NearClipPlane, dir);
        }
    }

    public class Canvas : Behaviour { }

    // Default anchors and pivot sit at the centre, where the anchored position is the local x and y.
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class QualitySettings
    {
        private static int _level = names.Length - 1;

        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => _level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) =>
            _level = Math.Clamp(index, 0, names.Length - 1);
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
    }
}
