using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rendering = UnityEngine.Rendering;

namespace MapMaker
{
    /// <summary>Pictures for the map picker: one for each tile, and a snapshot of each thing's own model for each thing you can set on a tile.</summary>
    internal static class Icons
    {
        /// <summary>
        /// Tile pictures are square, TileSize by TileSize pixels; prop pictures are PropSize by
        /// PropSize.
        /// </summary>
        internal const int TileSize = 48;
        internal const int PropSize = 96;

        // a layer nothing is sitting on, so that the camera can only ever see what it is meant to photograph
        private const int Layer = 31;
        //how much of the cell's own width it asks for, so that the picture is the tile itself and not the empty ground around it.
        private const float Crop = 0.55f;

        // the angle the prop camera looks down at, and the way round it
        private const float Pitch = 35f;
        private const float Turn = 30f;

        private static readonly Color TileBack = new Color(0.10f, 0.10f, 0.10f, 1f);
        private static readonly Color PropBack = new Color(0.17f, 0.18f, 0.20f, 1f);

        // Way below every island, so that the pictures are taken out of sight of the game's own camera.
        private static readonly Vector3 At = new Vector3(0f, -2000f, 0f);

        /// <summary>
        /// A key that is in Done is never queued again, even when its stored value is null.
        /// </summary>
        private static readonly Dictionary<Object, Texture2D> Done = new Dictionary<Object, Texture2D>();
        private static readonly List<Object> Wanted = new List<Object>();
        private static readonly Dictionary<GameObject, PropCatalog.Prop> Props = new Dictionary<GameObject, PropCatalog.Prop>();

        /// <summary>
        /// Stored for a prop whose picture failed or that had nothing to draw, so the picker can
        /// tell "no picture" apart from "not taken yet". A tile that fails is stored as null
        /// instead.
        /// </summary>
        internal static readonly Texture2D NoPicture = new Texture2D(1, 1) { name = "MapMaker no picture", hideFlags = HideFlags.HideAndDontSave };

        internal static Texture2D Tile(Material material) { return Get(material); }
        internal static Texture2D Prop(PropCatalog.Prop prop)
        {
            // The prop's Source object is the key, so Tick can find the prop again through Props.
            if (prop?.Source == null) return null;
            Props[prop.Source] = prop;
            return Get(prop.Source);
        }

        private static Texture2D Get(Object key)
        {
            if (key == null) return null;
            if (Done.TryGetValue(key, out Texture2D done)) return done;
            // Contains keeps each key in the queue only once, however often the picker asks for it
            // in the frames before its picture is ready.
            if (!Wanted.Contains(key)) Wanted.Add(key);
            return null;
        }

        /// <summary>Called each frame: takes up to four pictures a frame, so that the game keeps drawing the islands as it does.</summary>
        internal static void Tick()
        {
            if (Wanted.Count == 0) return;
            // The first cell that has a mesh serves as the model for every tile picture. Its
            // rotation and scale are copied, not its position.
            var hex = MapBuilder.Cells.FirstOrDefault(c => c != null && c.GetComponent<MeshFilter>()?.sharedMesh != null);
            //a tile can only be pictured once there is a hex mesh to draw it on; a picture that fails is not asked again.
            foreach (Object key in Wanted.Where(k => hex != null || !(k is Material)).Take(4).ToList())
            {
                Wanted.Remove(key);
                Texture2D picture = null;
                if (key != null)
                {
                    // Only Prop() queues GameObjects, and it fills Props before it does, so this
                    // lookup has an entry for every prop key.
                    try { picture = key is Material material ? RenderTile(hex.transform, hex.GetComponent<MeshFilter>().sharedMesh, material) : RenderProp(Props[(GameObject)key]); }
                    catch (System.Exception e) { Plugin.ModLog.LogWarning("MapMaker: no picture of '" + key.name + "': " + e.Message); }
                }
                // A failed tile maps to null and a failed prop maps to NoPicture. Either way the
                // key is in Done, so Get never asks for it again.
                Done[key] = picture != null || key is Material ? picture : NoPicture;
            }
        }

