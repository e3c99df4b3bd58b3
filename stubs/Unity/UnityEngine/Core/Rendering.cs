// Stand-in for UnityEngine rendering types: Camera, renderers, Mesh, Material, textures, Sprite, TextMesh, Canvas.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// If no enabled camera is tagged MainCamera, this stub falls back to the first enabled
        /// camera. Unity returns null in that case.
        /// </summary>
        public static Camera main
        {
            get
            {
                var cameras = Lifecycle.Active<Camera>().Where(c => c.enabled).ToList();
                return cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
            }
        }

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float aspect => (float)Screen.width / Screen.height;
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// Does nothing here, while Unity renders the camera's view.
        /// </summary>
        public void Render()
        {
        }

        private Vector2 HalfView => new Vector2(orthographicSize * aspect, orthographicSize);

        /// <summary>
        /// This stub only handles an unrotated orthographic view and treats position.z as an offset
        /// from the camera. Unity also handles rotation and perspective projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var c = transform.position;
            var half = HalfView;
            return new Vector3(c.x + (position.x / Screen.width - 0.5f) * 2f * half.x,
                c.y + (position.y / Screen.height - 0.5f) * 2f * half.y, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var c = transform.position;
            var half = HalfView;
            return new Vector3(((position.x - c.x) / (2f * half.x) + 0.5f) * Screen.width,
                ((position.y - c.y) / (2f * half.y) + 0.5f) * Screen.height, position.z - c.z);
        }

        internal bool Sees(Vector3 center, Vector3 extents)
        {
            var c = transform.position;
            var half = HalfView;
            return center.x + extents.x > c.x - half.x && center.x - extents.x < c.x + half.x
                && center.y + extents.y > c.y - half.y && center.y - extents.y < c.y + half.y;
        }
    }

    public static class RectTransformUtility
    {
        // Canvases are laid out in screen pixels (a root canvas spans the screen), so the camera is not needed.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        /// <summary>
        /// The camera is ignored and the world point's x and y are returned as they are. Unity
        /// projects through the camera when one is given.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return new Vector2(worldPoint.x, worldPoint.y);
        }
    }

    public abstract class Renderer : Component
    {
        private Material _material;

        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        public Material material
        {
            get
            {
                if (_material == null) _material = new Material((Shader)null);
                return _material;
            }
            set { _material = value; }
        }

        public Material sharedMaterial
        {
            get { return _material; }
            set { _material = value; }
        }

        /// <summary>
        /// The block is ignored here, while Unity applies its values when rendering.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
        }

        /// <summary>
        /// Bounds come only from the transform's scale, or from an attached circle collider's
        /// radius, centred on the transform. Unity uses the sprite or mesh geometry.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var scale = transform.lossyScale;
                var circle = GetComponent<CircleCollider2D>();
                var size = circle != null
                    ? Vector3.one * (2f * circle.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y)))
                    : new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
                return new Bounds(transform.position, size);
            }
        }

        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                var b = bounds;
                return Lifecycle.Active<Camera>().Any(c => c.enabled && c.orthographic && c.Sees(b.center, b.extents));
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class MeshFilter : Component
    {
        private Mesh _mesh;
        [NonSerialized] private bool _ownMesh;

        public Mesh sharedMesh
        {
            get { return _mesh; }
            set { _mesh = value; _ownMesh = false; }
        }

        // Like Unity, the first read of mesh gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (!_ownMesh)
                {
                    _mesh = _mesh == null ? new Mesh() : new Mesh { vertices = (Vector3[])_mesh.vertices.Clone(), triangles = (int[])_mesh.triangles.Clone(), uv = (Vector2[])_mesh.uv.Clone(), colors = (Color[])_mesh.colors.Clone() };
                    _ownMesh = true;
                }
                return _mesh;
            }
            set { _mesh = value; _ownMesh = true; }
        }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices = inVertices.ToArray();
        }

        public void RecalculateBounds()
        {
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// This stub always returns a new shader with the given name. Unity returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source._properties) _properties[p.Key] = p.Value;
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return _properties.TryGetValue("_Color", out var c) ? (Color)c : Color.white; }
            set { _properties["_Color"] = value; }
        }

        public Texture mainTexture
        {
            get { return _properties.TryGetValue("_MainTex", out var t) ? (Texture)t : null; }
            set { _properties["_MainTex"] = value; }
        }

        public void SetColor(string name, Color value)
        {
            _properties[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            _properties[name] = value;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public void SetColor(string name, Color value)
        {
            _properties[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            _properties[name] = value;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        private readonly Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            _pixels[y * width + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            return _pixels[y * width + x];
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        /// <summary>
        /// This stub returns an empty array, while Unity returns PNG-encoded pixel data.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            return new byte[0];
        }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit
            };
        }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public string sortingLayerName { get; set; } = "Default";
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component
    {
    }

    public struct LayerMask
    {
        private static readonly List<string> _names = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI"
        };

        public int value { get; set; }

        /// <summary>
        /// An unknown name is added at index 8 or later and that index is returned, so repeated
        /// calls give the same number. Unity returns -1 for names that are not defined.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            int index = _names.IndexOf(layerName);
            if (index >= 0) return index;
            while (_names.Count < 8) _names.Add("");
            _names.Add(layerName);
            return _names.Count - 1;
        }
    }
}
