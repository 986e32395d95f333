/*
 * Builds special-attack effects entirely in code: a moving projectile, a burst that follows a
 * character, and a short hit impact. Each is a root GameObject with child particle systems, arc
 * LineRenderers and one flickering point light. The static Create methods call New first, which
 * sets the radius, seed and empty system list that Particles, Bolts and Zap rely on. Update moves
 * the root onto its followed transform, calls Fade when the lifetime runs out, flickers the light
 * and redraws arcs. Fade stops emission and destroys the object shortly after. SuperDarken dims
 * the scene behind a camera-facing quad, and AutoTestReport writes text files.
 */
using System.Collections.Generic;
using UnityEngine;

namespace YesilcamFighters
{
    // Özel saldırının görselleri, üç başlık.
    //  1) CreateProjectile: havada giden mermi hali.
    //  2) CreateBurst: karakterin çevresindeki parlama, onu takip eder.
    //  3) CreateImpact: isabet. Alevde kıvılcım ve alev; elektrikte kıvılcım ve arklar.
    // Her şey kodla kurulur.
    public class SpecialFxVisual : MonoBehaviour
    {
        private static Material _add;    // toplar, parlaklar
        private static Material _alpha;  // duman
        private static Material _line;   // arklar
        /// <summary>
        /// Cached textures behind the three shared materials, built once on first use and reused by
        /// every effect instance.
        /// </summary>
        private static Texture2D _dot;
        private static Texture2D _puff;
        private static Texture2D _glow;

        private SpecialFx _kind;
        private Transform _follow;
        private float _radius;
        /// <summary>
        /// A value of -1 or any value of zero or less means the effect never fades on its own; only
        /// CreateBurst and CreateImpact set a positive value.
        /// </summary>
        private float _life = -1f;
        private float _age;
        /// <summary>
        /// Holds the _age at which Fade ran, or -1 while the effect is live; Update uses it to dim
        /// the light and to stop redrawing arcs.
        /// </summary>
        private float _fadeAt = -1f;
        private Light _light;
        /// <summary>
        /// Intensity given to AddLight; the flicker in Update scales this value and never
        /// accumulates, so the light cannot drift.
        /// </summary>
        private float _lightBase;
        private LineRenderer[] _bolts;
        /// <summary>
        /// Chooses the shorter arc reach in Update: 0.5 to 1 times _radius when true, 0.6 to 1.5
        /// times when false.
        /// </summary>
        private bool _burstBolts;
        /// <summary>
        /// Every particle system added by Particles, kept so that Fade can stop all of them
        /// together.
        /// </summary>
        private ParticleSystem[] _systems;
        private Transform _core;   // kendi koordinatları
        /// <summary>
        /// Random offset into the Perlin noise, between 0 and 100, so that several lights created
        /// together do not flicker in step.
        /// </summary>
        private float _seed;

