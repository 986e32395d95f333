// Stand-in for the Unity engine (UnityEngine renderers and meshes), not the engine: written from this game's callers.
// Plain: values are kept and read back; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material _shared, _own;                 // _own: the per-renderer copy made by `material`
        MaterialPropertyBlock _block;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial { get => _shared; set => _shared = value; }

        /// <summary>The first read copies the shared material and puts the copy on this renderer.</summary>
        public Material material
        {
            get
            {
                if (_shared == null) return null;
                if (!ReferenceEquals(_shared, _own)) { _own = new Material(_shared); _shared = _own; }
                return _own;
            }
            set { _shared = value; _own = value; }
        }

        /// <summary>World box around the MeshFilter's mesh bounds (8 corners through the transform); a point at the object without a mesh.</summary>
        public Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var mesh = mf != null ? mf.sharedMesh : null;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Vector3 lo = mesh.bounds.min, hi = mesh.bounds.max;
                Vector3 mn = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), mx = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 p = transform.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z));
                    mn = new Vector3(Math.Min(mn.x, p.x), Math.Min(mn.y, p.y), Math.Min(mn.z, p.z));
                    mx = new Vector3(Math.Max(mx.x, p.x), Math.Max(mx.y, p.y), Math.Max(mx.z, p.z));
                }
                return new Bounds((mn + mx) * 0.5f, mx - mn);
            }
        }

        /// <summary>Copies the block's values (null clears them).</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { _block = null; return; }
            _block = new MaterialPropertyBlock();
            properties.CopyTo(_block);
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh _shared, _own;
        public Mesh sharedMesh { get => _shared; set => _shared = value; }

        /// <summary>The first read copies the shared mesh (or makes an empty one) and puts the copy on this filter.</summary>
        public Mesh mesh
        {
            get
            {
                if (_shared == null) _shared = new Mesh();
                if (!ReferenceEquals(_shared, _own)) { _own = new Mesh(_shared); _shared = _own; }
                return _own;
            }
            set { _shared = value; _own = value; }
        }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    /// <summary>
    /// Mesh data. Arrays are only ever replaced, never changed in place, so a member-wise copy
    /// (Object.Instantiate) is a full copy. One submesh (index 0).
    /// </summary>
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Color[] _colors = new Color[0];
        int[] _indices = new int[0];
        MeshTopology _topology = MeshTopology.Triangles;

        public Mesh() { }
        internal Mesh(Mesh src)
        {
            name = src.name + " Instance";
            _vertices = src._vertices; _normals = src._normals; _uv = src._uv; _colors = src._colors;
            _indices = src._indices; _topology = src._topology; bounds = src.bounds;
        }

        public Bounds bounds { get; set; }
        public int vertexCount => _vertices.Length;

        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = Copy(value); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = Copy(value); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = Copy(value); }
        public Color[] colors { get => (Color[])_colors.Clone(); set => _colors = Copy(value); }
        /// <summary>Setting recalculates the bounds, as Unity does.</summary>
        public int[] triangles
        {
            get => _topology == MeshTopology.Triangles ? (int[])_indices.Clone() : new int[0];
            set => SetIndices(value, MeshTopology.Triangles, 0);
        }

        public void SetVertices(List<Vector3> inVertices) => _vertices = inVertices.ToArray();
        public void SetColors(List<Color> inColors) => _colors = inColors.ToArray();
        /// <summary>
        /// Unity accepts uv channels 0 to 7; this stub keeps channel 0 only and throws for any
        /// other.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel != 0) throw new ArgumentOutOfRangeException(nameof(channel), "the stand-in keeps uv channel 0 only");
            _uv = uvs.ToArray();
        }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) => SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh, calculateBounds);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true) => SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds);
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true) => SetIndices(indices.ToArray(), topology, submesh, calculateBounds);
        /// <summary>
        /// The indices are stored without being checked against vertexCount, unlike Unity, which
        /// rejects indices that point past the vertices and logs an error.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true)
        {
            if (submesh != 0) throw new ArgumentOutOfRangeException(nameof(submesh), "the stand-in keeps one submesh");
            _indices = Copy(indices); _topology = topology;
            if (calculateBounds) RecalculateBounds();
        }

        public void Clear(bool keepVertexLayout = true)
        {
            _vertices = new Vector3[0]; _normals = new Vector3[0]; _uv = new Vector2[0]; _colors = new Color[0];
            _indices = new int[0]; _topology = MeshTopology.Triangles; bounds = default;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            Vector3 mn = _vertices[0], mx = _vertices[0];
            foreach (var v in _vertices)
            {
                mn = new Vector3(Math.Min(mn.x, v.x), Math.Min(mn.y, v.y), Math.Min(mn.z, v.z));
                mx = new Vector3(Math.Max(mx.x, v.x), Math.Max(mx.y, v.y), Math.Max(mx.z, v.z));
            }
            bounds = new Bounds((mn + mx) * 0.5f, mx - mn);
        }

        public void MarkDynamic() { }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
    }

    /// <summary>Per-renderer values; a renderer copies them at SetPropertyBlock.</summary>
    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        public void SetFloat(string name, float value) => _floats[name] = value;
        public void SetColor(string name, Color value) => _colors[name] = value;
        public void SetTexture(string name, Texture value) => _textures[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var v) ? v : 0f;
        public Color GetColor(string name) => _colors.TryGetValue(name, out var v) ? v : default;
        public Texture GetTexture(string name) => _textures.TryGetValue(name, out var v) ? v : null;
        public void Clear() { _floats.Clear(); _colors.Clear(); _textures.Clear(); }

        internal void CopyTo(MaterialPropertyBlock d)
        {
            foreach (var kv in _floats) d._floats[kv.Key] = kv.Value;
            foreach (var kv in _colors) d._colors[kv.Key] = kv.Value;
            foreach (var kv in _textures) d._textures[kv.Key] = kv.Value;
        }
    }

    /// <summary>Colliders are plain components here: the game only adds (CreatePrimitive) and removes them.</summary>
    public class Collider : Component { }
    public class BoxCollider : Collider { }
    public class SphereCollider : Collider { }
    public class CapsuleCollider : Collider { }
    public class MeshCollider : Collider { }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];

        public int positionCount { get => _positions.Length; set => Array.Resize(ref _positions, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
    public enum CullMode { Off = 0, Front = 1, Back = 2 }
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
}
