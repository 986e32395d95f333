// Stand-in for the Unity engine (math types), not the engine: written from this game's callers.
using System;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static Color red => new Color(1, 0, 0, 1);
        public static Color clear => new Color(0, 0, 0, 0);

        /// <summary>Per-channel blend; t clamped to 0..1.</summary>
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        public static Color operator *(Color x, float d) => new Color(x.r * d, x.g * d, x.b * d, x.a * d);
        public static Color operator *(float d, Color x) => x * d;
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        static byte ToByte(float f) => (byte)MathF.Round(Mathf.Clamp01(f) * 255f);
        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>Color keys and alpha keys, each blended linearly over 0..1 and held flat past the end keys.</summary>
    public class Gradient
    {
        GradientColorKey[] _colors = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        GradientAlphaKey[] _alphas = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])_colors.Clone();
            set { _colors = (GradientColorKey[])(value ?? new GradientColorKey[0]).Clone(); Array.Sort(_colors, (p, q) => p.time.CompareTo(q.time)); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])_alphas.Clone();
            set { _alphas = (GradientAlphaKey[])(value ?? new GradientAlphaKey[0]).Clone(); Array.Sort(_alphas, (p, q) => p.time.CompareTo(q.time)); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (_colors.Length > 0)
            {
                var (i, k) = Segment(Array.ConvertAll(_colors, key => key.time), time);
                c = Color.Lerp(_colors[i].color, _colors[Math.Min(i + 1, _colors.Length - 1)].color, k);
            }
            if (_alphas.Length > 0)
            {
                var (i, k) = Segment(Array.ConvertAll(_alphas, key => key.time), time);
                c.a = Mathf.Lerp(_alphas[i].alpha, _alphas[Math.Min(i + 1, _alphas.Length - 1)].alpha, k);
            }
            else c.a = 1f;
            return c;
        }

        /// <summary>The key i at or before t and the blend 0..1 toward key i + 1 (sorted times).</summary>
        static (int, float) Segment(float[] times, float t)
        {
            if (t <= times[0]) return (0, 0f);
            for (int i = 1; i < times.Length; i++)
                if (t <= times[i])
                {
                    float span = times[i] - times[i - 1];
                    return (i - 1, span > 0 ? (t - times[i - 1]) / span : 1f);
                }
            return (times.Length - 1, 0f);
        }
    }
}
