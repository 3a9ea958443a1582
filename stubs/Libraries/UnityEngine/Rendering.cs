// Stands in for Unity's engine: renderers, materials, shaders, meshes, textures and Graphics. Nothing is drawn;
// each holder keeps what is set and answers from it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_instance;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public Material material
        {
            get
            {
                // The copy keeps the source material's name, whereas Unity appends " (Instance)"
                // to the name of the material it creates.
                if (m_instance == null || m_instance != sharedMaterial)
                    sharedMaterial = m_instance = sharedMaterial == null ? new Material((Shader)null) : new Material(sharedMaterial);
                return m_instance;
            }
            set { sharedMaterial = m_instance = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[0];
        public Vector3[] positions => m_positions;
        public float startWidth { get; private set; }
        public float endWidth { get; private set; }
        public Color startColor { get; private set; } = Color.white;
        public Color endColor { get; private set; } = Color.white;
        public void SetVertexCount(int count) { System.Array.Resize(ref m_positions, count); }
        public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, object> s_globals = new Dictionary<string, object>();
        public static int globalMaximumLOD { get; set; } = int.MaxValue;
        public static void SetGlobalColor(string name, Color c) { s_globals[name] = c; }
        public static void SetGlobalFloat(string name, float f) { s_globals[name] = f; }
        public static void SetGlobalMatrix(string name, Matrix4x4 m) { s_globals[name] = m; }
        public static void SetGlobalTexture(string name, Texture t) { s_globals[name] = t; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_props;
        Material() : this((Shader)null) { }
        public Material(Shader shader) { this.shader = shader; m_props = new Dictionary<string, object>(); }
        public Material(Material source) { shader = source.shader; name = source.name; m_props = new Dictionary<string, object>(source.m_props); }
        public Shader shader { get; set; }
        public Color color { get { return Get("_Color", Color.white); } set { m_props["_Color"] = value; } }
        public Texture mainTexture { get { return Get<Texture>("_MainTex", null); } set { m_props["_MainTex"] = value; } }
        public Vector2 mainTextureScale { get { return Get("_MainTex_Scale", Vector2.one); } set { m_props["_MainTex_Scale"] = value; } }
        T Get<T>(string name, T fallback) => m_props.TryGetValue(name, out object v) ? (T)v : fallback;
        public void SetFloat(string name, float f) { m_props[name] = f; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32
        {
            get { return System.Array.ConvertAll(colors, c => (Color32)c); }
            set { colors = System.Array.ConvertAll(value, c => (Color)c); }
        }
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public int[] triangles { get; private set; } = new int[0];
        public Bounds bounds { get; set; }
        /// <summary>
        /// The submesh index is ignored and each call replaces the single triangle list, whereas
        /// Unity keeps a separate triangle list for each submesh.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh) { this.triangles = triangles; RecalculateBounds(); }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void Optimize() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] m_pixels;
        Texture2D() : this(0, 0) { }
        public Texture2D(int width, int height) { Resize(width, height); }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        public bool Resize(int width, int height) { this.width = width; this.height = height; m_pixels = new Color[width * height]; return true; }
        public Color[] GetPixels() => (Color[])m_pixels.Clone();
        public void SetPixels(Color[] colors) { System.Array.Copy(colors, m_pixels, System.Math.Min(colors.Length, m_pixels.Length)); }
        /// <summary>
        /// This stub does nothing here and the pixels keep their old values, whereas Unity copies
        /// the given area of the active render target into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_pool = new List<RenderTexture>();
        bool m_created;
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; this.depth = depth; this.format = format; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32) { }
        public bool IsCreated() => m_created;
        public bool Create() => m_created = true;
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0)
        {
            RenderTexture rt = s_pool.Find(t => t.width == width && t.height == height && t.depth == depthBuffer);
            if (rt == null) return new RenderTexture(width, height, depthBuffer);
            s_pool.Remove(rt);
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture rt) { if (rt != null && !s_pool.Contains(rt)) s_pool.Add(rt); }
    }

    public static class Graphics
    {
        public static RenderBuffer activeColorBuffer => default(RenderBuffer);
        public static RenderBuffer activeDepthBuffer => default(RenderBuffer);
        public static void SetRenderTarget(RenderBuffer color, RenderBuffer depth) { }
        /// <summary>
        /// No pixels are copied; only the destination is marked created, and a null destination,
        /// which Unity treats as the screen, does nothing here.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { dest?.Create(); }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { dest?.Create(); }
    }
}
