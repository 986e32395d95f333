// Stand-in for the Unity engine (immediate-mode GUI), not the engine: written from this game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's immediate-mode GUI types without drawing. Label and Box keep their
    /// non-empty text, with rich-text tags stripped when the style asks, in a per-frame list that
    /// StandInBeginFrame clears. StandInReset also restores the static colour, matrix and skin.
    /// </summary>
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    /// <summary>Values are kept; nothing is drawn.</summary>
    public class GUIStyle
    {
        internal GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            richText = other.richText; font = other.font;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
        public Font font { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public class GUISkin
    {
        internal GUISkin() { }
        public GUIStyle label { get; set; } = new GUIStyle { normal = new GUIStyleState { textColor = Color.white } };
        public GUIStyle box { get; set; } = new GUIStyle { alignment = TextAnchor.UpperCenter, normal = new GUIStyleState { textColor = Color.white } };
    }

    /// <summary>Label and Box record their text for the frame (read by StandInScreen.Text); nothing is drawn.</summary>
    public static class GUI
    {
        static readonly List<string> _drawn = new List<string>();
        static GUISkin _skin;

        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get => _skin ??= new GUISkin(); set => _skin = value; }

        public static void Label(Rect position, string text, GUIStyle style) => Record(text, style);
        public static void Box(Rect position, string text, GUIStyle style) => Record(text, style);
        /// <summary>
        /// This stub has an empty body here, unlike Unity, which draws the texture.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }

        static void Record(string text, GUIStyle style)
        {
            if (string.IsNullOrEmpty(text)) return;
            if (style != null && style.richText) text = StandInScreen.StripRichText(text);
            if (text.Length > 0) _drawn.Add(text);
        }

        internal static IReadOnlyList<string> StandInDrawn() => _drawn;

        /// <summary>Called by the player loop just before the OnGUI pass.</summary>
        internal static void StandInBeginFrame() => _drawn.Clear();

        internal static void StandInReset()
        {
            _drawn.Clear();
            _skin = null;
            color = Color.white;
            matrix = Matrix4x4.identity;
        }
    }
}