        // Havada giden dalga.
        public static SpecialFxVisual CreateProjectile(SpecialFx kind, Vector3 pos, int facing, float radius)
        {
            // New must run before any layer is added, because Bolts and Zap read _radius and
            // Particles copies _systems.
            var v = New("Mermi_" + kind, pos, kind, radius);
            // No _life is set, so the projectile keeps emitting until a caller runs Fade.
            if (kind == SpecialFx.Electric)
            {
                // Mavi hale.
                v.Particles("Hale", Alpha(), true, 30f, (0.12f, 0.2f), (radius * 3.0f, radius * 3.6f), (0f, 0f),
                    new Color(0.15f, 0.35f, 1f, 0.55f), 0.02f, sortBack: true);
                // The halo, core and white layers are local-space, so their particles move with
                // the projectile; Particles records this first local layer named Cekirdek as
                // _core, which Fade hides.
                v.Particles("Cekirdek", Add(), true, 60f, (0.08f, 0.14f), (radius * 2.2f, radius * 2.8f), (0f, 0f),
                    new Color(0.65f, 0.88f, 1f, 1f), 0.02f);
                v.Particles("Beyaz", Add(), true, 40f, (0.05f, 0.1f), (radius * 1.0f, radius * 1.4f), (0f, 0f),
                    new Color(1f, 1f, 1f, 1f), 0.01f);
                // Sparks use world space, so they stay behind as the projectile moves and form a
                // trail.
                v.Particles("Kivilcim", Add(), false, 45f, (0.15f, 0.3f), (0.025f, 0.05f), (1.5f, 3.5f),
                    new Color(0.7f, 0.9f, 1f), radius * 0.6f);
                // Six arcs of 7 points each, redrawn every second frame by Update with a reach of
                // 0.6 to 1.5 times the radius.
                v.Bolts(6, 0.06f, new Color(0.75f, 0.92f, 1f));
                v.AddLight(new Color(0.45f, 0.75f, 1f), 3.2f, 3.5f);
            }
            else
            {
                // Alev izi, yukarı savrulur.
                v.FlameTrail(radius, facing);
                // The flame and smoke from FlameTrail are world-space trails, while this local
                // core stays on the projectile.
                v.Particles("Cekirdek", Add(), true, 50f, (0.1f, 0.18f), (radius * 1.6f, radius * 2.0f), (0f, 0f),
                    new Color(1f, 0.82f, 0.45f, 0.85f), 0.03f, sortBack: false);
                // A negative gravity modifier makes the sparks drift upward instead of falling.
                v.Particles("Kivilcim", Add(), false, 30f, (0.3f, 0.6f), (0.02f, 0.045f), (0.4f, 1.4f),
                    new Color(1f, 0.7f, 0.25f), radius * 0.5f, gravity: -0.2f);
                v.AddLight(new Color(1f, 0.55f, 0.2f), 3.2f, 3.5f);
            }
            return v;
        }

        // Karakterin etrafındaki parlama, onu takip eder.
        public static SpecialFxVisual CreateBurst(SpecialFx kind, Transform follow, float radius, float duration)
        {
            // The object starts at the followed transform's position, and Update keeps it there
            // until Fade clears _follow.
            var v = New("Patlama_" + kind, follow.position, kind, radius);
            v._follow = follow;
            // Update calls Fade once _age reaches this duration; particles already emitted finish
            // during the 1.2-second destroy delay.
            v._life = duration;

            if (kind == SpecialFx.Electric)
            {
                // Arklar, hale ve kıvılcım.
                v.Bolts(10, 0.075f, new Color(0.75f, 0.92f, 1f));
                // Must be set after Bolts, because the arcs are first drawn inside Bolts at the
                // full radius and only later Update calls use the 0.5 to 1 reach.
                v._burstBolts = true;
                v.Particles("Hale", Alpha(), true, 25f, (0.1f, 0.18f), (1.2f, 1.6f), (0f, 0f),
                    new Color(0.2f, 0.45f, 1f, 0.35f), 0.05f, sortBack: true);
                var cekirdek = v.Particles("Cekirdek", Add(), true, 50f, (0.06f, 0.12f), (0.5f, 0.8f), (0f, 0f),
                    new Color(0.6f, 0.85f, 1f, 0.7f), 0.05f);
                v.Particles("Kivilcim", Add(), false, 160f, (0.15f, 0.35f), (0.025f, 0.06f), (2f, 5f),
                    new Color(0.75f, 0.92f, 1f), 0.2f);
                // Six core particles are emitted at once on top of the steady 50 per second, so
                // the glow is visible from the first frame.
                Burst(cekirdek, 6);
                v.AddLight(new Color(0.45f, 0.75f, 1f), 7f, 5f);
            }
            else
            {
                // Halka dalgası, savrulan alev, duman ve kıvılcım.
                Burst(v.Particles("Halka", Add(), false, 0f, (0.25f, 0.45f), (0.22f, 0.4f), (3.5f, 6f),
                    Color.white, 0.15f, fireGradient: true), 110);
                // At 220 per second this is the densest layer, and the upward value adds a
                // world-space rise of 1.4 to 2 units per second.
                v.Particles("Alev", Add(), false, 220f, (0.2f, 0.4f), (0.18f, 0.34f), (0.5f, 1.6f),
                    Color.white, radius * 0.55f, fireGradient: true, upward: 2f);
                v.Particles("Duman", Alpha(), false, 30f, (0.5f, 0.9f), (0.25f, 0.45f), (0.2f, 0.6f),
                    new Color(0.15f, 0.12f, 0.1f, 0.45f), radius * 0.4f, upward: 1.2f, sortBack: true);
                v.Particles("Kivilcim", Add(), false, 60f, (0.4f, 0.8f), (0.025f, 0.05f), (2f, 4f),
                    new Color(1f, 0.7f, 0.25f), 0.2f, gravity: -0.3f);
                v.AddLight(new Color(1f, 0.55f, 0.2f), 7f, 5f);
            }
            return v;
        }