        //the game's own hex: the same mesh with the tile's material, at the scale it has.
        private static Texture2D RenderTile(Transform model, Mesh mesh, Material material)
        {
            var holder = new GameObject("MapMaker tile icon") { layer = Layer, hideFlags = HideFlags.HideAndDontSave };
            try
            {
                holder.transform.SetPositionAndRotation(At, model.rotation);
                // lossyScale is used so the copy matches the hex's size in the world, including
                // any scale set on its parents.
                holder.transform.localScale = model.lossyScale;
                var bounds = Show(holder, mesh, new[] { material });
                //looking straight down: a tile is flat
                var look = Quaternion.Euler(90f, 0f, 0f);
                // The camera sits 2 units above the top of the tile, with a far plane of 10. With
                // x and z extents of 1.0 the orthographic half-size is 0.55, so the frame covers
                // only the middle of the hex.
                return Snap(new Vector3(bounds.center.x, bounds.max.y + 2f, bounds.center.z), look, Mathf.Min(bounds.extents.x, bounds.extents.z) * Crop, 10f, TileSize, TileBack, "MapMaker tile " + material.name);
            }
            finally { Object.DestroyImmediate(holder); }
        }

        private static Texture2D RenderProp(PropCatalog.Prop prop)
        {
            //which renderers a prop would leave behind: every level of an LOD group past the first
            var lowDetail = new HashSet<Renderer>();
            foreach (var group in prop.Source.GetComponentsInChildren<LODGroup>(true))
                foreach (var low in group.GetLODs().Skip(1))
                    foreach (var renderer in low.renderers)
                        if (renderer != null) lowDetail.Add(renderer);

            var holder = new GameObject("MapMaker prop icon") { hideFlags = HideFlags.HideAndDontSave };
            try
            {
                Bounds? whole = null;
                foreach (var filter in MapBuilder.ShownMeshes(prop.Source))
                {
                    var renderer = filter.GetComponent<MeshRenderer>();
                    if (renderer == null || !renderer.enabled || lowDetail.Contains(renderer)) continue;
                    var piece = new GameObject(filter.name) { layer = Layer, hideFlags = HideFlags.HideAndDontSave };
                    piece.transform.SetParent(holder.transform, false);
                    // Each piece keeps its offset from the prop's root, so the copied parts
                    // assemble around At as they do on the original.
                    piece.transform.SetPositionAndRotation(At + filter.transform.position - prop.Source.transform.position, filter.transform.rotation);
                    piece.transform.localScale = filter.transform.lossyScale;
                    var bounds = Show(piece, filter.sharedMesh, renderer.sharedMaterials);
                    if (whole == null) whole = bounds;
                    else { var grown = whole.Value; grown.Encapsulate(bounds); whole = grown; }
                }
                // The prop has no enabled mesh to show, so Tick stores NoPicture for it.
                if (whole == null) return null;

                //the camera is turned to face the prop's front, as PropCatalog.Front reports it.
                (float length, float width, int axis) = PropCatalog.Footprint(prop.Source);
                int front = PropCatalog.Front(prop, length, width, axis);
                // A negative front means no front was reported; the yaw then starts at 0. In both
                // cases Turn adds 30 degrees.
                float yaw = (front < 0 ? 0f : front + 180f) + Turn;
                var look = Quaternion.Euler(Pitch, yaw, 0f);
                var inPicture = whole.Value;

                //the corners of the bounds are brought into the camera's frame and the picture is cropped from there,
                //so that everything the prop covers is inside it.
                var inverse = Quaternion.Inverse(look);
                var lo = new Vector2(float.MaxValue, float.MaxValue);
                var hi = new Vector2(float.MinValue, float.MinValue);
                for (int corner = 0; corner < 8; corner++)
                {
                    // The three low bits of corner pick the sign on each axis; for example, corner
                    // 5 gives (+x, -y, +z). The points are relative to the centre of the bounds.
                    var point = inverse * Vector3.Scale(inPicture.extents, new Vector3((corner & 1) == 0 ? -1 : 1, (corner & 2) == 0 ? -1 : 1, (corner & 4) == 0 ? -1 : 1));
                    // Converting to Vector2 drops z, the depth along the view, so lo and hi span
                    // only the width and height of the picture.
                    lo = Vector2.Min(lo, point); hi = Vector2.Max(hi, point);
                }
                var middle = (lo + hi) / 2f;
                //a little more than the prop itself spans
                float half = System.Math.Max(hi.x - lo.x, hi.y - lo.y) / 2f * 1.06f;
                // The camera is moved back past the radius of the bounds, so the near plane is in
                // front of every part of the prop, and a far plane of depth*2 reaches past the
                // other side.
                float depth = inPicture.extents.magnitude + 1f;
                // The 0.05 floor keeps the orthographic size above zero for a flat or tiny prop.
                return Snap(inPicture.center + look * new Vector3(middle.x, middle.y, -depth), look, Mathf.Max(half, 0.05f), depth * 2f, PropSize, PropBack, "MapMaker prop " + prop.Key);
            }
            finally { Object.DestroyImmediate(holder); }
        }

