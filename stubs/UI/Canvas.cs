// Stand-in for the Unity engine (Canvas, CanvasGroup, CanvasScaler, GraphicRaycaster), not the engine: written from this game's callers.
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    /// <summary>A UI root. Only overlay drawing is modelled: its rect is the screen divided by the CanvasScaler's factor.</summary>
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
    }

    /// <summary>Fades a subtree: at alpha 0 its texts are not on the screen.</summary>
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }

        /// <summary>ScaleWithScreenSize: 2^lerp(log2(w/refW), log2(h/refH), match); otherwise 1.</summary>
        internal float StandInScaleFactor()
        {
            if (!enabled || uiScaleMode != ScaleMode.ScaleWithScreenSize) return 1f;
            if (referenceResolution.x <= 0f || referenceResolution.y <= 0f || Screen.width <= 0 || Screen.height <= 0) return 1f;
            double lw = Math.Log(Screen.width / (double)referenceResolution.x, 2);
            double lh = Math.Log(Screen.height / (double)referenceResolution.y, 2);
            return (float)Math.Pow(2, lw + (lh - lw) * matchWidthOrHeight);
        }
    }

    /// <summary>Lets the UI input module find this canvas' raycast-target graphics under the pointer.</summary>
    public class GraphicRaycaster : MonoBehaviour { }
}