        // İsabet.
        public static void CreateImpact(SpecialFx kind, Vector3 pos)
        {
            // The fixed radius of 0.3 only sets arc reach, which becomes 0.15 to 0.3 because
            // _burstBolts is true for electric impacts.
            var v = New("Carpma_" + kind, pos, kind, 0.3f);
            // After 0.15 seconds Update runs Fade, which destroys the object 1.2 seconds later;
            // the impact needs no caller to clean it up.
            v._life = 0.15f;
            bool elec = kind == SpecialFx.Electric;
            // Merkezdeki parlama.
            Burst(v.Particles("Parlama", Add(), true, 0f, (0.08f, 0.14f), (0.8f, 1.1f), (0f, 0f),
                elec ? new Color(0.7f, 0.9f, 1f) : new Color(1f, 0.75f, 0.4f), 0.01f), 2);
            // All impact layers use rate 0 and fire only their one Emit count; a positive gravity
            // of 0.4 pulls these sparks down.
            Burst(v.Particles("Kivilcim", Add(), false, 0f, (0.2f, 0.45f), (0.03f, 0.07f), (2.5f, 6f),
                elec ? new Color(0.75f, 0.92f, 1f) : new Color(1f, 0.65f, 0.2f), 0.1f, gravity: 0.4f), 40);
            if (!elec)
            {
                Burst(v.Particles("Alev", Alpha(), false, 0f, (0.25f, 0.4f), (0.3f, 0.5f), (1f, 2.5f),
                    Color.white, 0.1f, fireGradient: true), 25);
            }
            else
            {
                v.Bolts(5, 0.035f, new Color(0.75f, 0.92f, 1f));
            }
            // For a fire impact this stays false and _bolts stays null, so the arc code in Update
            // is skipped.
            v._burstBolts = elec;
            v.AddLight(elec ? new Color(0.45f, 0.75f, 1f) : new Color(1f, 0.55f, 0.2f), 6f, 4f);
        }

        public void Fade()
        {
            // The guard makes Fade idempotent; without it, a second call would reset _fadeAt,
            // restart the light fade and schedule another Destroy.
            if (_fadeAt >= 0f)
            {
                return;
            }
            _fadeAt = _age;
            if (_systems != null)
            {
                foreach (var ps in _systems)
                {
                    if (ps != null)
                    {
                        // StopEmitting lets live particles finish their lifetime instead of
                        // removing them, so trails fade out naturally.
                        ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                    }
                }
            }
            if (_core != null)
            {
                // The local core would otherwise stay frozen at full size, because local particles
                // do not drift away as a trail.
                _core.gameObject.SetActive(false);
            }
            if (_bolts != null)
            {
                foreach (var l in _bolts)
                {
                    if (l)
                    {
                        l.enabled = false;
                    }
                }
            }
            // Cleared so that remaining particles stay where the effect ended instead of moving
            // with the character.
            _follow = null;
            // The 1.2-second delay is longer than the longest particle lifetime used here, 0.9
            // seconds, so every particle can die out before the object is removed.
            Destroy(gameObject, 1.2f);
        }