        private static Bounds Show(GameObject go, Mesh mesh, Material[] materials)
        {
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var shown = go.AddComponent<MeshRenderer>();
            shown.sharedMaterials = materials;
            shown.shadowCastingMode = Rendering.ShadowCastingMode.Off;
            shown.receiveShadows = false;
            // These are world-space bounds, so the caller must place the object before calling
            // Show.
            return shown.bounds;
        }

        //A camera and a light of their own that see only layer 31, rendered once into a temporary texture that is then kept as a picture.
        //Layer 31's mask is bit 31, which is int.MinValue.
        private static Texture2D Snap(Vector3 eye, Quaternion look, float half, float far, int size, Color background, string name)
        {
            var holder = new GameObject("MapMaker icon camera") { hideFlags = HideFlags.HideAndDontSave };
            var sun = new GameObject("MapMaker icon light") { hideFlags = HideFlags.HideAndDontSave };
            var target = RenderTexture.GetTemporary(size, size, 16, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            // The active render texture is saved so it can be restored afterwards; ReadPixels
            // needs target to be active.
            var before = RenderTexture.active;
            try
            {
                var light = sun.AddComponent<Light>();
                light.type = LightType.Directional;
                // This mask is the layer 31 bit, so the light reaches only the objects put on that
                // layer.
                light.cullingMask = int.MinValue;
                light.intensity = 1.1f;
                light.shadows = LightShadows.None;
                sun.transform.rotation = Quaternion.Euler(60f, Turn, 0f);

                var shot = holder.AddComponent<Camera>();
                // A disabled camera draws nothing on its own and renders only when Render() is
                // called.
                shot.enabled = false;
                shot.cullingMask = int.MinValue;
                shot.clearFlags = CameraClearFlags.SolidColor;
                shot.backgroundColor = background;
                shot.orthographic = true;
                shot.orthographicSize = half;
                shot.nearClipPlane = 0.01f;
                shot.farClipPlane = far;
                shot.allowHDR = false;
                shot.allowMSAA = false;
                holder.transform.SetPositionAndRotation(eye, look);
                shot.targetTexture = target;
                shot.Render();

                RenderTexture.active = target;
                var picture = new Texture2D(size, size, TextureFormat.RGB24, false) { name = name, hideFlags = HideFlags.HideAndDontSave };
                picture.ReadPixels(new Rect(0, 0, size, size), 0, 0);
                // Passing true for the second argument drops the CPU copy of the pixels; after
                // that the picture cannot be read back.
                picture.Apply(false, true);
                return picture;
            }
            finally { RenderTexture.active = before; RenderTexture.ReleaseTemporary(target); Object.DestroyImmediate(holder); Object.DestroyImmediate(sun); }
        }
    }
}
