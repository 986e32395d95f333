/*
 * Builds one particle system at runtime as a child of this object, then emits sparks from it only
 * on demand. Awake configures a non-looping, world-space system with emission turned off, so no
 * particles appear until Spawn calls Emit. Each Spawn sends a burst of coloured sparks plus one
 * larger flash particle at the hit point. The particles run on unscaled time, so they keep moving
 * when Time.timeScale is lowered.
 */
using UnityEngine;

namespace YesilcamFighters
{
    // Çalışma zamanında, kod kaynaklı kıvılcım parçacığı üretir: ayrı bir prefab
    // dosyası gerektirmez, yeni bir dövüşçü prefab'ına aynı kodu ekleyince
    // efekt de otomatik gelir.
    public class HitEffects : MonoBehaviour
    {
        public Material sparkMaterial;

        public Color hitColor = new Color(1f, 0.85f, 0.4f);
        public Color heavyHitColor = new Color(1f, 0.45f, 0.2f);
        public Color blockColor = new Color(0.45f, 0.75f, 1f);

        private ParticleSystem _ps;

        void Awake()
        {
            var go = new GameObject("HitSparks");
            go.transform.SetParent(transform, false);
            _ps = go.AddComponent<ParticleSystem>();
            // Stops and clears the freshly added system before its modules are reconfigured.
            _ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = _ps.main;
            main.playOnAwake = false;
            main.loop = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.12f, 0.25f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(2f, 6f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.04f, 0.1f);
            // World space keeps emitted sparks where they were spawned even while the fighter
            // moves on.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 400;
            main.gravityModifier = 0.3f;
            main.useUnscaledTime = true;

            var emission = _ps.emission;
            // With the emission module off, Play below starts the system without spawning
            // anything, and particles come only from Emit in Spawn.
            emission.enabled = false;

            var shape = _ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.05f;

            var sol = _ps.sizeOverLifetime;
            sol.enabled = true;
            // Each particle shrinks linearly from full size to zero over its lifetime.
            sol.size = new ParticleSystem.MinMaxCurve(1f,
                AnimationCurve.Linear(0f, 1f, 1f, 0f));

            var prend = go.GetComponent<ParticleSystemRenderer>();
            prend.renderMode = ParticleSystemRenderMode.Stretch;
            prend.velocityScale = 0.04f;
            prend.lengthScale = 1.5f;
            if (sparkMaterial)
                prend.sharedMaterial = sparkMaterial;

            _ps.Play();
        }

        public void Spawn(Vector3 point, bool blocked, bool heavy)
        {
            // Returns quietly if Awake has not built the system yet.
            if (_ps == null) return;

            var emit = new ParticleSystem.EmitParams
            {
                position = point,
                applyShapeToPosition = true,
                startColor = blocked ? blockColor : (heavy ? heavyHitColor : hitColor),
            };
            // A blocked hit gives the fewest sparks (10), a heavy hit the most (34) and a normal
            // hit 18. When both flags are set, blocked wins over heavy.
            int count = blocked ? 10 : (heavy ? 34 : 18);
            _ps.Emit(emit, count);

            var flashEmit = new ParticleSystem.EmitParams
            {
                position = point,
                velocity = Vector3.zero,
                startSize = blocked ? 0.25f : (heavy ? 0.55f : 0.35f),
                startLifetime = 0.08f,
                startColor = blocked ? blockColor : Color.white,
            };
            // A single zero-velocity particle lasting 0.08 s, larger than any spark (0.25–0.55 vs
            // 0.04–0.1), reads as a brief flash. It sits exactly at the point because shape offset
            // is not applied to it.
            _ps.Emit(flashEmit, 1);
        }
    }
}