        private void Update()
        {
            _age += Time.deltaTime;
            if (_follow != null)
            {
                transform.position = _follow.position;
            }
            // Time spent in Update is accumulated in _age rather than read from a clock, so the
            // lifetime follows scaled game time.
            if (_life > 0f && _age >= _life)
            {
                Fade();
            }

            // Işık titreşir.
            if (_light != null)
            {
                float n = Time.time * 25f + _seed;
                // Drops linearly to zero over 0.25 seconds after Fade; for example, 0.1 seconds
                // after Fade the factor is 1 - 0.1/0.25 = 0.6.
                float fade = _fadeAt >= 0f ? Mathf.Clamp01(1f - (_age - _fadeAt) / 0.25f) : 1f;
                // Mathf.PerlinNoise returns roughly 0 to 1, so the multiplier moves between about
                // 0.8 and 1.15 of the faded base; the factor of 25 on Time.time makes it change
                // quickly.
                _light.intensity = _lightBase * fade * (0.8f + 0.35f * Mathf.PerlinNoise(n, 0.5f));
            }

            // Arklar, zikzak her iki karede bir yeni.
            if (_bolts != null && _fadeAt < 0f && (Time.frameCount % 2 == 0))
            {
                for (int i = 0; i < _bolts.Length; i++)
                {
                    // Each arc gets a new random reach on each redraw, so its length jumps along
                    // with its shape.
                    Zap(_bolts[i], _burstBolts ? Random.Range(0.5f, 1f) * _radius : Random.Range(0.6f, 1.5f) * _radius);
                }
            }
        }

        // Arkı yeniden çizer, merkezden rastgele bir yöne.
        private void Zap(LineRenderer lr, float reach)
        {
            Vector3 dir = Random.onUnitSphere;
            // Reducing z before normalizing tilts the arcs toward the XY plane, so most of their
            // length stays visible from a side-on camera.
            dir.z *= 0.4f; // derinliğe az gitsin
            Vector3 end = dir.normalized * reach;
            int n = lr.positionCount;
            // The zigzag offset runs across the arc; when dir is nearly parallel to
            // Vector3.forward the cross product is almost zero, so the code falls back to
            // Vector3.up.
            Vector3 perp = Vector3.Cross(dir, Vector3.forward).normalized;
            if (perp.sqrMagnitude < 0.01f)
            {
                perp = Vector3.up;
            }
            for (int i = 0; i < n; i++)
            {
                // With the 7 points set in Bolts, f runs 0, 1/6, up to 1 along the line from the
                // local origin to end.
                float f = i / (float)(n - 1);
                Vector3 p = end * f;
                // The first and last points are not jittered, so every arc starts exactly at the
                // centre and ends at its chosen tip.
                if (i > 0 && i < n - 1)
                {
                    // The offset is at most about 0.18 times reach on the perpendicular plus a
                    // smaller random part; for a reach of 1 that is roughly 0.25 units.
                    p += (perp * Random.Range(-1f, 1f) + Random.insideUnitSphere * 0.4f) * reach * 0.18f;
                }
                lr.SetPosition(i, p);
            }
            lr.widthMultiplier = Random.Range(0.6f, 1.3f);
        }

        // ---- kurulum ----

        private static SpecialFxVisual New(string name, Vector3 pos, SpecialFx kind, float radius)
        {
            var go = new GameObject(name);
            go.transform.position = pos;
            var v = go.AddComponent<SpecialFxVisual>();
            v._kind = kind;
            v._radius = radius;
            v._seed = Random.value * 100f;
            // Starts empty rather than null, because Particles builds a new list from this array
            // each time it adds a layer.
            v._systems = new ParticleSystem[0];
            return v;
        }

