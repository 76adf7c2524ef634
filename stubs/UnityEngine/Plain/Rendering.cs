// Stand-in for UnityEngine's renderers, materials, shaders, meshes and textures: plain holders of what is set, nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private bool m_Enabled = true;
        // Materials this renderer made for itself (what .material/.materials hand out); others are shared.
        private HashSet<Material> _instances;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial
        {
            get => Slots.Length > 0 ? Slots[0] : null;
            set => SetFirst(value);
        }

        public Material[] sharedMaterials
        {
            get => (Material[])Slots.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material material
        {
            get
            {
                if (Slots.Length == 0) m_Materials = new Material[1];
                return Instance(0);
            }
            set => SetFirst(value);
        }

        public Material[] materials
        {
            get
            {
                var result = new Material[Slots.Length];
                for (int i = 0; i < result.Length; i++) result[i] = Instance(i);
                return result;
            }
            set => sharedMaterials = value;
        }

        private Material[] Slots => m_Materials ??= new Material[0];

        private void SetFirst(Material value)
        {
            if (Slots.Length == 0) m_Materials = new Material[1];
            m_Materials[0] = value;
        }

        private Material Instance(int i)
        {
            _instances ??= new HashSet<Material>();
            Material m = m_Materials[i];
            if (!ReferenceEquals(m, null) && _instances.Contains(m)) return m;
            m = ReferenceEquals(m, null) ? new Material((Shader)null) { name = "Default-Material (Instance)" }
                                         : new Material(m) { name = m.name + " (Instance)" };
            _instances.Add(m);
            return m_Materials[i] = m;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        [field: SerializeField] public bool emitting { get; set; } = true;
        [field: SerializeField] public float time { get; set; } = 5f;
    }

    public class Shader : Object { }

    public class Material : Object
    {
        [SerializeField] private Shader m_Shader;
        private Dictionary<string, Color> _colors;
        private Dictionary<string, float> _floats;
        private Dictionary<string, Vector2> _offsets, _scales;
        private HashSet<string> _keywords;

        public Material(Shader shader) { m_Shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            m_Shader = source.m_Shader;
            _colors = source._colors == null ? null : new Dictionary<string, Color>(source._colors);
            _floats = source._floats == null ? null : new Dictionary<string, float>(source._floats);
            _offsets = source._offsets == null ? null : new Dictionary<string, Vector2>(source._offsets);
            _scales = source._scales == null ? null : new Dictionary<string, Vector2>(source._scales);
            _keywords = source._keywords == null ? null : new HashSet<string>(source._keywords);
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }

        // The project renders with URP, whose main colour property is _BaseColor.
        public Color color { get => GetColor("_BaseColor"); set => SetColor("_BaseColor", value); }

        public void SetColor(string name, Color value) => (_colors ??= new Dictionary<string, Color>())[name] = value;
        // A colour never set reads as the usual shader default, white.
        public Color GetColor(string name) => _colors != null && _colors.TryGetValue(name, out var c) ? c : Color.white;

        public void SetFloat(string name, float value) => (_floats ??= new Dictionary<string, float>())[name] = value;
        public float GetFloat(string name) => _floats != null && _floats.TryGetValue(name, out var f) ? f : 0f;

        public void SetTextureOffset(string name, Vector2 value) => (_offsets ??= new Dictionary<string, Vector2>())[name] = value;
        public void SetTextureScale(string name, Vector2 value) => (_scales ??= new Dictionary<string, Vector2>())[name] = value;

        // Without a real shader, a material has the properties that were set on it.
        public bool HasProperty(string name) =>
            (_colors?.ContainsKey(name) ?? false) || (_floats?.ContainsKey(name) ?? false) ||
            (_offsets?.ContainsKey(name) ?? false) || (_scales?.ContainsKey(name) ?? false);

        public void EnableKeyword(string keyword) => (_keywords ??= new HashSet<string>()).Add(keyword);
    }

    public class Mesh : Object
    {
        [field: SerializeField] public Bounds bounds { get; set; }
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        /// <summary>
        /// The getter hands back the stored mesh itself, like sharedMesh, whereas Unity's
        /// MeshFilter.mesh makes and returns a copy that belongs to this filter.
        /// </summary>
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public enum TextureFormat { RGB24 = 3 }

    // Nothing is rendered, so the pixels read back are black.
    public class Texture2D : Object
    {
        public int width { get; }
        public int height { get; }

        /// <summary>
        /// textureFormat and mipChain are ignored and no pixel storage is made; Unity allocates the
        /// texture in that format, with mip levels when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The rectangle and destination are ignored, with no bounds checks, unlike Unity, which
        /// copies from the active render target and reports an error for a rectangle outside it.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        // A genuine RGB PNG of the (black) pixels.
        public byte[] EncodeToPNG()
        {
            var raw = new byte[(width * 3 + 1) * height];
            var deflated = new MemoryStream();
            using (var z = new ZLibStream(deflated, CompressionLevel.Fastest, true)) z.Write(raw, 0, raw.Length);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8; // bit depth
            header[9] = 2; // colour type RGB
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", deflated.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[12 + data.Length];
            WriteBigEndian(buf, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) buf[4 + i] = (byte)type[i];
            Array.Copy(data, 0, buf, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= buf[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            WriteBigEndian(buf, 8 + data.Length, ~crc);
            s.Write(buf, 0, buf.Length);
        }

        private static void WriteBigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }
    }
}
