/*
 * Draws debug wireframes for both fighters into one line mesh, rebuilt from scratch every
 * LateUpdate while the layer is on. DrawFighter sets the shared _color field and then calls
 * Capsule, Circle or Line. Those append vertices, colours and index pairs to three reused lists,
 * which LateUpdate copies into the mesh. Each primitive reads _color when it appends, so the
 * colour must be set before the shapes it applies to.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace YesilcamFighters
{
    /// <summary>
    /// F2 ile açılıp kapanan, dövüşçülerin savunma kutularını, saldırı kutularını ve itme
    /// mesafesini çizgilerle çizen hata ayıklama katmanı. Çizgi ağı çalışma anında kurulur.
    /// </summary>
    public class CombatDebugDraw : MonoBehaviour
    {
        public FightSimulation sim;
        public bool visible;

        /// <summary>
        /// The three lists are parallel: vertex k has colour k, and each consecutive index pair
        /// forms one line segment. They are cleared rather than reallocated each frame.
        /// </summary>
        readonly List<Vector3> _verts = new List<Vector3>();
        readonly List<Color> _colors = new List<Color>();
        readonly List<int> _indices = new List<int>();
        Mesh _mesh;
        MeshRenderer _renderer;
        Color _color;

        void Awake()
        {
            var go = new GameObject("CombatDebugLines");
            go.transform.SetParent(transform, false);
            go.layer = 2; // Ignore Raycast: kutucuklar hiçbir sorgunun parçası değil

            _mesh = new Mesh { name = "CombatDebugLines" };
            // MarkDynamic marks the mesh buffers as frequently rewritten, which matches the full
            // rebuild in LateUpdate.
            _mesh.MarkDynamic();

            var mf = go.AddComponent<MeshFilter>();
            mf.sharedMesh = _mesh;
            _renderer = go.AddComponent<MeshRenderer>();
            _renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _renderer.receiveShadows = false;

            // Derinlik testi kapalı: kutucuklar dövüşçünün arkasında kalsa da üstten görünür.
            var mat = new Material(Shader.Find("Hidden/Internal-Colored")) { hideFlags = HideFlags.DontSave };
            mat.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
            mat.SetInt("_ZWrite", 0);
            mat.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            // Queue 4000 comes after the opaque and transparent queues, so the lines draw over the
            // rest of the scene.
            mat.renderQueue = 4000;
            _renderer.sharedMaterial = mat;
        }

        // The mesh and the DontSave material are made at run time, so they go with the component.
        void OnDestroy()
        {
            Destroy(_mesh);
            if (_renderer) Destroy(_renderer.sharedMaterial);
        }

        void Update()
        {
            if (Keyboard.current != null && Keyboard.current.f2Key.wasPressedThisFrame)
                visible = !visible;
        }

        void LateUpdate()
        {
            // While hidden, the whole rebuild is skipped and the renderer shows nothing.
            _renderer.enabled = visible && sim != null;
            if (!_renderer.enabled) return;

            _verts.Clear();
            _colors.Clear();
            _indices.Clear();

            DrawFighter(sim.fighter1);
            DrawFighter(sim.fighter2);

            _mesh.Clear();
            _mesh.SetVertices(_verts);
            _mesh.SetColors(_colors);
            _mesh.SetIndices(_indices, MeshTopology.Lines, 0);
            // A fixed 1000-unit cube stands in for computed bounds, so frustum culling never hides
            // the lines wherever the fighters stand.
            _mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000f);
        }

        void DrawFighter(FighterController f)
        {
            if (f == null) return;

            // Savunma kutuları: dokunulmazken gri, değilken yeşil
            var h = f.hurtboxes;
            // The hurtbox colour is chosen once per fighter. Any capsule for which GetCapsule
            // returns false is skipped.
            if (h != null)
            {
                _color = h.invulnerable
                    ? new Color(0.6f, 0.6f, 0.6f)
                    : new Color(0.2f, 1f, 0.3f);
                for (int i = 0; i < h.Count; i++)
                    if (h.GetCapsule(i, out var a, out var b, out var r))
                        Capsule(a, b, r);
            }

            // Saldırı kutuları: hazırlık turuncu, aktif kırmızı
            if (f.State == FighterState.Attack && f.CurrentMove != null)
            {
                var move = f.CurrentMove;
                // Only two phases are drawn, and both use the same capsule: active frames in red,
                // and frames before move.startup in orange. Recovery frames draw no hitbox.
                if (f.HitboxActive)
                {
                    _color = Color.red;
                    Capsule(f.HitboxStart, f.HitboxCenter, move.hitboxRadius);
                }
                else if (f.StateFrame < move.startup)
                {
                    _color = new Color(1f, 0.6f, 0f);
                    Capsule(f.HitboxStart, f.HitboxCenter, move.hitboxRadius);
                }
            }

            // İtme/ara mesafesi kutusu
            _color = new Color(0.3f, 0.6f, 1f);
            Vector3 p = f.transform.position;
            float r0 = f.PushRadius;
            Line(p + new Vector3(-r0, 0.02f, 0), p + new Vector3(r0, 0.02f, 0));
            Line(p + new Vector3(-r0, 0.02f, 0), p + new Vector3(-r0, 0.3f, 0));
            Line(p + new Vector3(r0, 0.02f, 0), p + new Vector3(r0, 0.3f, 0));
        }

        void Line(Vector3 a, Vector3 b)
        {
            // Indices equal the vertex count before each add, so every segment gets two vertices
            // of its own. No vertex is shared, and each line keeps the colour that was current
            // when it was added.
            _indices.Add(_verts.Count); _verts.Add(a); _colors.Add(_color);
            _indices.Add(_verts.Count); _verts.Add(b); _colors.Add(_color);
        }

        void Circle(Vector3 c, Vector3 n, float r)
        {
            // u and v form a basis perpendicular to n. When n is nearly vertical (|n.y| ≥ 0.9),
            // crossing with up would shrink toward zero, so right is used instead.
            Vector3 u = Vector3.Cross(n, Mathf.Abs(n.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
            Vector3 v = Vector3.Cross(n, u);
            const int seg = 16;
            Vector3 prev = c + u * r;
            // The ring uses 16 segments of 22.5° each. The loop runs through i = seg, so the last
            // point lands back on c+u·r and closes the ring.
            for (int i = 1; i <= seg; i++)
            {
                float a = i / (float)seg * Mathf.PI * 2f;
                Vector3 o = c + (u * Mathf.Cos(a) + v * Mathf.Sin(a)) * r;
                Line(prev, o);
                prev = o;
            }
        }

        void Sphere(Vector3 c, float r) { Circle(c, Vector3.up, r); Circle(c, Vector3.right, r); Circle(c, Vector3.forward, r); }

        void Capsule(Vector3 a, Vector3 b, float r)
        {
            // Below a squared length of 1e-6 (a length of 0.001) the axis is undefined, so a
            // degenerate capsule is drawn around the vertical axis.
            Vector3 n = (b - a).sqrMagnitude > 0.000001f ? (b - a).normalized : Vector3.up;
            Circle(a, n, r);
            Circle(b, n, r);
            Vector3 u = Vector3.Cross(n, Mathf.Abs(n.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
            Vector3 v = Vector3.Cross(n, u);
            // Four side lines at 90° steps join the two end rings. No hemispherical caps are
            // drawn, so the outline reads as an open cylinder of radius r.
            Line(a + u * r, b + u * r); Line(a - u * r, b - u * r);
            Line(a + v * r, b + v * r); Line(a - v * r, b - v * r);
        }
    }
}
