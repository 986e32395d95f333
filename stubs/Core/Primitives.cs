// Stand-in for the Unity engine (primitive meshes), not the engine: written from this game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    /// <summary>Small real meshes for GameObject.CreatePrimitive, with a MeshFilter, a MeshRenderer and a Collider.</summary>
    static class Primitives
    {
        internal static GameObject Create(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            var mesh = new Mesh { name = type.ToString() };
            var v = new List<Vector3>(); var uv = new List<Vector2>(); var tri = new List<int>();
            switch (type)
            {
                case PrimitiveType.Quad:
                    Face(v, uv, tri, new Vector3(-0.5f, -0.5f, 0), Vector3.right, Vector3.up);
                    g.AddComponent<MeshCollider>();
                    break;
                case PrimitiveType.Cube:
                    var c = new Vector3(-0.5f, -0.5f, -0.5f);
                    Face(v, uv, tri, c, Vector3.right, Vector3.up);                                   // front (-z)
                    Face(v, uv, tri, new Vector3(0.5f, -0.5f, 0.5f), Vector3.left, Vector3.up);      // back
                    Face(v, uv, tri, new Vector3(-0.5f, -0.5f, 0.5f), Vector3.back, Vector3.up);     // left
                    Face(v, uv, tri, new Vector3(0.5f, -0.5f, -0.5f), Vector3.forward, Vector3.up);  // right
                    Face(v, uv, tri, new Vector3(-0.5f, 0.5f, -0.5f), Vector3.right, Vector3.forward); // top
                    Face(v, uv, tri, new Vector3(-0.5f, -0.5f, 0.5f), Vector3.right, Vector3.back);  // bottom
                    g.AddComponent<BoxCollider>();
                    break;
                case PrimitiveType.Sphere:
                    var ring = new List<Vector2>();
                    for (int i = 0; i <= 8; i++) { float a = Mathf.PI * i / 8f; ring.Add(new Vector2(Mathf.Sin(a) * 0.5f, -Mathf.Cos(a) * 0.5f)); }
                    Lathe(v, uv, tri, ring);
                    g.AddComponent<SphereCollider>();
                    break;
                // Plane and Capsule also come out as this cylinder. Unity builds a flat 10 by 10
                // plane with a MeshCollider, and a rounded capsule.
                default: // Cylinder and others: a 12-sided cylinder, 2 high
                    Lathe(v, uv, tri, new List<Vector2> { new Vector2(0, -1), new Vector2(0.5f, -1), new Vector2(0.5f, 1), new Vector2(0, 1) });
                    g.AddComponent<CapsuleCollider>();
                    break;
            }
            mesh.vertices = v.ToArray(); mesh.uv = uv.ToArray(); mesh.triangles = tri.ToArray();
            mesh.RecalculateBounds();
            g.AddComponent<MeshFilter>().sharedMesh = mesh;
            g.AddComponent<MeshRenderer>();
            return g;
        }

        static void Face(List<Vector3> v, List<Vector2> uv, List<int> tri, Vector3 o, Vector3 du, Vector3 dv)
        {
            int b = v.Count;
            v.Add(o); v.Add(o + du); v.Add(o + dv); v.Add(o + du + dv);
            uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(1, 0)); uv.Add(new Vector2(0, 1)); uv.Add(new Vector2(1, 1));
            tri.AddRange(new[] { b, b + 2, b + 1, b + 2, b + 3, b + 1 });
        }

        /// <summary>Turns a (radius, height) profile around the y axis in 12 steps.</summary>
        static void Lathe(List<Vector3> v, List<Vector2> uv, List<int> tri, List<Vector2> profile)
        {
            const int seg = 12;
            for (int s = 0; s <= seg; s++)
                for (int p = 0; p < profile.Count; p++)
                {
                    float a = 2f * Mathf.PI * s / seg;
                    v.Add(new Vector3(Mathf.Cos(a) * profile[p].x, profile[p].y, Mathf.Sin(a) * profile[p].x));
                    uv.Add(new Vector2(s / (float)seg, p / (float)(profile.Count - 1)));
                }
            int n = profile.Count;
            for (int s = 0; s < seg; s++)
                for (int p = 0; p < n - 1; p++)
                {
                    int a = s * n + p, b = a + 1, c = a + n, d = c + 1;
                    tri.AddRange(new[] { a, b, c, c, b, d });
                }
        }
    }
}