        private void AddLight(Color c, float intensity, float range)
        {
            var go = new GameObject("Isik");
            // With worldPositionStays false, the light sits at the root's origin and moves with
            // it.
            go.transform.SetParent(transform, false);
            _light = go.AddComponent<Light>();
            _light.type = LightType.Point;
            _light.color = c;
            _light.range = range;
            _light.intensity = intensity;
            // Shadows are off, so these short-lived flickering lights cast no shadows.
            _light.shadows = LightShadows.None;
            _lightBase = intensity;
        }

        private void Bolts(int count, float width, Color c)
        {
            _bolts = new LineRenderer[count];
            for (int i = 0; i < count; i++)
            {
                var go = new GameObject("Ark" + i);
                go.transform.SetParent(transform, false);
                var lr = go.AddComponent<LineRenderer>();
                // Local-space positions let Zap write points relative to the root, so the arcs
                // move with it without being redrawn.
                lr.useWorldSpace = false;
                lr.positionCount = 7;
                lr.sharedMaterial = Line();
                lr.startWidth = width;
                // The arc narrows to 35 percent at its tip and runs from a white core at the start
                // to the given colour at the end.
                lr.endWidth = width * 0.35f;
                lr.startColor = Color.white;
                lr.endColor = c;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                lr.receiveShadows = false;
                lr.numCapVertices = 2;
                _bolts[i] = lr;
                // Draws each arc once at the full _radius, so it has a shape before the first
                // even-frame redraw in Update.
                Zap(lr, _radius);
            }
        }

        // Ateş merminin izi: yukarı savrulan alev ve arkada duman.
        private void FlameTrail(float radius, int facing)
        {
            // Both trail layers are world-space emitters with a small sphere radius, so they leave
            // a plume behind the moving projectile.
            Particles("Alev", Alpha(), false, 140f, (0.22f, 0.38f), (radius * 1.3f, radius * 2.0f), (0.05f, 0.4f),
                Color.white, radius * 0.45f, fireGradient: true, upward: 0.5f);
            Particles("Duman", Alpha(), false, 25f, (0.4f, 0.7f), (radius * 1.0f, radius * 1.6f), (0.05f, 0.2f),
                new Color(0.15f, 0.12f, 0.1f, 0.5f), radius * 0.4f, upward: 0.6f, sortBack: true);
        }

