/*
 * Builds and animates the fight scene's backdrop layer in Start: a cylindrical panorama mesh on
 * the backdrop renderer, plus procedural spectators, laundry, bulbs, pots, dust, gulls and ferry
 * smoke, all under one "Ambience" root. ApplyTime handles time-of-day changes by recording from/to
 * values for tint, sun, bulb level and ambient scale. Update then advances _blend, and StepTime
 * interpolates those values and writes RenderSettings ambient values, which OnDestroy restores.
 * SetArena swaps textures, the floor, the parapet colour and the sea-only objects, then reapplies
 * the current phase instantly. Simulation, match and death-blow events drive spectator reactions
 * and scare the gulls, while a render-pipeline callback moves the far layer with the game camera
 * for parallax.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace YesilcamFighters
{
    /// <summary>
    /// ARENA — İstanbul terası ve seçilebilen diğer arenaların ortam katmanı: silindirik manzara
    /// (kamerayı paralaksla izler), gün evresine göre ışık/renk, seyirciler, çamaşır, ampuller,
    /// saksılar, toz, martılar ve vapur dumanı.
    ///
    /// ARENA SEÇİMİ: SetArena(index) — 0 = İstanbul terası, 1..N = arenas dizisi. Her arena kendi
    /// manzara görsellerini, zemin dokusunu ve korkuluk rengini getirir; denizsiz arenalarda martılar
    /// ve vapur dumanı gizlenir.
    ///
    /// Zaman: menü ve raunt 2 günbatımı; raunt 1 gündüz, raunt 3 gece.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public class ArenaAmbience : MonoBehaviour
    {
        /// <summary>
        /// The kind selects each spectator's motion in UpdateSpectators: Ayyas sways, Teyze rocks
        /// slowly, Kedi breathes and can flee on a final death blow, and Tavla, Cayci and Simitci
        /// make occasional small hops.
        /// </summary>
        public enum SpectatorKind { Tavla, Teyze, Cayci, Ayyas, Simitci, Kedi }

        [Header("Bağlantılar")]
        public FightSimulation sim;
        public MatchManager    match;
        public DeathBlowDirector deathBlow;
        /// <summary>
        /// Start captures its colour and intensity; the ApplyTime intensity targets are scaled from
        /// that starting intensity, e.g. 1.15× for day and 0.55× for night.
        /// </summary>
        public Light     sun;
        /// <summary>
        /// At Start it is reparented under the far layer, and its mesh is replaced by the panorama
        /// cylinder when it has a MeshFilter.
        /// </summary>
        public Renderer  backdrop;             // terasın üzerindeki "Backdrop" kuadı — manzara orada
        /// <summary>
        /// NewSprite builds every sprite, additive, smoke and dust material from this shader and
        /// sets its blend, ZWrite and cutoff floats.
        /// </summary>
        public Shader    spriteShader;         // SpriteDepth.shader (seyirci/sprite malzemeleri için)

        [Header("Manzaralar")]                 // terasın manzaraları; arena seçilince o arenanınkilerle
        public Texture2D dayTexture;           //   değiştirilir, terasa dönünce geri yüklenir
        public Texture2D sunsetTexture;
        public Texture2D nightTexture;
        /// <summary>
        /// Start records its shared texture and tiling as the terrace defaults; SetArena writes
        /// through floor.material.
        /// </summary>
        public Renderer  floor;                // zemin (arenaya göre dokusu değişir)
        Transform _gullRoot, _smokeRoot;       // seçimle gizlenir (denizsiz arenalarda yok)
        /// <summary>
        /// Terrace defaults, copied in Start after the panorama is built; SetArena restores these
        /// when index 0 is chosen.
        /// </summary>
        Texture2D _baseDay, _baseSunset, _baseNight, _baseFloor;
        Vector2   _baseFloorTiling;
        Color     _baseParapet;

        /// <summary>
        /// Index last passed to SetArena after clamping; 0 is the terrace, and k ≥ 1 means arenas[k
        /// - 1].
        /// </summary>
        public int CurrentArena { get; private set; }

        /// <summary>
        /// _root holds every built object; _far is the parallax layer moved in OnBeginCamera, which
        /// carries the backdrop and the ferry smoke.
        /// </summary>
        Transform _root, _far;
        /// <summary>
        /// World position of the far layer at creation, the origin that the camera offset is added
        /// to each frame.
        /// </summary>
        Vector3   _farBase;
        /// <summary>
        /// Per-renderer material taken from backdrop.material, so property writes affect only the
        /// backdrop; it stays null without a backdrop, and every write in ApplyTime and SetArena
        /// checks for that.
        /// </summary>
        Material  _backdropMat;
        /// <summary>
        /// Phase currently targeted by ApplyTime; during a blend it already holds the new phase.
        /// </summary>
        TimeOfDay _time;
        /// <summary>
        /// Transition progress from 0 to 1, where 1 means no blend is running; ApplyTime sets 0 for
        /// a timed change and Update advances it.
        /// </summary>
        float     _blend = 1f;
        /// <summary>
        /// Current colour multiplier for spectators, laundry, smoke and unlit bulbs, interpolated
        /// by StepTime.
        /// </summary>
        Color     _tint = Color.white;
        /// <summary>
        /// Ambient multiplier that StepTime applies on top of the scene's starting ambient values;
        /// it starts at 1.
        /// </summary>
        float     _amb = 1f;
        Color     _sunBaseColor; float _sunBaseIntensity;
        /// <summary>
        /// Endpoints of the running transition; ApplyTime takes the "from" values from the current
        /// state, so a change begun mid-blend continues from wherever the values stand.
        /// </summary>
        Color _tintFrom, _tintTo, _sunFrom, _sunTo; float _sunIFrom, _sunITo, _lightsFrom, _lightsTo;
        float _lights;                                 // 0-1 ampul seviyesi

        // Sahnenin başlangıçtaki ortam ışığı; gün evresi çarpanıyla ölçeklenir.
        float _ambBaseIntensity; Color _ambBaseLight, _ambBaseSky, _ambBaseEq, _ambBaseGround;
        /// <summary>
        /// Ambient multiplier endpoints for the current transition.
        /// </summary>
        float _ambFrom, _ambTo;

        /// <summary>
        /// Shared materials: a plain sprite for ropes, an additive dot for bulb glows, an alpha dot
        /// for smoke with a very low cutoff so faint edges still draw, and an additive dot for
        /// dust.
        /// </summary>
        Material  _spriteMat, _additiveMat, _smokeMat, _dustMat;
        /// <summary>
        /// Soft round 64×64 texture from MakeDot, used by glows, smoke and dust.
        /// </summary>
        Texture2D _dot;

        [Header("Seyirciler")]
        public SpectatorDef[] spectators = new SpectatorDef[0];
        /// <summary>
        /// Runtime spectators, in the same order as the usable definitions.
        /// </summary>
        readonly List<Spectator> _specs = new List<Spectator>();

        [Header("Arenalar (0 = İstanbul terası; diğerleri seçimle değişir)")]
        public ArenaDef[] arenas = new ArenaDef[0];
        /// <summary>
        /// Renderers whose colour SetArena sets; only the first one's shared colour is kept as the
        /// terrace default.
        /// </summary>
        public Renderer[] parapet = new Renderer[0];
        /// <summary>
        /// Whether the current arena has sea; ApplyTime reads it to zero the sun glow and dim the
        /// sparkle for inland arenas.
        /// </summary>
        bool _seaArena = true;

        /// <summary>
        /// Transforms rocked by UpdateSwingers: laundry pegs and pot plants.
        /// </summary>
        readonly List<Swinger>  _swingers = new List<Swinger>();
        /// <summary>
        /// _bulbs and _glows are filled in pairs, so index i of each list belongs to the same bulb.
        /// </summary>
        readonly List<Renderer> _bulbs = new List<Renderer>(), _glows = new List<Renderer>();
        readonly List<Gull>     _gulls = new List<Gull>();

        // Gün evresine göre renklendirilen çamaşırlar ve vapur dumanları.
        readonly Dictionary<Renderer, Color> _tinted = new Dictionary<Renderer, Color>();
        /// <summary>
        /// Ferry smoke particle renderers, tinted every frame in Update.
        /// </summary>
        readonly List<Renderer> _smokes = new List<Renderer>();

        /// <summary>
        /// One block is reused for every per-renderer colour write; it is refilled with _Color
        /// before each SetPropertyBlock call.
        /// </summary>
        MaterialPropertyBlock _mpb;
        /// <summary>
        /// All layout draws happen in Start, before any event handler is subscribed, so later
        /// runtime draws from the same generator do not change the layout.
        /// </summary>
        System.Random _rng = new System.Random(1234);     // sabit tohum: her açılışta aynı yerleşim
        /// <summary>
        /// Returns a value in [0, 1); the overload maps it linearly into [a, b), e.g. R(2f, 6f)
        /// with a draw of 0.25 gives 3.
        /// </summary>
        float R()              { return (float)_rng.NextDouble(); }
        float R(float a, float b) { return a + (b - a) * R(); }

        [Tooltip("Menüde ve raunt 2'de kullanılan saat.")]
        public TimeOfDay menuTime = TimeOfDay.Sunset;
        /// <summary>
        /// Length of a timed phase change; Update divides by it with a floor of 0.01 s, so zero or
        /// negative values finish the change in about one frame.
        /// </summary>
        public float timeBlendSeconds = 2.5f;

        [Header("Paralaks")]
        [Tooltip("Manzaranın kamerayı izleme oranı (1 = sabit görünür, 0 = gerçek 30 m uzaklık).")]
        [Range(0f, 1f)] public float farFollow = 0.85f;

        [Header("Rüzgâr")]
        public float wind = 1f;

        void Start()
        {
            _mpb = new MaterialPropertyBlock();
            // The scene's ambient settings are captured before any ApplyTime call, so StepTime
            // scales from untouched values and OnDestroy can put them back.
            _ambBaseIntensity = RenderSettings.ambientIntensity;
            _ambBaseLight = RenderSettings.ambientLight;
            _ambBaseSky = RenderSettings.ambientSkyColor; _ambBaseEq = RenderSettings.ambientEquatorColor; _ambBaseGround = RenderSettings.ambientGroundColor;
            if (sun != null) { _sunBaseColor = sun.color; _sunBaseIntensity = sun.intensity; }

            // Every built object hangs under this child, which is local to this component's
            // transform.
            _root = new GameObject("Ambience").transform; _root.SetParent(transform, false);
            _dot = MakeDot(64);
            // _spriteMat has no texture and is used for ropes; the other three use the dot
            // texture.
            _spriteMat  = NewSprite(null, false);
            _additiveMat = NewSprite(_dot, true);
            _smokeMat   = NewSprite(_dot, false); _smokeMat.SetFloat("_Cutoff", 0.01f);
            _dustMat    = NewSprite(_dot, true);

            // SetupFar must run first: it creates _far, which BuildFerrySmoke parents to, and
            // _backdropMat, which the later ApplyTime call needs.
            SetupFar();
            BuildSpectators();
            BuildLaundry(); BuildStringLights(); BuildPots(); BuildDust(); BuildGulls();

            // Terasın varsayılanları: arena seçimi bunları geçici olarak değiştirir.
            _baseDay = dayTexture; _baseSunset = sunsetTexture; _baseNight = nightTexture;
            // The floor texture is read from the shared material, so SetArena's later per-renderer
            // copy can always switch back to it.
            if (floor != null) { _baseFloor = (Texture2D)floor.sharedMaterial.mainTexture; _baseFloorTiling = floor.sharedMaterial.mainTextureScale; }
            if (parapet.Length != 0 && parapet[0] != null) _baseParapet = parapet[0].sharedMaterial.color;
            // MakePanorama set Mirror/Clamp wrapping only on the terrace textures; arena textures
            // get the same here, so SetArena can swap them in without seams at the cylinder's
            // ends.
            foreach (var a in arenas)
                foreach (var tex in new[] { a.day, a.sunset, a.night })
                    if (tex != null) { tex.wrapModeU = TextureWrapMode.Mirror; tex.wrapModeV = TextureWrapMode.Clamp; }
            // The instant apply shows the menu look at once and fills the from/to fields that
            // StepTime uses.
            ApplyTime(menuTime, true);

            // Arena seçimi kalıcı — son seçimle aç.
            GameSettings.Load();
            // A stored index outside 1..ArenaCount−1 is ignored, leaving the terrace that was just
            // applied; 0 needs no call.
            if (GameSettings.Arena > 0 && GameSettings.Arena < ArenaCount) SetArena(GameSettings.Arena);
            // Handlers are hooked last, after every list they touch has been filled.
            if (sim != null)        sim.OnContact += OnContact;
            if (match != null)      { match.OnRoundIntro += OnRoundIntro; match.OnRoundEnd += OnRoundEnd; }
            if (deathBlow != null)  deathBlow.OnImpact += OnDeathBlowImpact;
            // The parallax hook is a static event, so OnDestroy must remove it to stop calls into
            // a destroyed component.
            RenderPipelineManager.beginCameraRendering += OnBeginCamera;
        }

        void OnDestroy()
        {
            if (_mpb != null)        // Start çalıştıysa ortam ışığını ilk haline döndür
            {
                RenderSettings.ambientIntensity = _ambBaseIntensity;
                RenderSettings.ambientLight = _ambBaseLight;
                RenderSettings.ambientSkyColor = _ambBaseSky; RenderSettings.ambientEquatorColor = _ambBaseEq; RenderSettings.ambientGroundColor = _ambBaseGround;
            }
            RenderPipelineManager.beginCameraRendering -= OnBeginCamera;
            if (sim != null)        sim.OnContact -= OnContact;
            if (match != null)      { match.OnRoundIntro -= OnRoundIntro; match.OnRoundEnd -= OnRoundEnd; }
            if (deathBlow != null)  deathBlow.OnImpact -= OnDeathBlowImpact;
        }

        /// <summary>
        /// Returns a new material on each call. Additive materials draw at queue 3100, after the
        /// alpha-blended ones at 3000, and neither kind writes depth; laundry and bulbs later
        /// override ZWrite and the queue.
        /// </summary>
        Material NewSprite(Texture tex, bool additive)
        {
            var m = new Material(spriteShader);
            if (tex != null) m.SetTexture("_MainTex", tex);
            if (additive)
            {
                m.SetFloat("_SrcBlend", 1); m.SetFloat("_DstBlend", 1);   // One One
                // A cutoff of 0 keeps every additive pixel, however dim.
                m.SetFloat("_ZWrite", 0); m.SetFloat("_Cutoff", 0);
                m.renderQueue = 3100;
            }
            else
            {
                m.SetFloat("_SrcBlend", 5); m.SetFloat("_DstBlend", 10);  // SrcAlpha OneMinusSrcAlpha
                m.SetFloat("_ZWrite", 0); m.SetFloat("_Cutoff", 0.03f);
                m.renderQueue = 3000;
            }
            return m;
        }

        /// <summary>
        /// Builds an n×n radial falloff: v = 1 − distance from the centre in [-1, 1] space and
        /// alpha = v². For n = 64, pixel (32, 32) gets about 243, and anything outside the
        /// inscribed circle gets 0; all four channels hold the same value.
        /// </summary>
        static Texture2D MakeDot(int n)
        {
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            var px = new Color32[n * n];
            for (int y = 0; y < n; y++) for (int x = 0; x < n; x++)
            {
                // Pixel centres map into −1..1; for n = 64, x = 0 gives −0.984 and x = 63 gives
                // 0.984.
                float dx = (x + 0.5f) / n * 2f - 1f, dy = (y + 0.5f) / n * 2f - 1f;
                float v = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                byte a = (byte)(v * v * 255);
                px[y * n + x] = new Color32(a, a, a, a);
            }
            t.SetPixels32(px); t.Apply();
            return t;
        }

        /// <summary>
        /// Opaque lit material found by shader name at runtime, used for pots and gulls; the low
        /// smoothness keeps the surfaces matte.
        /// </summary>
        Material Lit(Color c)
        {
            var m = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            m.SetColor("_BaseColor", c);
            m.SetFloat("_Smoothness", 0.15f);
            return m;
        }

        /// <summary>
        /// Creates a primitive without its collider, places it locally under parent with shadow
        /// casting off, and assigns a shared material, so many pieces can reuse one material.
        /// </summary>
        GameObject Prim(PrimitiveType t, string name, Transform parent, Vector3 lpos, Vector3 lscale, Material mat)
        {
            var go = GameObject.CreatePrimitive(t); go.name = name;
            // Destroy is deferred to the end of the frame, so the collider still exists briefly
            // after this returns.
            Destroy(go.GetComponent<Collider>());
            go.transform.SetParent(parent, false);
            go.transform.localPosition = lpos; go.transform.localScale = lscale;
            var r = go.GetComponent<Renderer>(); r.sharedMaterial = mat; r.shadowCastingMode = ShadowCastingMode.Off;
            return go;
        }

        // ---------------------------------------------------------- manzara
        const float PanoRadius = 30f;
        const float PanoBottom = -8.05f;
        const float PanoHeight = 30.86f;
        /// <summary>
        /// Radians of arc per unit of u: u = 0.5 + angle / 2.4, so one texture width spans 2.4 rad
        /// (about 137.5°) and angle 0 sits at u = 0.5.
        /// </summary>
        const float PanoRadPerU = 2.4f;
        /// <summary>
        /// Half the arc in degrees; ±150° gives u from about −0.59 to 1.59, and mirror wrapping
        /// fills the parts outside 0..1 by reflecting the image.
        /// </summary>
        const float PanoHalfAngle = 150f;

        void SetupFar()
        {
            // _farBase is recorded before any camera offset, because OnBeginCamera adds its
            // offsets to it.
            _far = new GameObject("FarLayer").transform; _far.SetParent(_root, false); _farBase = _far.position;
            if (backdrop != null)
            {
                // Passing true keeps the backdrop where it is during reparenting; MakePanorama
                // then resets its local transform to identity.
                backdrop.transform.SetParent(_far, true);          // manzara paralaks katmanında
                _backdropMat = backdrop.material;
                MakePanorama();
            }
            // Smoke is built even without a backdrop, because PanoPoint places it on the same
            // cylinder either way.
            BuildFerrySmoke();
        }

        /// <summary>
        /// Manzara, 30 m yarıçaplı, ±150°'lik silindirik bir yüzeye gerilir (120 dilim × 2 kat).
        /// Yatay dokular aynalanır, dikeyde kenar sabitlenir.
        /// </summary>
        void MakePanorama()
        {
            // Without a MeshFilter, the backdrop keeps its own mesh and the texture wrap modes are
            // left unchanged.
            var mf = backdrop.GetComponent<MeshFilter>(); if (mf == null) return;
            const int segs = 120;
            // Three rings: the bottom at v = 0 and two rings at v = 1. Vertical wrapping is
            // clamped, so the upper band from 22.81 to 47.81 stretches the top texture row upward.
            float[] vs = { PanoBottom, 22.81f, 47.81f };
            float[] vt = { 0f, 1f, 1f };
            var verts = new List<Vector3>(); var uvs = new List<Vector2>(); var tris = new List<int>();
            for (int i = 0; i <= segs; i++)
            {
                // 121 columns cover −150° to +150° in 2.5° steps.
                float ang = Mathf.Lerp(-PanoHalfAngle, PanoHalfAngle, i / (float)segs) * Mathf.Deg2Rad;
                float u = 0.5f + ang / PanoRadPerU;
                for (int r = 0; r < vs.Length; r++)
                {
                    // Sine for x and cosine for z put angle 0 straight ahead on +z, 30 m away.
                    verts.Add(new Vector3(Mathf.Sin(ang) * PanoRadius, vs[r], Mathf.Cos(ang) * PanoRadius));
                    uvs.Add(new Vector2(u, vt[r]));
                }
            }
            int rows = vs.Length;
            for (int i = 0; i < segs; i++)
                for (int r = 0; r < rows - 1; r++)
                {
                    // Vertices are stored column by column with rows consecutive: a and b are one
                    // column's lower and upper vertices, and c and d are the next column's.
                    int a = i * rows + r, b = a + 1, c = a + rows, d = c + 1;
                    // Kamera silindirin içinden bakar.
                    tris.Add(a); tris.Add(b); tris.Add(c); tris.Add(c); tris.Add(b); tris.Add(d);
                }
            var m = new Mesh { name = "IstanbulPanorama" };
            m.SetVertices(verts); m.SetUVs(0, uvs); m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            mf.sharedMesh = m;
            // An identity local transform makes the mesh's own 30 m radius its true size relative
            // to the far layer.
            backdrop.transform.localPosition = Vector3.zero;
            backdrop.transform.localRotation = Quaternion.identity;
            backdrop.transform.localScale = Vector3.one;
            // Horizontal mirroring covers the u range beyond [0, 1], and vertical clamping gives
            // the stretched top band.
            foreach (var t in new[] { dayTexture, sunsetTexture, nightTexture })
                if (t != null) { t.wrapModeU = TextureWrapMode.Mirror; t.wrapModeV = TextureWrapMode.Clamp; }
        }

        /// <summary>Panoramadaki (u, v) doku konumuna karşılık gelen, yüzeyden biraz içeride yerel nokta.</summary>
        static Vector3 PanoPoint(float u, float v, float inset = 0.3f)
        {
            // Inverts MakePanorama's mapping: u = 0.5 gives angle 0, and v maps linearly from
            // PanoBottom to the v = 1 ring; the inset pulls the point toward the axis so objects
            // sit in front of the image.
            float ang = (u - 0.5f) * PanoRadPerU;
            float r = PanoRadius - inset;
            return new Vector3(Mathf.Sin(ang) * r, PanoBottom + v * PanoHeight, Mathf.Cos(ang) * r);
        }

        void OnBeginCamera(ScriptableRenderContext ctx, Camera cam)
        {
            // Scene-view and preview cameras are skipped; this runs for each game camera just
            // before it renders.
            if (_far == null || cam == null || cam.cameraType != CameraType.Game) return;
            Vector3 p = cam.transform.position;
            // The layer moves by farFollow times the camera's x and y offsets, with y measured
            // from 1.45. For example, camera x = 2 with 0.85 shifts the layer by 1.7, so relative
            // to the camera the panorama moves only 0.3. Depth is not followed.
            _far.position = _farBase + new Vector3(p.x * farFollow, (p.y - 1.45f) * farFollow, 0f);
        }

        // ------------------------------------------------- arenalar (manzaralar + hava)
        void OnRoundIntro(int round)
        {
            // Round 1 and below is day, round 2 is sunset, and round 3 and above is night; the
            // change blends over timeBlendSeconds.
            ApplyTime(round <= 1 ? TimeOfDay.Day : round == 2 ? TimeOfDay.Sunset : TimeOfDay.Night, false);
            // Every spectator is reset, which also brings back a cat that fled.
            foreach (var s in _specs) s.ResetRound();
        }

        public void SetArena(int index)
        {
            // Out-of-range values are clamped rather than rejected: −3 becomes the terrace, and
            // too large an index becomes the last arena.
            index = Mathf.Clamp(index, 0, arenas.Length);
            CurrentArena = index;
            var def = index == 0 ? null : arenas[index - 1];
            // The terrace counts as a sea arena.
            bool sea = def == null || def.sea;
            dayTexture    = def != null ? def.day : _baseDay;
            sunsetTexture = def != null ? def.sunset : _baseSunset;
            nightTexture  = def != null ? def.night : _baseNight;
            if (_backdropMat != null)
            {
                // For the terrace a fixed 0.29 is used; arenas supply their own value.
                _backdropMat.SetFloat("_LeftCut", def != null ? def.leftCut : 0.29f);
                _backdropMat.SetFloat("_WaterAmp", sea ? 0.0018f : 0f);
                // Arena zoom is floored at 0.2; the terrace uses 1.
                _backdropMat.SetFloat("_Zoom", def != null ? Mathf.Max(0.2f, def.zoom) : 1f);
            }
            if (floor != null)
            {
                // .material gives the floor its own material instance, so the shared asset is not
                // edited.
                var fm = floor.material;
                fm.mainTexture = def != null && def.floor != null ? def.floor : _baseFloor;
                fm.mainTextureScale = def != null ? def.floorTiling : _baseFloorTiling;
                // The same texture and tiling are also written to _BaseMap when the shader has
                // that property, so shaders reading either name agree.
                if (fm.HasProperty("_BaseMap")) { fm.SetTexture("_BaseMap", fm.mainTexture); fm.SetTextureScale("_BaseMap", fm.mainTextureScale); }
            }
            foreach (var p in parapet)
                if (p != null) p.material.color = def != null ? def.parapetColor : _baseParapet;
            // Gulls and smoke are only wanted with sea; their roots are simply toggled, and both
            // checks allow for roots not yet built.
            if (_gullRoot) _gullRoot.gameObject.SetActive(sea);
            if (_smokeRoot) _smokeRoot.gameObject.SetActive(sea);
            _seaArena = sea;
            // Reapplies the current phase instantly, so the new textures and the sea-dependent
            // glow take effect at once; any running blend ends here.
            ApplyTime(_time, true);
        }

        /// <summary>
        /// Returns a display name: index 0 is fixed terrace text, and indices past the list give
        /// "?".
        /// </summary>
        public string ArenaName(int index)
        {
            if (index == 0) return "İSTANBUL TERASI";
            if (index > arenas.Length) return "?";
            return arenas[index - 1].name;
        }

        /// <summary>
        /// The terrace plus every ArenaDef.
        /// </summary>
        public int ArenaCount { get { return arenas.Length + 1; } }

        // ---------------------------------------------------------- saat
        Texture2D TexFor(TimeOfDay t) { return t == TimeOfDay.Night ? nightTexture : t == TimeOfDay.Day ? dayTexture : sunsetTexture; }

        /// <summary>
        /// Sets up a phase change: it writes the backdrop textures and phase-specific shader
        /// values, then stores from/to values for tint, sun, bulbs and ambient. With instant it
        /// applies the end state through StepTime(1); otherwise Update blends over
        /// timeBlendSeconds.
        /// </summary>
        void ApplyTime(TimeOfDay t, bool instant)
        {
            if (_backdropMat != null)
            {
                // The previous target is read from _MainTex2 only when no blend is running;
                // mid-blend it is null, so the texture switches at once while the lighting still
                // fades.
                var prev = _blend >= 1f && _backdropMat.HasProperty("_MainTex2") ? (Texture2D)_backdropMat.GetTexture("_MainTex2") : null;
                // With both slots holding the new texture, the backdrop shows it whatever _Blend
                // is; in the other branch _MainTex keeps the old view, _MainTex2 takes the new
                // one, and _Blend cross-fades between them.
                if (instant || prev == null) { _backdropMat.SetTexture("_MainTex", TexFor(t)); _backdropMat.SetTexture("_MainTex2", TexFor(t)); }
                else { _backdropMat.SetTexture("_MainTex", prev); _backdropMat.SetTexture("_MainTex2", TexFor(t)); }
                // Evreye göre parıltı, güneş/ay parlaması ve bulut.
                switch (t)
                {
                        case TimeOfDay.Day:
                               _backdropMat.SetColor("_SparkleColor", new Color(1, 1, .95f));
                               _backdropMat.SetFloat("_Sparkle", .45f);
                               _backdropMat.SetFloat("_SunGlow", 0f);
                               _backdropMat.SetFloat("_Cloud", .12f);                        // gündüz bulutları
                               break;
                        case TimeOfDay.Sunset:
                               _backdropMat.SetColor("_SparkleColor", new Color(1f, .8f, .5f));
                               _backdropMat.SetFloat("_Sparkle", .4f);
                               _backdropMat.SetFloat("_SunGlow", .22f);
                               _backdropMat.SetVector("_Sun", new Vector4(.856f, .505f, .05f, 0));   // güneş batıyor
                               _backdropMat.SetFloat("_Cloud", 0.1f);
                               break;
                        default:
                               _backdropMat.SetColor("_SparkleColor", new Color(1f, .85f, .55f));
                               _backdropMat.SetFloat("_Sparkle", .6f);
                               _backdropMat.SetFloat("_SunGlow", .15f);                        // ay parlaması
                               _backdropMat.SetVector("_Sun", new Vector4(.867f, .826f, .03f, 0));
                               _backdropMat.SetFloat("_Cloud", .06f);
                               break;
                }
            }
            // Denizsiz arenalarda parlama yok; gece yalnızca hafif parıltı.
            if (_backdropMat != null && !_seaArena)
            {
                _backdropMat.SetFloat("_SunGlow", 0f);
                _backdropMat.SetFloat("_Sparkle", t == TimeOfDay.Night ? .25f : 0);
            }

            _time = t;
            // 0 starts a timed transition that Update drives; 1 means the values are already at
            // their end state.
            _blend = instant ? 1f : 0f;
            if (_backdropMat != null) _backdropMat.SetFloat("_Blend", instant ? 1f : 0f);

            // The from value is the current state, so interrupting a blend continues smoothly from
            // where it stands.
            _ambFrom = _amb;
            // Ambient targets: 0.9 for sunset, 1.05 for day, and 0.45 for anything else.
            _ambTo = t == TimeOfDay.Sunset ? 0.9f : t == TimeOfDay.Day ? 1.05f : 0.45f;

            // Without a sun, the sun values fall back to white and 1; StepTime writes them only
            // when a sun exists.
            _tintFrom = _tint; _sunFrom = sun ? sun.color : Color.white; _sunIFrom = sun ? sun.intensity : 1f; _lightsFrom = _lights;
            switch (t)
            {
                case TimeOfDay.Day:
                    _tintTo = Color.white;
                    // The day sun is 15% brighter than the starting intensity, and the bulbs go
                    // fully off.
                    _sunTo = new Color(1f, .97f, .9f); _sunITo = _sunBaseIntensity * 1.15f;
                    _lightsTo = 0f;
                    break;
                case TimeOfDay.Sunset:
                    _tintTo = new Color(1f, .86f, .72f);
                    _sunTo = new Color(1f, .78f, .58f); _sunITo = _sunBaseIntensity;
                    _lightsTo = .45f;
                    break;
                default:
                    _tintTo = new Color(.55f, .6f, .85f);
                    _sunTo = new Color(.55f, .65f, 1f); _sunITo = _sunBaseIntensity * .55f;
                    _lightsTo = 1f;
                    break;
            }
            // A timed change leaves the values untouched here; the next Update frame applies the
            // first blend step.
            if (instant) StepTime(1f);
        }

        /// <summary>
        /// Writes the interpolated state for a fraction k in [0, 1]. Ambient colours are the
        /// starting values times el, which mixes 60% of the tint into white and scales by _amb. For
        /// example, at the end of a night change, tint (.55, .6, .85) and _amb .45 give el ≈ (.33,
        /// .34, .41).
        /// </summary>
        void StepTime(float k)
        {
            _tint = Color.Lerp(_tintFrom, _tintTo, k);
            if (sun != null) { sun.color = Color.Lerp(_sunFrom, _sunTo, k); sun.intensity = Mathf.Lerp(_sunIFrom, _sunITo, k); }
            _lights = Mathf.Lerp(_lightsFrom, _lightsTo, k);
            _amb = Mathf.Lerp(_ambFrom, _ambTo, k);
            Color el = Color.Lerp(Color.white, _tint, 0.6f) * _amb;
            // Intensity is scaled by _amb alone, separately from the colour scaling.
            RenderSettings.ambientIntensity = _ambBaseIntensity * _amb;
            RenderSettings.ambientLight = _ambBaseLight * el;
            RenderSettings.ambientSkyColor = _ambBaseSky * el; RenderSettings.ambientEquatorColor = _ambBaseEq * el; RenderSettings.ambientGroundColor = _ambBaseGround * el;
        }
        // ---------------------------------------------------------- seyirciler
        void BuildSpectators()
        {
            // Each texture holds two poses side by side, idle on the left and reaction on the
            // right; GetPixels32 needs the texture to be readable.
            foreach (var def in spectators)
            {
                if (def == null || def.texture == null) continue;
                var px = def.texture.GetPixels32();
                int w = def.texture.width, h = def.texture.height;
                int split = FindSplit(px, w, h);
                var nBounds = Bounds(px, w, h, 0, split);
                var rBounds = Bounds(px, w, h, split, w);
                // Both halves need opaque pixels; otherwise the spectator is skipped.
                if (nBounds.width <= 0 || rBounds.width <= 0) continue;

                // One scale serves both poses: the idle pose's pixel height maps to def.height,
                // e.g. 1.6 m over 320 px gives 0.005 m per pixel, so the reaction pose is drawn at
                // the same size.
                float mPerPx = def.height / nBounds.height;
                var s = new Spectator();
                s.kind = def.kind;
                s.home = def.position;
                // A random phase offsets the idle breathing, so spectators do not move in step.
                s.phase = R(0f, 10f);
                s.root = new GameObject("Seyirci_" + def.kind).transform;
                s.root.SetParent(_root, false); s.root.position = def.position;

                // Her iki poz da alt ortadan hizalanır: normal/tepki aynı yerde durur.
                s.body = new GameObject("Body").transform; s.body.SetParent(s.root, false);
                // Both quads share one material; the per-renderer colour comes from Tint's
                // property block.
                var mat = NewSprite(def.texture, false);
                s.idle  = SpriteQuad("Normal", s.body, def.texture, nBounds, mPerPx, mat);
                s.react = SpriteQuad("Tepki", s.body, def.texture, rBounds, mPerPx, mat);
                s.react.enabled = false;
                // The first fidget check comes 2–6 s after start.
                s.nextFidget = Time.time + R(2f, 6f);
                _specs.Add(s);
            }
        }

        /// <summary>Normal ve tepki pozlarını ayıran sütun: ortadaki bantta en az opak piksel içeren sütun.</summary>
        static int FindSplit(Color32[] px, int w, int h)
        {
            // Only columns from 35% to 65% of the width are scanned; e.g. w = 200 scans x =
            // 70..129. Strict less-than keeps the leftmost column among equal counts, and w / 2 is
            // the result only when the band is empty.
            int best = w / 2, bestCount = int.MaxValue;
            for (int x = (int)(w * .35f); x < (int)(w * .65f); x++)
            {
                int c = 0;
                // A pixel counts as opaque when its alpha is above 128, the same threshold that
                // Bounds uses.
                for (int y = 0; y < h; y++) if (px[y * w + x].a > 128) c++;
                if (c < bestCount) { bestCount = c; best = x; }
            }
            return best;
        }

        /// <summary>
        /// Finds the tight rectangle of opaque pixels in columns x0 up to, but not including, x1;
        /// it returns an empty rect of width 0 when there are none, which the caller uses to skip.
        /// </summary>
        static RectInt Bounds(Color32[] px, int w, int h, int x0, int x1)
        {
            int xMin = int.MaxValue, xMax = -1, yMin = int.MaxValue, yMax = -1;
            for (int y = 0; y < h; y++)
                for (int x = x0; x < x1; x++)
                    if (px[y * w + x].a > 128)
                    { if (x < xMin) xMin = x; if (x > xMax) xMax = x; if (y < yMin) yMin = y; if (y > yMax) yMax = y; }
            if (xMax < 0) return new RectInt();
            // Width and height are inclusive counts, so a single opaque pixel gives a 1×1 rect.
            return new RectInt(xMin, yMin, xMax - xMin + 1, yMax - yMin + 1);
        }

        /// <summary>Dokunun verilen bölgesini gösteren, alt ortadan pivotlu bir kuad.</summary>
        MeshRenderer SpriteQuad(string name, Transform parent, Texture2D tex, RectInt r, float mPerPx, Material mat)
        {
            // The size in metres is the rect's pixel size times mPerPx; the quad spans
            // −halfW..halfW by 0..h, so rotation and scale on the body act around the feet.
            float halfW = r.width * mPerPx * 0.5f, h = r.height * mPerPx;
            // RectInt.xMax is exclusive (xMin + width), so u1 reaches the right edge of the last
            // opaque pixel.
            float u0 = (float)r.xMin / tex.width, u1 = (float)r.xMax / tex.width;
            float v0 = (float)r.yMin / tex.height, v1 = (float)r.yMax / tex.height;
            var mesh = new Mesh { name = name };
            mesh.vertices = new[] { new Vector3(-halfW, 0, 0), new Vector3(halfW, 0, 0), new Vector3(-halfW, h, 0), new Vector3(halfW, h, 0) };
            mesh.uv = new[] { new Vector2(u0, v0), new Vector2(u1, v0), new Vector2(u0, v1), new Vector2(u1, v1) };
            // The winding of these two triangles faces the quad toward −z.
            mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
            mesh.RecalculateBounds();
            var go = new GameObject(name); go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat; mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            return mr;
        }

        /// <summary>Tepkiyi başlatır; süren bir tepki yalnızca uzatılır.</summary>
        void React(Spectator s, float seconds)
        {
            // A fled cat ignores new reactions until ResetRound.
            if (s.fled) return;
            // Extending keeps reactStart, so the bounce continues its decay instead of restarting,
            // and a shorter request never cuts an ongoing reaction short.
            if (Time.time < s.reactUntil) { s.reactUntil = Mathf.Max(s.reactUntil, Time.time + seconds); return; }
            s.reactStart = Time.time; s.reactUntil = Time.time + seconds;
        }

        /// <summary>
        /// Each frame this picks the idle or reaction pose by comparing t with reactUntil, tints
        /// the visible quad, and then sets the body's local offset, roll and scale; the root moves
        /// only for a fleeing cat.
        /// </summary>
        void UpdateSpectators(float t, float dt)
        {
            foreach (var s in _specs)
            {
                if (s.fled)                                         // kaçan kedi: zıplayarak sağa koşar
                {
                    float a = t - s.reactStart;
                    // The cat runs right at 4.5 m/s and hops once, up to 0.6 m, during the first
                    // 0.6 s; after that the sine argument stays at π, so its height stays 0.
                    s.root.position = s.home + new Vector3(a * 4.5f, Mathf.Max(0f, Mathf.Sin(Mathf.Min(a, .6f) / .6f * Mathf.PI) * .6f), 0f);
                    // The cat is hidden once 2.5 s have passed, about 11 m from home.
                    bool visible = a < 2.5f; s.idle.enabled = false; s.react.enabled = visible; Tint(s.react);
                    continue;
                }
                bool reacting = t < s.reactUntil;
                s.idle.enabled = !reacting; s.react.enabled = reacting;
                Tint(reacting ? s.react : s.idle);

                float dy = 0, rz = 0, sx = 1, sy = 1, idleT = t * 1.6f + s.phase;
                if (reacting)
                {
                    // Bounce height: 0.25 for Kedi, 0.08 for Tavla and 0.18 for the others.
                    float a = t - s.reactStart, amp = s.kind == SpectatorKind.Kedi ? .25f : s.kind == SpectatorKind.Tavla ? 0.08f : 0.18f;
                    // The factor clamp01(1.2 − 0.4a) keeps the bounce at full height for the first
                    // 0.5 s, halves it at 1.75 s and ends it at 3 s.
                    dy = Mathf.Abs(Mathf.Sin(a * 9f)) * amp * Mathf.Clamp01(1.2f - a * .4f);
                    sy = 1f + Mathf.Sin(a * 18f) * 0.02f;
                    // Teyze and Ayyas also rock while reacting: Teyze quickly by ±3°, Ayyas more
                    // slowly by ±7°.
                    if (s.kind == SpectatorKind.Teyze) rz = Mathf.Sin(a * 14f) * 3f;
                    if (s.kind == SpectatorKind.Ayyas) rz = Mathf.Sin(a * 6f) * 7f;
                }
                else
                {
                    // Breathing changes the height by up to ±1.2% while the width moves the
                    // opposite way by ±0.6%.
                    sy = 1f + Mathf.Sin(idleT) * 0.012f; sx = 1f - Mathf.Sin(idleT) * 0.006f;   // soluk
                    switch (s.kind)
                    {
                            case SpectatorKind.Ayyas:          // yavaşça sallanır
                                   rz = Mathf.Sin(t * .9f + s.phase) * 6f + Mathf.Sin(t * 2.3f + s.phase) * 1.5f; break;
                            case SpectatorKind.Tavla: case SpectatorKind.Cayci: case SpectatorKind.Simitci:
                                   // After each hop the next one is scheduled 3–8 s later;
                                   // fidgetStart starts at −10, so no hop plays before the first
                                   // schedule.
                                   if (t > s.nextFidget) { s.nextFidget = t + R(3f, 8f); s.fidgetStart = t; }
                                   float fa = t - s.fidgetStart;
                                   // The hop rises 0.04 m and lasts 0.35 s.
                                   if (fa < .35f) dy = Mathf.Sin(fa / .35f * Mathf.PI) * 0.04f;        // ara sıra kısa bir kıpırtı
                                   break;
                            case SpectatorKind.Teyze:
                                   rz = Mathf.Sin(t * .5f + s.phase) * 1.5f; break;                     // yavaş sallanma
                            case SpectatorKind.Kedi:
                                   sy = 1f + Mathf.Sin(idleT * .7f) * .02f; break;                      // küçük soluk
                    }
                }
                s.body.localPosition = new Vector3(0, dy, 0);
                s.body.localRotation = Quaternion.Euler(0, 0, rz);
                s.body.localScale = new Vector3(sx, sy, 1);
            }
        }

        /// <summary>
        /// Writes the current tint as _Color into the shared block and applies it to one renderer.
        /// </summary>
        void Tint(Renderer r) { _mpb.SetColor("_Color", _tint); r.SetPropertyBlock(_mpb); }

        // ---------------------------------------------------------- tepkiler
        void OnContact(FighterController att, FighterController def, MoveData m, bool blocked)
        {
            // Only unblocked hits with damage of 14 or more, or a knockdown, count. Then 2 or 3
            // random picks react, with repeats possible because a repeat only extends the
            // reaction, and any perched or landing gulls take off.
            if (m == null) return;
            bool big = m.damage >= 14f || m.knockdown;     // yalnızca ağır ya da yere seren vuruşlar
            if (blocked || !big) return;
            // Next(0, 2) yields 0 or 1, so n is 2 or 3.
            int n = 2 + _rng.Next(0, 2);
            // The count check ends the loop at once when there are no spectators.
            for (int i = 0; i < n && _specs.Count > 0; i++)
            {
                var s = _specs[_rng.Next(_specs.Count)];
                if (s.kind == SpectatorKind.Kedi && R() < 0.5f) continue;     // kedi yarı yarıya umursamaz
                React(s, R(0.9f, 1.4f));
            }
            ScareGulls();
        }

        /// <summary>
        /// Everyone reacts for 2.2–3 s, whatever the round-end kind or winner; a fled cat is
        /// skipped inside React.
        /// </summary>
        void OnRoundEnd(RoundEndKind kind, FighterController winner)
        {
            foreach (var s in _specs) React(s, R(2.2f, 3f));
            ScareGulls();
        }

        /// <summary>
        /// On a final impact, a cat that has not fled starts fleeing and everyone else reacts for 3
        /// s; a non-final impact gives everyone 1.2 s. A cat that has already fled falls through to
        /// React and is ignored.
        /// </summary>
        void OnDeathBlowImpact(bool final)
        {
            foreach (var s in _specs)
            {
                if (final && s.kind == SpectatorKind.Kedi && !s.fled) { s.fled = true; s.reactStart = Time.time; }   // kedi kaçar
                else React(s, final ? 3f : 1.2f);
            }
            ScareGulls();
        }

        // ---------------------------------------------------------- çamaşır
        void BuildLaundry()
        {
            // 14 items hang from one rope, and each peg follows the same sine sag as the rope so
            // it sits on the line.
            var root = new GameObject("Camasir").transform; root.SetParent(_root, false);
            Vector3 a = new Vector3(2.2f, 3.3f, 5.9f), b = new Vector3(14f, 3.6f, 5.9f);
            Rope(root, a, b, 0.45f, new Color(.85f, .82f, .75f));
            var colors = new[] { new Color(.95f, .95f, .92f), new Color(.75f, .2f, .18f), new Color(.3f, .45f, .75f),
                                 new Color(.95f, .8f, .3f), new Color(.95f, .95f, .92f), new Color(.5f, .7f, .45f) };
            int count = 14;

            for (int i = 0; i < count; i++)
            {
                // u runs from 0.7/14.4 ≈ 0.049 for i = 0 to 13.7/14.4 ≈ 0.951 for i = 13, keeping
                // the items away from the rope ends.
                float u = (i + .7f) / (count + 0.4f);
                Vector3 p = Vector3.Lerp(a, b, u) + Vector3.down * (Mathf.Sin(u * Mathf.PI) * 0.45f);
                var hook = new GameObject("Mandal").transform; hook.SetParent(root, false); hook.position = p;

                // Indices 1, 4, 7, 10 and 13 take the smaller non-shirt shape; ClothTexture
                // stripes indices 2, 6 and 10.
                bool shirt = (i % 3) != 1;
                float w = shirt ? R(.45f, .6f) : R(.3f, .4f), h = shirt ? R(.55f, .7f) : R(.25f, .35f);
                var tex = ClothTexture(colors[i % colors.Length], (i % 4) == 2, shirt);
                // Depth writing, an alpha cutoff of 0.5 and queue 2450 make the cloth draw as
                // cut-out geometry sorted by depth rather than blended.
                var mat = NewSprite(tex, false); mat.SetFloat("_ZWrite", 1); mat.SetFloat("_Cutoff", .5f); mat.renderQueue = 2450;
                // The quad is offset down by half its height, so it hangs below the peg and swings
                // around it.
                var cloth = Prim(PrimitiveType.Quad, "Giysi", hook, new Vector3(0, -h / 2, 0), new Vector3(w, h, 1), mat);
                _tinted[cloth.GetComponent<Renderer>()] = new Color(.92f, .9f, .86f);

                // Pegs rock ±10–18° about x, so the cloth swings toward and away from the viewer.
                _swingers.Add(new Swinger
                {
                    t = hook, phase = R(0f, 6f), amp = R(10f, 18f), speed = R(1.1f, 1.7f),
                    axis = Vector3.right
                });
            }
        }

        /// <summary>
        /// A 32×32 solid colour in which stripes lighten every other 4-column group 70% toward
        /// white. For shirts, rows above 55% of the height are opaque across the width, and below
        /// that only columns between 20% and 80% are, which cuts out the lower corners; other items
        /// are fully opaque.
        /// </summary>
        static Texture2D ClothTexture(Color c, bool striped, bool shirt)
        {
            int n = 32;
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            var px = new Color[n * n];
            for (int y = 0; y < n; y++) for (int x = 0; x < n; x++)
            {
                Color col = c;
                if (striped && (x / 4) % 2 == 0) col = Color.Lerp(c, Color.white, 0.7f);
                bool inside = !shirt || (y > n * 0.55f || (x > n * 0.2f && x < n * 0.8f));
                col.a = inside ? 1f : 0f;
                px[y * n + x] = col;
            }
            t.SetPixels(px); t.Apply();
            return t;
        }

        /// <summary>
        /// Draws a 16-point world-space line from a to b that sags by sag·sin(πu); the two middle
        /// points (u ≈ 0.47 and 0.53) drop about 0.995·sag.
        /// </summary>
        void Rope(Transform parent, Vector3 a, Vector3 b, float sag, Color c)
        {
            var go = new GameObject("Ip"); go.transform.SetParent(parent, false);
            var lr = go.AddComponent<LineRenderer>();
            lr.positionCount = 16; lr.widthMultiplier = 0.018f; lr.useWorldSpace = true;
            lr.sharedMaterial = _spriteMat; lr.startColor = lr.endColor = c;
            lr.shadowCastingMode = ShadowCastingMode.Off;
            for (int i = 0; i < 16; i++)
            {
                float u = i / 15f;
                lr.SetPosition(i, Vector3.Lerp(a, b, u) + Vector3.down * (Mathf.Sin(u * Mathf.PI) * sag));
            }
        }


        /// <summary>
        /// 39 bulbs (i = 1..39 of 40 steps) along a rope that sags 0.75; each hangs 0.06 below the
        /// rope and is paired with an additive glow quad.
        /// </summary>
        void BuildStringLights()
        {
            var parent = new GameObject("Ampuller").transform; parent.SetParent(_root, false);
            Vector3 a = new Vector3(-14f, 4f, 6f), b = new Vector3(14f, 4f, 6f);
            Rope(parent, a, b, .75f, new Color(.15f, .13f, .1f));
            // Bulbs use an untextured sprite material with depth writing and queue 2450, like the
            // laundry.
            var bmat = NewSprite(null, false); bmat.SetFloat("_ZWrite", 1); bmat.renderQueue = 2450;
            const int n = 40;
            for (int i = 1; i < n; i++)
            {
                float u = i / (float)n;
                Vector3 p = Vector3.Lerp(a, b, u) + Vector3.down * (Mathf.Sin(u * Mathf.PI) * .75f + .06f);
                var bulb = Prim(PrimitiveType.Sphere, "Ampul", parent, Vector3.zero, Vector3.one * .08f, bmat);
                bulb.transform.position = p;
                _bulbs.Add(bulb.GetComponent<Renderer>());
                var glow = Prim(PrimitiveType.Quad, "Isik", parent, Vector3.zero, Vector3.one * .55f, _additiveMat);
                glow.transform.position = p + Vector3.back * .05f;          // ışık ampulün önünde
                _glows.Add(glow.GetComponent<Renderer>());
            }
        }

        /// <summary>
        /// Each bulb's level is _lights times a flicker v in [0.84, 1]. The bulb colour blends from
        /// a tinted grey to a warm colour boosted 1.4×, and the glow gets the warm colour scaled by
        /// 0.55·lit.
        /// </summary>
        void UpdateLights(float t)
        {
            for (int i = 0; i < _bulbs.Count; i++)
            {                                   // hafif titreşim
                float v = .92f + .08f * Mathf.Sin(t * 13f + i * 1.7f) * Mathf.Sin(t * 3.1f + i);
                float lit = _lights * v;
                _mpb.SetColor("_Color", Color.Lerp(new Color(.75f, .72f, .65f) * _tint, new Color(1, .78f, .42f) * 1.4f, lit));
                _bulbs[i].SetPropertyBlock(_mpb);
                _mpb.SetColor("_Color", new Color(1, .78f, .42f) * (.55f * lit));
                _glows[i].SetPropertyBlock(_mpb);
                // Glows are hidden at near-zero levels, so in daytime (_lights 0) none draw.
                _glows[i].enabled = lit > .02f;
            }
        }

        // ---------------------------------------------------------- saksılar
        void BuildPots()
        {
            // Three pots at fixed x positions, each with five flattened leaf spheres and four
            // flowers alternating red and pink; each plant node rocks ±3–5° about z.
            var parent = new GameObject("Saksilar").transform; parent.SetParent(_root, false);
            var dirt = Lit(new Color(.72f, .38f, .22f));
            var leaf = Lit(new Color(.22f, .45f, .18f));
            var red  = Lit(new Color(.85f, .12f, .12f));
            var pink = Lit(new Color(.95f, .45f, .6f));
            float[] xs = { -6.4f, 3.1f, 7.4f };

            for (int i = 0; i < xs.Length; i++)
            {
                var pot = new GameObject("Saksi").transform; pot.SetParent(parent, false);
                pot.position = new Vector3(xs[i], .54f, 6.15f);
                Prim(PrimitiveType.Cylinder, "Toprak", pot, new Vector3(0, .13f, 0), new Vector3(.3f, .13f, .3f), dirt);
                var plant = new GameObject("Bitki").transform; plant.SetParent(pot, false); plant.localPosition = new Vector3(0, .26f, 0);
                for (int k = 0; k < 5; k++)
                {
                    var l = Prim(PrimitiveType.Sphere, "Yaprak", plant, new Vector3(R(-.13f, .13f), R(.05f, .22f), R(-.08f, .08f)),
                                 Vector3.one * R(.14f, .2f), leaf);
                    // Only y is flattened, to 80%.
                    l.transform.localScale = new Vector3(l.transform.localScale.x, l.transform.localScale.y * 0.8f, l.transform.localScale.z);
                }
                for (int k = 0; k < 4; k++)
                    Prim(PrimitiveType.Sphere, "Cicek", plant, new Vector3(R(-.13f, .13f), R(.2f, .34f), R(-.1f, -.02f)),
                         Vector3.one * .075f, k % 2 == 0 ? red : pink);

                _swingers.Add(new Swinger { t = plant, phase = R(0f, 6f), amp = R(3f, 5f), speed = R(.9f, 1.3f), axis = Vector3.forward });
            }
        }

        /// <summary>
        /// angle = (0.7·sin(speed·t + phase) + 0.3·sin(2.3·speed·t + phase))·amp·gust·wind, plus a
        /// quarter of that angle as roll about z. gust drifts slowly between 0.2 and 1, so with amp
        /// 15 and wind 1 the peak is 15°.
        /// </summary>
        void UpdateSwingers(float t)
        {
            foreach (var s in _swingers)
            {
                float gust = .6f + .4f * Mathf.Sin(t * .23f + s.phase * .3f);       // rüzgâr esintisi
                float ang = (Mathf.Sin(t * s.speed + s.phase) * .7f + Mathf.Sin(t * s.speed * 2.3f + s.phase) * .3f) * s.amp * gust * wind;
                s.t.localRotation = Quaternion.AngleAxis(ang, s.axis) * Quaternion.AngleAxis(ang * .25f, Vector3.forward);
            }
        }

        /// <summary>
        /// About 10 motes per second live 9 s each, so roughly 90 float in an 18×3×6 m box. They
        /// drift +x at 0.15–0.35 m/s and fade in over the first 20% of their life and out over the
        /// last 20%; prewarm fills the box from the first frame.
        /// </summary>
        void BuildDust()
        {
            var go = new GameObject("Toz"); go.transform.SetParent(_root, false);
            go.transform.position = new Vector3(0, 1.6f, 2.5f);
            // The system is stopped and cleared first; the Play call at the end starts it with the
            // settings below.
            var ps = go.AddComponent<ParticleSystem>(); ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main; main.loop = true; main.startLifetime = 9f; main.startSpeed = .05f;
            main.startSize = new ParticleSystem.MinMaxCurve(.025f, .06f);
            // In world simulation space, particles keep their world positions even if the root
            // moves.
            main.startColor = new Color(1, .9f, .7f, .35f); main.maxParticles = 120; main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.prewarm = true;
            var em = ps.emission; em.rateOverTime = 10;
            var shape = ps.shape; shape.shapeType = ParticleSystemShapeType.Box; shape.scale = new Vector3(18f, 3f, 6f);
            var vol = ps.velocityOverLifetime; vol.enabled = true; vol.space = ParticleSystemSimulationSpace.World;
            vol.x = new ParticleSystem.MinMaxCurve(.15f, .35f);
            vol.y = new ParticleSystem.MinMaxCurve(-.03f, .05f); vol.z = new ParticleSystem.MinMaxCurve(0, 0);
            var noise = ps.noise; noise.enabled = true; noise.strength = .15f; noise.frequency = .3f;
            var col = ps.colorOverLifetime; col.enabled = true;
            var g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
                new[] { new GradientAlphaKey(0, 0), new GradientAlphaKey(1, .2f), new GradientAlphaKey(1, .8f), new GradientAlphaKey(0, 1) });
            col.color = g;
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = _dustMat; r.shadowCastingMode = ShadowCastingMode.Off;
            ps.Play();
        }

        // ---------------------------------------------------------- martılar
        void BuildGulls()
        {
            // Six gulls are built from primitives. Each wing is an empty pivot node with the wing
            // cube offset 0.22 along z, so rotating the pivot flaps the wing from the shoulder.
            // Every gull starts mid-cruise and may first try landing 8–30 s in.
            var white = Lit(new Color(.95f, .95f, .93f)); var grey = Lit(new Color(.62f, .65f, .7f));
            var yellow = Lit(new Color(.95f, .75f, .15f));
            var parent = new GameObject("Martilar").transform; parent.SetParent(_root, false);
            // The root is kept so SetArena can hide every gull for inland arenas.
            _gullRoot = parent;

            for (int i = 0; i < 6; i++)
            {
                var g = new Gull();
                g.root = new GameObject("Marti").transform; g.root.SetParent(parent, false);
                g.body = new GameObject("Govde").transform; g.body.SetParent(g.root, false);
                Prim(PrimitiveType.Sphere, "Beden", g.body, new Vector3(0, .09f, 0), new Vector3(.36f, .14f, .14f), white);
                Prim(PrimitiveType.Sphere, "Bas", g.body, new Vector3(.17f, .15f, 0), new Vector3(.1f, .1f, .1f), white);
                Prim(PrimitiveType.Cube, "Gaga", g.body, new Vector3(.24f, .14f, 0), new Vector3(.07f, .02f, .025f), yellow);
                Prim(PrimitiveType.Cube, "Kuyruk", g.body, new Vector3(-.2f, .11f, 0), new Vector3(.1f, .02f, .08f), grey);

                g.wingL = new GameObject("KanatL").transform; g.wingL.SetParent(g.body, false); g.wingL.localPosition = new Vector3(.01f, .13f, 0.05f);
                g.wingR = new GameObject("KanatR").transform; g.wingR.SetParent(g.body, false); g.wingR.localPosition = new Vector3(.01f, .13f, -0.05f);
                Prim(PrimitiveType.Cube, "Kanat", g.wingL, new Vector3(0, 0, .22f), new Vector3(.14f, .012f, .44f), grey);
                Prim(PrimitiveType.Cube, "Kanat", g.wingR, new Vector3(0, 0, -.22f), new Vector3(.14f, .012f, .44f), grey);
                g.flap = R(0f, 6f);
                g.nextTry = Time.time + R(8f, 30f);

                StartCruise(g, true);
                _gulls.Add(g);
            }
        }

        void StartCruise(Gull g, bool firstTime = false)
        {
            // Uzaktaki rotalar daha yüksekte ve daha geniş.
            float z = R(11f, 24f), y = R(3.2f, 6.2f) + (z - 11f) * 0.12f;
            bool right = R() < .5f;
            // The ends are at ±(14 + 0.6z): 20.6 at z = 11 and 28.4 at z = 24.
            float x = 14f + z * .6f;                          // x derinlikle orantılı: kadraj dışından girip çıkar
            g.from = new Vector3(right ? -x : x, y, z);
            g.to   = new Vector3(right ? x : -x, y + R(-1f, 1f), z + R(-2f, 2f));
            g.speed = R(2.2f, 3.4f);
            // Duration is distance over speed; e.g. about 41 m at 2.8 m/s takes about 15 s.
            g.dur = Vector3.Distance(g.from, g.to) / g.speed;
            // A first cruise back-dates t0 by a random fraction of the path. Later cruises set t0
            // up to 4 s in the future, so u stays negative and the clamped lerp holds the gull at
            // its off-screen start until then.
            g.t0 = Time.time - (firstTime ? R(0f, g.dur) : R(0, 4) * -1f);     // ilk rotalar farklı aşamalardan başlar
            g.mode = Gull.Mode.Cruise;
        }

        /// <summary>
        /// Picks a parapet spot with x in −5.5..5.5. It leaves the mode unchanged if a perched gull
        /// sits within 1 m of it, or if the spot lies within 0..1.6 or 2.6..3.6; the second band
        /// surrounds the pot at x 3.1. Otherwise the gull flies in from 9 m to one side over
        /// 3.2–4.2 s.
        /// </summary>
        void StartLanding(Gull g)
        {
            float x = R(-5.5f, 5.5f);
            foreach (var o in _gulls)           // başka bir konmuş martının yanına konma
                if (o != g && o.mode == Gull.Mode.Perched && Mathf.Abs(o.perch.x - x) < 1f) return;
            if (Mathf.Abs(x - .8f) < .8f || Mathf.Abs(x - 3.1f) < .5f) return;
            bool fromRight = R() < .5f;
            g.perch = new Vector3(x, 0.54f, 6.2f);            // korkuluğun üstü
            g.from = new Vector3(x + (fromRight ? -9f : 9f), R(4.5f, 6f), R(10f, 14f));
            g.t0 = Time.time; g.dur = R(3.2f, 4.2f);
            g.mode = Gull.Mode.Landing;
        }

        /// <summary>
        /// Sends every perched or landing gull up from its current position, 10 m sideways, 4–6 m
        /// up and 6–12 m back, over 2.2–3 s; cruising gulls are unaffected.
        /// </summary>
        void ScareGulls()
        {
            foreach (var g in _gulls)
            {
                if (g.mode == Gull.Mode.Perched || g.mode == Gull.Mode.Landing)
                {
                    g.from = g.root.position;
                    g.to = g.from + new Vector3(R() < .5f ? -10f : 10f, R(4f, 6f), R(6f, 12f));
                    g.t0 = Time.time; g.dur = R(2.2f, 3f);
                    g.mode = Gull.Mode.TakeOff;
                }
            }
        }

        void UpdateGulls(float t, float dt)
        {
            // Counted once per frame, before any gull changes mode; landing gulls count too, so a
            // new landing is allowed only while fewer than two are landing or perched.
            int perched = _gulls.Count(g => g.mode == Gull.Mode.Perched || g.mode == Gull.Mode.Landing);

            foreach (var g in _gulls)
            {
                // Progress fraction along the current segment; a dur of 0 or less counts as
                // finished.
                float u = g.dur > 0 ? (t - g.t0) / g.dur : 1f;
                Vector3 pos = g.root.position; Vector3 face = Vector3.right; float wingMul = 1f, flapRate = 1f; bool isPerched = false;

                switch (g.mode)
                {
                    case Gull.Mode.Cruise:
                        if (u >= 1f)
                        {
                            // A landing is tried only outside night, below the cap, after nextTry
                            // and on a coin flip. nextTry moves 20–45 s ahead on every try; if
                            // StartLanding declines, the gull stays in Cruise and the next frame
                            // starts a new cruise.
                            if (_time != TimeOfDay.Night && perched < 2 && t > g.nextTry && R() < .5f)
                            { g.nextTry = t + R(20f, 45f); StartLanding(g); }
                            else StartCruise(g);
                            // u is reset so this frame uses the start of the new segment.
                            if (g.mode == Gull.Mode.Landing) { u = 0; }
                            else u = (t - g.t0) / g.dur;
                        }
                        // The path adds a ±0.35 m bob.
                        pos = Vector3.Lerp(g.from, g.to, Mathf.Clamp01(u)) + Vector3.up * Mathf.Sin(t * .8f + g.flap) * .35f;
                        face = (g.to - g.from);
                        // While the slow sine is above 0.2, the wings barely move, so the gull
                        // glides for part of each cycle.
                        wingMul = Mathf.Sin(t * .5f + g.flap) > .2f ? .15f : 1f;          // arada süzülür
                        break;

                    case Gull.Mode.Landing:
                        // Ease-out 1 − (1 − p)² moves fast at first and slows into the perch,
                        // while a 0.8 m arc peaks mid-flight.
                        float p = Mathf.Clamp01(u), ease = 1 - (1 - p) * (1 - p);
                        pos = Vector3.Lerp(g.from, g.perch, ease) + Vector3.up * Mathf.Sin(p * Mathf.PI) * 0.8f;
                        // The wings beat faster in the last 15% of the approach.
                        face = g.perch - g.from; wingMul = 1.6f; flapRate = p > .85f ? 1.3f : .6f;
                        // The gull sits 8–16 s, then ScareOne sends it off.
                        if (u >= 1f) { g.mode = Gull.Mode.Perched; g.t0 = t; g.dur = R(8f, 16f); }
                        break;

                    case Gull.Mode.Perched:
                        pos = g.perch; isPerched = true;
                        face = new Vector3(Mathf.Sin(t * .3f + g.flap) > 0 ? 1 : -1, 0, 0);   // ara sıra yön değiştirir
                        if (u >= 1f) ScareOne(g, t);
                        break;

                    case Gull.Mode.TakeOff:
                        float e2 = Mathf.Clamp01(u);
                        // Ease-in e2² starts slow and then accelerates away; the gull then starts
                        // a delayed new cruise.
                        pos = Vector3.Lerp(g.from, g.to, e2 * e2);
                        face = (g.to - g.from); wingMul = 1.3f; flapRate = 1.8f;
                        if (u >= 1f) StartCruise(g);
                        break;
                }

                g.root.position = pos;
                // The direction is flattened so facing ignores climb; LookRotation of cross(face,
                // up) turns the gull's local +x, where the head and beak sit, along the direction.
                face.y = 0;
                if (face.sqrMagnitude > .0001f) g.root.rotation = Quaternion.LookRotation(Vector3.Cross(face.normalized, Vector3.up));
                float roll = isPerched ? Mathf.Sin(t * 2.5f + g.flap) * 4f : 0f;
                g.body.localRotation = Quaternion.Euler(0, 0, roll);

                // The flying wing angle is a sine of ±38°·wingMul around a 5° offset, mirrored for
                // the right wing; perched wings fold back with ±70° of yaw.
                float wing = isPerched ? -8f : Mathf.Sin(t * 9f * flapRate + g.flap) * 38f * wingMul + 5f;
                g.wingL.localRotation = Quaternion.Euler(isPerched ? 0 : wing, 0, 0) * Quaternion.Euler(0, isPerched ? -70f : 0, 0);
                g.wingR.localRotation = Quaternion.Euler(isPerched ? 0 : -wing, 0, 0) * Quaternion.Euler(0, isPerched ? 70f : 0, 0);

                // At night, only the first two gulls in the list stay visible while perched;
                // landings do not start at night, so these are gulls that landed earlier.
                bool hideAtNight = _time == TimeOfDay.Night && _gulls.IndexOf(g) > 1;
                g.root.gameObject.SetActive(!(g.mode == Gull.Mode.Perched && hideAtNight));
            }
        }

        /// <summary>
        /// Same take-off as ScareGulls, for one gull and using the given time.
        /// </summary>
        void ScareOne(Gull g, float t)
        {
            g.from = g.root.position;
            g.to = g.from + new Vector3(R() < .5f ? -10f : 10f, R(4f, 6f), R(6f, 12f));
            g.t0 = t; g.dur = R(2.2f, 3f);
            g.mode = Gull.Mode.TakeOff;
        }

        // ---------------------------------------------------------- vapur dumanı
        /// <summary>
        /// Manzaradaki iki vapurun bacalarından yükselen duman; panorama katmanında durur, böylece paralaksla birlikte hareket eder.
        /// </summary>
        void BuildFerrySmoke()
        {
            var stacks = new[] { new Vector2(0.6733631f, 0.3402778f), new Vector2(.8385417f, .3541667f) };
            // Parented under _far, so the emitters follow the parallax.
            _smokeRoot = new GameObject("VapurDumanlari").transform; _smokeRoot.SetParent(_far, false);
            foreach (var st in stacks)
            {
                var go = new GameObject("VapurDumani"); go.transform.SetParent(_smokeRoot, false);
                // PanoPoint's default inset of 0.3 sets each emitter just in front of the panorama
                // image.
                go.transform.localPosition = PanoPoint(st.x, st.y);      // bacanın manzaradaki konumu
                // A cone shape emits along local +z, so −90° about x points it up.
                go.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);   // yukarı
                var ps = go.AddComponent<ParticleSystem>(); ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                // At 3.5 per second for 7 s, each stack holds about 25 particles, within the cap
                // of 60.
                var main = ps.main; main.startLifetime = 7f; main.startSpeed = .5f;
                main.startSize = new ParticleSystem.MinMaxCurve(.5f, .8f);
                // In world simulation space, particles already emitted stay where they are rather
                // than following the far layer.
                main.startColor = new Color(.55f, .52f, .5f, .5f); main.maxParticles = 60; main.simulationSpace = ParticleSystemSimulationSpace.World;
                main.prewarm = true;
                var em = ps.emission; em.rateOverTime = 3.5f;
                var shape = ps.shape; shape.shapeType = ParticleSystemShapeType.Cone; shape.angle = 6f; shape.radius = .08f;
                var vol = ps.velocityOverLifetime; vol.enabled = true; vol.space = ParticleSystemSimulationSpace.World;
                // The smoke drifts toward −x as it rises.
                vol.x = new ParticleSystem.MinMaxCurve(-.5f, -.3f); vol.y = new ParticleSystem.MinMaxCurve(.1f, .2f); vol.z = new ParticleSystem.MinMaxCurve(0, 0);
                var size = ps.sizeOverLifetime; size.enabled = true;
                // Each particle grows from 0.5 to 3.5 times its start size over its life.
                size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.5f, 1f, 3.5f));
                var col = ps.colorOverLifetime; col.enabled = true;
                var g = new Gradient(); g.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
                    new[] { new GradientAlphaKey(0, 0), new GradientAlphaKey(1, .1f), new GradientAlphaKey(0, 1) });
                col.color = g;
                var r = go.GetComponent<ParticleSystemRenderer>();
                r.sharedMaterial = _smokeMat; r.shadowCastingMode = ShadowCastingMode.Off;
                // Kept for the per-frame tint in Update.
                _smokes.Add(r);
                ps.Play();
            }
        }

        // ---------------------------------------------------------- frame
        void Update()
        {
            float t = Time.time, dt = Time.deltaTime;

            // Runs only during a timed change. _blend rises by dt / timeBlendSeconds, e.g. 2.5 s
            // at 60 fps takes about 150 frames, and SmoothStep eases the start and the end.
            if (_blend < 1f)
            {
                _blend = Mathf.Min(1f, _blend + dt / Mathf.Max(.01f, timeBlendSeconds));
                float k = Mathf.SmoothStep(0f, 1f, _blend);
                if (_backdropMat != null) _backdropMat.SetFloat("_Blend", k);
                StepTime(k);
            }

            UpdateSpectators(t, dt); UpdateSwingers(t); UpdateLights(t);
            UpdateGulls(t, dt);

            // Duman ve çamaşırlar gün evresinin rengini alır.
            foreach (var r in _smokes) { _mpb.SetColor("_Color", Color.Lerp(_tint, Color.white, .3f)); r.SetPropertyBlock(_mpb); }
            // Smoke uses the tint mixed 30% toward white, and laundry uses its stored base colour
            // times the tint.
            foreach (var kv in _tinted) { _mpb.SetColor("_Color", kv.Value * _tint); kv.Key.SetPropertyBlock(_mpb); }

            // Menüye dönülünce menü saatine geç.
            if (match != null && match.Phase == MatchPhase.Menu && _time != menuTime && _blend >= 1f) ApplyTime(menuTime, false);
            // Kaçan kedi menüde bir süre sonra yerine döner.
            foreach (var s in _specs)
                if (s.fled && t - s.reactStart > 6f && match != null && match.Phase == MatchPhase.Menu) s.ResetRound();
        }

        /// <summary>
        /// Inspector entry: kind selects the motion, texture holds the idle and reaction poses side
        /// by side, position is the world spot, and height is the idle pose's height.
        /// </summary>
        [Serializable]
        public class SpectatorDef
        {
            public SpectatorKind kind;
            public Texture2D texture;
            public Vector3 position;
            [Tooltip("Normal pozun dünyadaki yüksekliği (m).")]
            public float height = 1.6f;
        }

        /// <summary>
        /// Inspector entry for a selectable arena: day/sunset/night panoramas (given Mirror/Clamp
        /// wrapping in Start), an optional floor texture and tiling, the parapet colour, _LeftCut
        /// and _Zoom values for the backdrop shader, and sea, which controls gulls, smoke and the
        /// sea glow.
        /// </summary>
        [Serializable]
        public class ArenaDef
        {
            public Texture2D day, sunset, night, floor;
            [Tooltip("Panoramada solda aynalamanın başladığı u (görselin solunda dev görünen yakın plan varsa büyüt).")]
            public float leftCut;
            [Tooltip("Manzarada deniz var (dalga kırılması, parıltı, güneş/ay parlaması, vapur dumanı, martılar).")]
            public bool sea;
            /// <summary>
            /// Returned by ArenaName for index k + 1.
            /// </summary>
            public string name = "Arena";
            public Vector2 floorTiling = new Vector2(12f, 4f);
            public Color parapetColor = new Color(.8f, .75f, .68f);
            [Tooltip("Manzara ölçeği (1 = normal; yakın plan görsellerde küçült ki çatılar görünsün).")]
            public float zoom = 1f;
        }

        /// <summary>
        /// Runtime state per spectator: reactStart and reactUntil bound the current reaction, and
        /// for a fled cat reactStart marks the start of the run. ResetRound puts the root back home
        /// and clears both the reaction and the flight.
        /// </summary>
        class Spectator
        {
            public SpectatorKind kind;
            public Transform root, body;
            public MeshRenderer idle, react;
            public Vector3 home;
            public float reactUntil, reactStart, phase, nextFidget, fidgetStart = -10f;
            public bool fled;                            // kedi kaçtı
            public void ResetRound() { fled = false; reactUntil = 0f; root.position = home; root.gameObject.SetActive(true); }
        }
        /// <summary>
        /// A transform rotated about axis, with a per-item phase, amplitude in degrees, and speed.
        /// </summary>
        class Swinger { public Transform t; public float phase, amp, speed; public Vector3 axis; }
        /// <summary>
        /// Each segment runs from t0 for dur seconds; from and to are the path ends and perch is
        /// the landing spot. flap offsets the wing and bob phases, nextTry is the earliest landing
        /// try, and speed is used only to compute cruise duration.
        /// </summary>
        class Gull
        {
            public enum Mode { Cruise, Landing, Perched, TakeOff }
            public Transform root, wingL, wingR, body;
            public Mode mode;
            public Vector3 from, to, perch;
            public float t0, dur, flap, nextTry, speed;
        }
    }
}
