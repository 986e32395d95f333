// Stand-in for the Unity engine (UnityEngine materials, shaders, textures, fonts, resources), not the engine: written from this game's callers.
// Plain: values are kept and read back; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Just a name: Find always gives a shader of the name asked for.</summary>
    public sealed class Shader : Object
    {
        Shader() { }
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>
    /// Named properties in dictionaries. `color` is "_Color" and `mainTexture` (with its scale and
    /// offset) is "_MainTex". A property never set reads as 0 / clear / null, and HasProperty tells
    /// whether it was set.
    /// </summary>
    public class Material : Object
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> _scales = new Dictionary<string, Vector2>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name + " (Instance)";
            shader = source.shader; renderQueue = source.renderQueue;
            foreach (var kv in source._floats) _floats[kv.Key] = kv.Value;
            foreach (var kv in source._colors) _colors[kv.Key] = kv.Value;
            foreach (var kv in source._vectors) _vectors[kv.Key] = kv.Value;
            foreach (var kv in source._textures) _textures[kv.Key] = kv.Value;
            foreach (var kv in source._scales) _scales[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        public void SetFloat(string name, float value) => _floats[name] = value;
        public void SetInt(string name, int value) => _floats[name] = value;
        public void SetColor(string name, Color value) => _colors[name] = value;
        public void SetVector(string name, Vector4 value) => _vectors[name] = value;
        public void SetTexture(string name, Texture value) => _textures[name] = value;
        public void SetTextureScale(string name, Vector2 value) => _scales[name] = value;

        public float GetFloat(string name) => _floats.TryGetValue(name, out var v) ? v : 0f;
        public int GetInt(string name) => (int)GetFloat(name);
        public Color GetColor(string name) => _colors.TryGetValue(name, out var v) ? v : default;
        public Texture GetTexture(string name) => _textures.TryGetValue(name, out var v) ? v : null;
        /// <summary>A texture whose scale was never set has tiling (1, 1).</summary>
        public Vector2 GetTextureScale(string name) => _scales.TryGetValue(name, out var v) ? v : new Vector2(1f, 1f);

        public bool HasProperty(string name) => _floats.ContainsKey(name) || _colors.ContainsKey(name) || _vectors.ContainsKey(name)
            || _textures.ContainsKey(name) || _scales.ContainsKey(name);
    }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        protected Texture() { }
        public int width { get; protected set; }
        public int height { get; protected set; }
        /// <summary>Setting sets both directions; reading gives the horizontal one.</summary>
        public TextureWrapMode wrapMode { get => wrapModeU; set { wrapModeU = value; wrapModeV = value; } }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>Pixel data (row by row from the bottom), blank (0, 0, 0, 0) when made. Apply does nothing.</summary>
    public class Texture2D : Texture
    {
        Color32[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0) throw new ArgumentException("texture size must not be negative");
            this.width = width; this.height = height;
            _pixels = new Color32[width * height];
        }

        /// <summary>A pixel outside the texture is not written.</summary>
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = To32(color); }

        public void SetPixels(Color[] colors)
        {
            Check(colors.Length);
            for (int i = 0; i < _pixels.Length; i++) _pixels[i] = To32(colors[i]);
        }
        public void SetPixels32(Color32[] colors) { Check(colors.Length); _pixels = (Color32[])colors.Clone(); }
        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        void Check(int n) { if (n != _pixels.Length) throw new ArgumentException($"{n} pixels given for a {width}x{height} texture"); }
        static byte B(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
        static Color32 To32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
    }

    /// <summary>A named font; nothing is loaded (this machine has no fonts to load).</summary>
    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        /// <summary>Gives a font named after the first name asked for.</summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontNames, int size)
            => new Font(fontNames != null && fontNames.Length > 0 ? fontNames[0] : "Font");
    }

    /// <summary>
    /// Load finds a texture by its path (no extension) among the PNG files of the Resources folder beside the
    /// program: its size is read from the PNG header, its pixels stay blank. Anything else is null. The built-in
    /// resource is a Font of that name.
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            var file = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
            if (!typeof(T).IsAssignableFrom(typeof(Texture2D)) || !System.IO.File.Exists(file)) return null;
            var png = System.IO.File.ReadAllBytes(file);
            int Word(int at) => png[at] << 24 | png[at + 1] << 16 | png[at + 2] << 8 | png[at + 3];
            return (T)(Object)new Texture2D(Word(16), Word(20)) { name = System.IO.Path.GetFileName(path) };
        }
        public static T GetBuiltinResource<T>(string path) where T : Object
            => typeof(T).IsAssignableFrom(typeof(Font)) ? (T)(Object)new Font(path) : null;
    }
}
