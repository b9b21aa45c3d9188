// A plain stand-in for the Unity engine's rendering and physics types (Camera, Light, renderers, meshes,
// materials, textures, colliders, Physics), written for this project with only the members its callers
// use. Nothing is drawn: cameras project points, renderers and colliders report bounds, physics tests
// rays and boxes against collider bounds.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Renderer and Collider subclasses supply local bounds through an overridable member, and both
    /// turn them into world boxes through Engine.WorldBounds with the transform's point mapping.
    /// Physics filters all enabled colliders by layer bit, keeps the nearest ray hit within the
    /// maximum distance, and compares world boxes for overlap. Camera shares one half-extent helper
    /// between its two projections, so they invert each other.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public enum LightType { Directional = 1, Point = 2 }
    public enum LightShadows { None = 0 }
    public enum TextureFormat { RGB24 = 3 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { Default = 0 }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; }
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        /// <summary>Draws nothing.</summary>
        public void Render() { }

        // Half the view's size at distance 1 (perspective) or in world units (orthographic).
        private Vector2 Half
        {
            get
            {
                var h = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
                return new Vector2(h * aspect, h);
            }
        }

        /// <summary>Screen pixels (from the bottom left) and, in z, the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = Half;
            float nx = orthographic ? v.x / half.x : v.x / (v.z * half.x), ny = orthographic ? v.y / half.y : v.y / (v.z * half.y);
            return new Vector3((nx + 1) / 2 * pixelWidth, (ny + 1) / 2 * pixelHeight, v.z);
        }

        /// <summary>The ray from the near plane through a screen pixel; WorldToScreenPoint inverts it.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var half = Half;
            float nx = pos.x / pixelWidth * 2 - 1, ny = pos.y / pixelHeight * 2 - 1;
            var rot = transform.rotation;
            if (orthographic)
                return new Ray(transform.position + rot * new Vector3(nx * half.x, ny * half.y, nearClipPlane), rot * Vector3.forward);
            var local = new Vector3(nx * half.x, ny * half.y, 1);
            return new Ray(transform.position + rot * (local * nearClipPlane), rot * local);
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1;
        public int cullingMask { get; set; } = -1;
        public LightShadows shadows { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        private Material[] _materials = new Material[0];
        /// <summary>A copy of the list, as the engine hands out.</summary>
        public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }
        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set { if (_materials.Length == 0) _materials = new[] { value }; else _materials[0] = value; }
        }
        /// <summary>Setting it sets the shared material (no per-renderer copy is made).</summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }

        /// <summary>The world box of the renderer's mesh, or an empty box at its position.</summary>
        public Bounds bounds => LocalMesh is Mesh m ? Engine.WorldBounds(m.bounds, transform.TransformPoint) : new Bounds(transform.position, Vector3.zero);
        internal virtual Mesh LocalMesh => GetComponent<MeshFilter>()?.sharedMesh;
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        /// <summary>
        /// Has no setter here, so it is always null and the renderer's bounds fall back to an empty
        /// box; Unity lets it be set.
        /// </summary>
        public Mesh sharedMesh { get; }
        internal override Mesh LocalMesh => sharedMesh;
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];
        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount { get => _positions.Length; set => Array.Resize(ref _positions, value); }
        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
    }

    public struct LOD
    {
        public Renderer[] renderers;
    }

    public sealed class LODGroup : Component
    {
        /// <summary>
        /// Nothing fills this array, so lodCount is always 0 and GetLODs always returns an empty
        /// array, unlike Unity, where SetLODs fills it.
        /// </summary>
        private LOD[] _lods = new LOD[0];
        public bool enabled { get; } = true;
        public int lodCount => _lods.Length;
        public LOD[] GetLODs() => (LOD[])_lods.Clone();
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
        public Vector2[] uv { get; } = new Vector2[0];
        /// <summary>
        /// Fixed at one submesh and readable here, whereas Unity reports the mesh's real submesh
        /// count and read/write setting.
        /// </summary>
        public int subMeshCount => 1;
        public bool isReadable => true;
        /// <summary>Holds no vertices: the count of the uv list.</summary>
        public int vertexCount => uv.Length;
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>Any name is found; a shader only carries its name.</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Known = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            if (!Known.TryGetValue(name, out var s) || !s) Known[name] = s = new Shader { name = name };
            return s;
        }
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _colors = new Dictionary<string, Color>(source._colors);
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
            renderQueue = source.renderQueue;
        }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        /// <summary>A material has the colour properties that were set on it.</summary>
        public bool HasProperty(string name) => _colors.ContainsKey(name);
        public Color GetColor(string name) => _colors.TryGetValue(name, out var c) ? c : default;
        public void SetColor(string name, Color value) => _colors[name] = value;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>Holds a size, no pixels.</summary>
    public sealed class Texture2D : Texture
    {
        private static Texture2D _white;
        public static Texture2D whiteTexture => _white ? _white : _white = new Texture2D(4, 4) { name = "white" };
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }
        /// <summary>
        /// ReadPixels and Apply both do nothing in this stub, unlike Unity, where ReadPixels copies
        /// from the active render target and Apply uploads the changes.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        private RenderTexture(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// Always makes a new texture here, unlike Unity, which can hand back a pooled one released
        /// earlier.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            => new RenderTexture(width, height);
        public static void ReleaseTemporary(RenderTexture temp) => Object.DestroyImmediate(temp);
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>The world box of the collider's shape.</summary>
        public Bounds bounds => Engine.WorldBounds(LocalBounds, transform.TransformPoint);
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBounds => sharedMesh ? sharedMesh.bounds : base.LocalBounds;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    /// <summary>Rays and boxes tested against the bounds of the enabled colliders of active objects.</summary>
    public static class Physics
    {
        private static IEnumerable<Collider> Colliders(int layerMask) => Object.FindObjectsOfType<Collider>()
            .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            var best = float.PositiveInfinity;
            foreach (var c in Colliders(layerMask))
                if (c.bounds.IntersectRay(ray, out var d) && d <= maxDistance && d < best)
                {
                    best = d;
                    hitInfo = new RaycastHit { collider = c, distance = d };
                }
            return hitInfo.collider is not null;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            var box = Engine.WorldBounds(new Bounds(Vector3.zero, halfExtents * 2), p => center + orientation * p);
            return Colliders(layerMask).Where(c => c.bounds.Intersects(box)).ToArray();
        }
    }
}
