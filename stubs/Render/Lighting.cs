// Stand-in for the Unity engine (UnityEngine lights, render settings, gizmos, layers), not the engine: written from this game's callers.
// Plain: values are kept and read back; nothing is lit or drawn.
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; } = LightShadows.None;
    }

    /// <summary>The scene's ambient light values. StandInReset restores a new scene's values (and Gizmos.color).</summary>
    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; }
        public static Color ambientLight { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }

        static RenderSettings() { StandInReset(); }

        internal static void StandInReset()
        {
            ambientIntensity = 1f;
            ambientLight = ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
            ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
            ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
            Gizmos.color = Color.white;
        }
    }

    /// <summary>Gizmos are editor drawing: the colour is kept, nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public struct LayerMask
    {
        /// <summary>Unity's built-in layers; any other name is -1.</summary>
        public static int NameToLayer(string layerName)
        {
            switch (layerName)
            {
                case "Default": return 0;
                case "TransparentFX": return 1;
                case "Ignore Raycast": return 2;
                case "Water": return 4;
                case "UI": return 5;
                default: return -1;
            }
        }
    }
}