        private ParticleSystem Particles(string name, Material mat, bool local, float rate,
            (float, float) life, (float, float) size, (float, float) speed, Color color, float shapeRadius,
            float gravity = 0f, bool fireGradient = false, float upward = 0f, bool sortBack = false)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var ps = go.AddComponent<ParticleSystem>();
            // The new system is stopped and cleared before its modules are set; Play at the end
            // starts it with the finished settings.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = true;
            main.playOnAwake = true;
            // Local particles move with the root; world particles stay where they were emitted.
            main.simulationSpace = local ? ParticleSystemSimulationSpace.Local : ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(life.Item1, life.Item2);
            main.startSize = new ParticleSystem.MinMaxCurve(size.Item1, size.Item2);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed.Item1, speed.Item2);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.startColor = color;
            main.gravityModifier = gravity;
            main.maxParticles = 300;
            var emission = ps.emission;
            emission.rateOverTime = rate;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            // Clamped so that a shape radius of zero or less still gives a valid, tiny sphere.
            shape.radius = Mathf.Max(0.001f, shapeRadius);
            // Yukarı savrulma.
            if (upward != 0f)
            {
                var vel = ps.velocityOverLifetime;
                vel.enabled = true;
                // World space keeps the rise vertical even if the root is rotated; for upward 2,
                // each particle rises between 1.4 and 2 units per second.
                vel.space = ParticleSystemSimulationSpace.World;
                vel.x = new ParticleSystem.MinMaxCurve(0f, 0f);
                vel.y = new ParticleSystem.MinMaxCurve(upward * 0.7f, upward);
                vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);
            }
            var sol = ps.sizeOverLifetime;
            sol.enabled = true;
            sol.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 0.7f), new Keyframe(0.3f, 1f), new Keyframe(1f, 0.2f)));
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            if (fireGradient)
            {
                // The colour runs from pale yellow through orange and red to near black, and alpha
                // fades in by 8 percent of life; it is multiplied with the start colour, which is
                // white for fire layers.
                grad.SetKeys(
                    new[] {
                        new GradientColorKey(new Color(1f, 0.95f, 0.7f), 0f),
                        new GradientColorKey(new Color(1f, 0.6f, 0.15f), 0.3f),
                        new GradientColorKey(new Color(0.9f, 0.22f, 0.05f), 0.7f),
                        new GradientColorKey(new Color(0.3f, 0.05f, 0.02f), 1f) },
                    new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.95f, 0.08f),
                            new GradientAlphaKey(0.7f, 0.55f), new GradientAlphaKey(0f, 1f) });
            }
            else
            {
                // White colour keys leave each layer's start colour unchanged, so only alpha
                // varies: from 0 up to 1 at 10 percent of life, then back to 0.
                grad.SetKeys(
                    new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                    new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.1f), new GradientAlphaKey(0f, 1f) });
            }
            col.color = grad;

            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            if (sortBack)
            {
                r.sortingFudge = 2f; // arkada çizilsin
            }
            ps.Play();
            // Rebuilds the array on every call; there are only a few layers per effect, and Fade
            // iterates the result.
            var list = new List<ParticleSystem>(_systems);
            list.Add(ps);
            _systems = list.ToArray();
            // Only the first local layer named exactly Cekirdek becomes _core; the Hale and Beyaz
            // layers are never hidden by Fade.
            if (local && _core == null && name == "Cekirdek")
            {
                _core = go.transform;
            }
            return ps;
        }

        private static void Burst(ParticleSystem ps, int count)
        {
            // Emit adds particles at once, whatever the rate, which is how layers with a rate of 0
            // produce anything at all.
            ps.Emit(count);
        }

        // ---- malzeme ----

        private static Shader SpriteShader()
        {
            // Yesilcam/Sprite bulunamazsa HatFire'daki shader, o da yoksa URP Particles/Unlit.
            Shader s = Shader.Find("Yesilcam/Sprite");
            if (s == null)
            {
                // FindAnyObjectByType includes inactive objects here, so a disabled HatFire can
                // still supply its shader.
                var hat = Object.FindAnyObjectByType<HatFire>(FindObjectsInactive.Include);
                if (hat != null)
                {
                    s = hat.spriteShader;
                }
            }
            return s != null ? s : Shader.Find("Universal Render Pipeline/Particles/Unlit");
        }

        private static Material Add()
        {
            // The material check uses Unity's object truth test, so a destroyed material is
            // rebuilt, while textures are cached with C# null coalescing.
            return _add ? _add : (_add = Mat(_dot ?? (_dot = SoftDot(64, false)), true, "SpecialFx_Add"));
        }

        private static Material Alpha()
        {
            return _alpha ? _alpha : (_alpha = Mat(_puff ?? (_puff = SoftDot(64, true)), false, "SpecialFx_Alpha"));
        }

        private static Material Line()
        {
            return _line ? _line : (_line = Mat(_glow ?? (_glow = LineGlow()), true, "SpecialFx_Line"));
        }

        private static Material Mat(Texture tex, bool additive, string name)
        {
            var m = new Material(SpriteShader());
            m.name = name;
            // Setting both _MainTex and _BaseMap lets the same texture reach whichever property
            // name the chosen shader reads.
            m.SetTexture("_MainTex", tex);
            m.SetTexture("_BaseMap", tex);
            m.SetFloat("_ZWrite", 0f);
            m.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            // Additive materials add source times alpha onto the scene, while alpha materials
            // blend normally.
            m.SetFloat("_DstBlend", (float)(additive ? UnityEngine.Rendering.BlendMode.One : UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha));
            m.SetFloat("_Cutoff", additive ? 0f : 0.01f);
            // The additive queue, 3100, draws after the alpha-blended smoke at 3000, so glows land
            // on top of it.
            m.renderQueue = additive ? 3100 : 3000;
            return m;
        }

        // Yumuşak yuvarlak nokta dokusu; duman için beyaz renkli, toplar için kenara doğru kararır.
        private static Texture2D SoftDot(int n, bool whiteRgb)
        {
            var tex = new Texture2D(n, n, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            var px = new Color32[n * n];
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    // Pixel centres are mapped to the range -1 to 1, so t is 1 minus the distance
                    // from the centre and reaches 0 at the inscribed circle's edge.
                    float dx = (x + 0.5f) / n * 2f - 1f;
                    float dy = (y + 0.5f) / n * 2f - 1f;
                    float t = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                    // At distance 0.5, t is 0.5: the additive dot gives 0.25, or alpha 63, while
                    // the smoke dot gives SmoothStep(0, 1, 0.7) = 0.784, or alpha 199, so smoke is
                    // broader and softer.
                    t = whiteRgb ? Mathf.SmoothStep(0f, 1f, t * 1.4f) : t * t;
                    byte alpha = (byte)(t * 255f);
                    // For the additive dot, RGB equals alpha, so brightness also falls toward the
                    // edge; the smoke dot keeps RGB white and fades only through alpha.
                    byte rgb = whiteRgb ? (byte)255 : alpha;
                    px[y * n + x] = new Color32(rgb, rgb, rgb, alpha);
                }
            }
            tex.SetPixels32(px);
            tex.Apply();
            return tex;
        }

        // İnce çizgi için beyaz, enine kenarlara doğru söner. Renk çizginin renginden gelir.
        private static Texture2D LineGlow()
        {
            var tex = new Texture2D(4, 32, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            var px = new Color32[4 * 32];
            for (int y = 0; y < 32; y++)
            {
                // d is the distance from the centre row across the 32 rows; it is about 0.03 at
                // the middle and about 0.97 at the edge rows.
                float d = Mathf.Abs((y + 0.5f) / 32f * 2f - 1f);
                // The 1.5 power sharpens the falloff: the middle rows get alpha of about 243, and
                // the edge rows get about 1.
                byte alpha = (byte)(Mathf.Pow(Mathf.Clamp01(1f - d), 1.5f) * 255f);
                for (int x = 0; x < 4; x++)
                {
                    px[y * 4 + x] = new Color32(255, 255, 255, alpha);
                }
            }
            tex.SetPixels32(px);
            tex.Apply();
            return tex;
        }
    }

    // Süper saldırıda sahneyi kısa süre karartan perde.
    public class SuperDarken : MonoBehaviour
    {
        /// <summary>
        /// A single shared instance, created on first Flash; because the null check uses Unity's
        /// test, a destroyed instance is created again.
        /// </summary>
        private static SuperDarken _inst;
        private Material _mat;
        private float _t;
        private float _dur;

        /// <summary>
        /// Each call restarts the timer, so a new flash during a running one extends it rather than
        /// stacking.
        /// </summary>
        public static void Flash(float duration)
        {
            if (_inst == null)
            {
                Create();
            }
            // Create returns early without a main camera, leaving _inst null, and then nothing is
            // shown.
            if (_inst == null)
            {
                return;
            }
            _inst._t = 0f;
            _inst._dur = duration;
            _inst.gameObject.SetActive(true);
        }

        private static void Create()
        {
            var cam = Camera.main;
            if (cam == null)
            {
                return;
            }
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = "SuperDarken";
            // The collider is removed so the large quad does not take part in physics or raycasts.
            Destroy(go.GetComponent<Collider>());
            // Köşe renkleri beyaz olsun.
            var mf = go.GetComponent<MeshFilter>();
            // The mesh is copied before its colours are set, so the built-in quad mesh shared by
            // other primitives stays unchanged.
            var mesh = Object.Instantiate(mf.sharedMesh);
            var cols = new Color[mesh.vertexCount];
            for (int i = 0; i < cols.Length; i++) cols[i] = Color.white;
            mesh.colors = cols;
            mf.sharedMesh = mesh;
            var shader = Shader.Find("Yesilcam/Sprite");
            if (shader == null)
            {
                var hat = Object.FindAnyObjectByType<HatFire>(FindObjectsInactive.Include);
                if (hat) shader = hat.spriteShader;
            }
            var m = new Material(shader != null ? shader : Shader.Find("Universal Render Pipeline/Unlit"));
            // Perde düz olmalı, bu yüzden kendi düz beyaz dokusu.
            var tex = new Texture2D(1, 1);
            tex.SetPixel(0, 0, Color.white);
            tex.Apply();
            m.SetTexture("_MainTex", tex);
            m.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            m.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            m.SetFloat("_ZWrite", 0f);
            m.SetFloat("_Cutoff", 0f);
            m.renderQueue = 2999; // saydam efektlerden önce çizilsin
            var mr = go.GetComponent<MeshRenderer>();
            mr.sharedMaterial = m;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            _inst = go.AddComponent<SuperDarken>();
            _inst._mat = m;
        }

        private void LateUpdate()
        {
            // Unscaled time keeps the fade running at normal speed even when Time.timeScale is
            // slowed or zero.
            _t += Time.unscaledDeltaTime;
            // Kameranın önüne, kameraya dönük.
            var cam = Camera.main;
            if (cam != null)
            {
                Vector3 fwd = cam.transform.forward;
                // The forward vector is flattened to the horizontal plane, so the curtain stands
                // upright at height 1.5 and 2.5 units ahead of the camera's x position, and z
                // starts at 0.
                fwd.y = 0f;
                fwd.Normalize();
                Vector3 center = new Vector3(cam.transform.position.x, 1.5f, 0f) + fwd * 2.5f;
                transform.position = center;
                // The quad's +Z axis points along the camera's flattened forward, so its front
                // side faces the camera; the 120 by 60 scale covers the view.
                transform.rotation = Quaternion.LookRotation(fwd, Vector3.up);
                transform.localScale = new Vector3(120f, 60f, 1f);
            }
            // Alpha rises linearly over 0.08 seconds and falls over the last 0.25 seconds; with a
            // duration of 0.6, it is 0.5 at 0.04 seconds and 0.4 at 0.5 seconds.
            float a = (_t < 0.08f ? _t / 0.08f : Mathf.Clamp01((_dur - _t) / 0.25f));
            _mat.SetColor("_Color", new Color(0.02f, 0.01f, 0.05f, 0.72f * a));
            if (_t >= _dur)
            {
                // The object is deactivated rather than destroyed, so the next Flash reuses the
                // same quad and material.
                gameObject.SetActive(false);
            }
        }
    }

    // Test raporunu proje kökündeki Temp/AutoTest klasörüne yazar.
    public static class AutoTestReport
    {
        public static void Write(string name, string text)
        {
            try
            {
                // Relative paths resolve against the process working directory; an existing report
                // with the same name is overwritten.
                System.IO.Directory.CreateDirectory("Temp/AutoTest");
                System.IO.File.WriteAllText("Temp/AutoTest/" + name + ".txt", text);
            }
            catch (System.Exception e)
            {
                // Any IO failure is logged as a warning and swallowed, so a failed report never
                // stops the test run.
                Debug.LogWarning("Rapor yazılamadı: " + e.Message);
            }
        }
    }
}
