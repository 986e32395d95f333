// Stand-in for the Unity engine (RectTransform), not the engine: written from this game's callers.
namespace UnityEngine
{
    /// <summary>
    /// A Transform with a rectangle: anchors in the parent's rect, a pivot, an anchored position and a size delta.
    /// Only the rect layout is modelled (localPosition is not driven by it); rotation is ignored on screen.
    /// </summary>
    public class RectTransform : Transform
    {
        internal RectTransform() { }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>Lower-left corner relative to the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1f - pivot.x), d.y * (1f - pivot.y));
            }
        }

        /// <summary>Upper-right corner relative to the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get => new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
            }
        }

        /// <summary>The rectangle in local units, relative to the pivot.</summary>
        public Rect rect
        {
            get
            {
                float w, h;
                if (IsRootCanvas(out float scale))
                {
                    w = Screen.width / scale; h = Screen.height / scale;
                    return new Rect(-0.5f * w, -0.5f * h, w, h);
                }
                var p = parent as RectTransform;
                Rect pr = p != null ? p.rect : new Rect(0, 0, 0, 0);
                w = pr.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                h = pr.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        /// <summary>True for the RectTransform of a root Canvas (no Canvas above it); gives its scale factor.</summary>
        bool IsRootCanvas(out float scale)
        {
            scale = 1f;
            var canvas = GetComponent<Canvas>();
            if (canvas == null) return false;
            for (var t = parent; t != null; t = t.parent)
                if (t.GetComponent<Canvas>() != null) return false;
            var scaler = GetComponent<UI.CanvasScaler>();
            if (scaler != null) scale = scaler.StandInScaleFactor();
            return true;
        }

        /// <summary>Maps a local point to screen pixels: screen = origin + scale * local (rotation ignored).</summary>
        internal void StandInLocalToScreen(out Vector2 origin, out Vector2 scale)
        {
            if (IsRootCanvas(out float s))
            {
                origin = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                scale = new Vector2(s, s);
                return;
            }
            var p = parent as RectTransform;
            Vector2 po = Vector2.zero, ps = Vector2.one;
            Rect pr = new Rect(0, 0, 0, 0);
            if (p != null) { p.StandInLocalToScreen(out po, out ps); pr = p.rect; }
            // The pivot sits at the anchor reference point (the pivot's fraction of the anchor box) plus anchoredPosition.
            float px = pr.x + pr.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) + anchoredPosition.x;
            float py = pr.y + pr.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) + anchoredPosition.y;
            origin = new Vector2(po.x + ps.x * px, po.y + ps.y * py);
            scale = new Vector2(ps.x * localScale.x, ps.y * localScale.y);
        }

        /// <summary>This rectangle on the screen in pixels (origin bottom-left).</summary>
        internal Rect StandInScreenRect()
        {
            StandInLocalToScreen(out Vector2 o, out Vector2 s);
            Rect r = rect;
            float x0 = o.x + s.x * r.x, x1 = o.x + s.x * (r.x + r.width);
            float y0 = o.y + s.y * r.y, y1 = o.y + s.y * (r.y + r.height);
            float xMin = System.Math.Min(x0, x1), yMin = System.Math.Min(y0, y1);
            return new Rect(xMin, yMin, System.Math.Max(x0, x1) - xMin, System.Math.Max(y0, y1) - yMin);
        }

        internal bool StandInContainsScreenPoint(Vector2 p)
        {
            Rect r = StandInScreenRect();
            return p.x >= r.x && p.x <= r.x + r.width && p.y >= r.y && p.y <= r.y + r.height;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>The screen point in the rect's local units, relative to its pivot (overlay canvases: the camera is not used).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            rect.StandInLocalToScreen(out Vector2 o, out Vector2 s);
            if (s.x == 0f || s.y == 0f) return false;
            localPoint = new Vector2((screenPoint.x - o.x) / s.x, (screenPoint.y - o.y) / s.y);
            return true;
        }
    }
}
