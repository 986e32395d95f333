// Stand-in for the Unity engine (UnityEngine.ParticleSystem), not the engine: written from this game's callers.
// Plain: module values are kept and read back; no particle moves. Emit only counts particles.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5 }
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float sortingFudge { get; set; }
    }

    /// <summary>
    /// Plays from the start (play on awake). The modules are views: their setters write into this
    /// system. particleCount is what Emit added (up to maxParticles) until a clear.
    /// </summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        readonly MainData _main = new MainData();
        readonly EmissionData _emission = new EmissionData();
        readonly ShapeData _shape = new ShapeData();
        readonly VelocityData _velocity = new VelocityData();
        readonly SizeData _size = new SizeData();
        readonly ColorData _color = new ColorData();
        readonly NoiseData _noise = new NoiseData();

        public bool isPlaying { get; private set; } = true;
        public int particleCount { get; private set; }

        public MainModule main => new MainModule(_main);
        public EmissionModule emission => new EmissionModule(_emission);
        public ShapeModule shape => new ShapeModule(_shape);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(_velocity);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(_size);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(_color);
        public NoiseModule noise => new NoiseModule(_noise);

        // withChildren is accepted but only this system is affected.
        public void Play(bool withChildren = true) => isPlaying = true;
        /// <summary>
        /// withChildren is ignored here, so child systems keep playing, unlike Unity, which stops
        /// them too. Particles never die in this stub, so with the default StopEmitting,
        /// particleCount stays as it is until a clear.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            isPlaying = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) particleCount = 0;
        }
        /// <summary>
        /// Only this system is cleared, whereas Unity also clears the child systems when
        /// withChildren is true.
        /// </summary>
        public void Clear(bool withChildren = true) => particleCount = 0;
        public void Emit(int count) => particleCount = Math.Min(_main.maxParticles, particleCount + Math.Max(0, count));
        /// <summary>
        /// The emit parameters are ignored and only the count is added, whereas Unity gives the
        /// emitted particles the position, velocity, size, lifetime and colour set in them.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => Emit(count);

        internal sealed class MainData
        {
            public bool loop = true, playOnAwake = true, prewarm, useUnscaledTime;
            public ParticleSystemSimulationSpace simulationSpace;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f, gravityModifier = 0f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
        }
        internal sealed class EmissionData { public bool enabled = true; public MinMaxCurve rateOverTime = 10f; }
        internal sealed class ShapeData { public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone; public float angle = 25f, radius = 1f; public Vector3 scale = new Vector3(1f, 1f, 1f); }
        internal sealed class VelocityData { public bool enabled; public ParticleSystemSimulationSpace space; public MinMaxCurve x, y, z; }
        internal sealed class SizeData { public bool enabled; public MinMaxCurve size = 1f; }
        internal sealed class ColorData { public bool enabled; public MinMaxGradient color = Color.white; }
        internal sealed class NoiseData { public bool enabled; public MinMaxCurve strength = 1f; public float frequency = 0.5f; }

        public struct MainModule
        {
            readonly MainData d;
            internal MainModule(MainData data) { d = data; }
            public bool loop { get => d.loop; set => d.loop = value; }
            public bool playOnAwake { get => d.playOnAwake; set => d.playOnAwake = value; }
            public bool prewarm { get => d.prewarm; set => d.prewarm = value; }
            public bool useUnscaledTime { get => d.useUnscaledTime; set => d.useUnscaledTime = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => d.simulationSpace; set => d.simulationSpace = value; }
            public MinMaxCurve startLifetime { get => d.startLifetime; set => d.startLifetime = value; }
            public MinMaxCurve startSpeed { get => d.startSpeed; set => d.startSpeed = value; }
            public MinMaxCurve startSize { get => d.startSize; set => d.startSize = value; }
            public MinMaxCurve startRotation { get => d.startRotation; set => d.startRotation = value; }
            public MinMaxCurve gravityModifier { get => d.gravityModifier; set => d.gravityModifier = value; }
            public MinMaxGradient startColor { get => d.startColor; set => d.startColor = value; }
            public int maxParticles { get => d.maxParticles; set => d.maxParticles = value; }
        }

        public struct EmissionModule
        {
            readonly EmissionData d;
            internal EmissionModule(EmissionData data) { d = data; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve rateOverTime { get => d.rateOverTime; set => d.rateOverTime = value; }
        }

        public struct ShapeModule
        {
            readonly ShapeData d;
            internal ShapeModule(ShapeData data) { d = data; }
            public ParticleSystemShapeType shapeType { get => d.shapeType; set => d.shapeType = value; }
            public float angle { get => d.angle; set => d.angle = value; }
            public float radius { get => d.radius; set => d.radius = value; }
            public Vector3 scale { get => d.scale; set => d.scale = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly VelocityData d;
            internal VelocityOverLifetimeModule(VelocityData data) { d = data; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public ParticleSystemSimulationSpace space { get => d.space; set => d.space = value; }
            public MinMaxCurve x { get => d.x; set => d.x = value; }
            public MinMaxCurve y { get => d.y; set => d.y = value; }
            public MinMaxCurve z { get => d.z; set => d.z = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly SizeData d;
            internal SizeOverLifetimeModule(SizeData data) { d = data; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve size { get => d.size; set => d.size = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ColorData d;
            internal ColorOverLifetimeModule(ColorData data) { d = data; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxGradient color { get => d.color; set => d.color = value; }
        }

        public struct NoiseModule
        {
            readonly NoiseData d;
            internal NoiseModule(NoiseData data) { d = data; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve strength { get => d.strength; set => d.strength = value; }
            public float frequency { get => d.frequency; set => d.frequency = value; }
        }

        /// <summary>A constant, a random range between two constants, or a curve with a multiplier.</summary>
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            /// <summary>The constant is kept in constantMax.</summary>
            public float constant { get => constantMax; set => constantMax = value; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }

            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>A colour or a gradient.</summary>
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public Gradient gradient { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
            public bool applyShapeToPosition { get; set; }
        }
    }
}
