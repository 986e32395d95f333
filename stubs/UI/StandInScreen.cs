// Stand-in for the Unity engine (what the screen shows, as text), not the engine: written from this game's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>Stand-in only: the renderer's stand-in, reading the screen as text.</summary>
    public static class StandInScreen
    {
        /// <summary>
        /// Every active, enabled, non-empty Text under an active Canvas whose CanvasGroups (on itself and its
        /// ancestors) have alpha above zero - canvases by sortingOrder, texts in hierarchy order, rich-text tags
        /// stripped, one line per Text - then what GUI.Label and GUI.Box drew in the last OnGUI pass; joined by "\n".
        /// </summary>
        public static string Text()
        {
            var lines = new List<string>();
            foreach (var canvas in RootCanvases())
            {
                if (!GroupsVisible(canvas.transform.parent)) continue;
                Walk(canvas.transform, true, g =>
                {
                    if (g is UI.Text t && t.text.Length > 0)
                    {
                        string s = t.supportRichText ? StripRichText(t.text) : t.text;
                        if (s.Length > 0) lines.Add(s);
                    }
                });
            }
            lines.AddRange(GUI.StandInDrawn());
            return string.Join("\n", lines);
        }

        static readonly Regex Tags = new Regex(@"</?(b|i|color|size|material)(=[^>]*)?>|<quad[^>]*>", RegexOptions.IgnoreCase);
        internal static string StripRichText(string s) => Tags.Replace(s, "");

        /// <summary>Active, enabled canvases with no Canvas above them, by sortingOrder (ties: creation order).</summary>
        internal static IEnumerable<Canvas> RootCanvases()
            => Object.FindObjectsByType<Canvas>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .Where(c => c.isActiveAndEnabled && IsRoot(c))
                .OrderBy(c => c.sortingOrder).ToArray();

        static bool IsRoot(Canvas c)
        {
            for (var t = c.transform.parent; t != null; t = t.parent)
                if (t.GetComponent<Canvas>() != null) return false;
            return true;
        }

        static bool GroupsVisible(Transform t)
        {
            for (; t != null; t = t.parent)
                if (!GroupVisible(t)) return false;
            return true;
        }

        static bool GroupVisible(Transform t)
        {
            foreach (var g in t.GetComponents<CanvasGroup>())
                if (g.enabled && g.alpha <= 0f) return false;
            return true;
        }

        /// <summary>
        /// Depth-first by sibling index over active objects, calling visit for each active, enabled Graphic.
        /// With skipFaded, subtrees under a CanvasGroup with alpha 0 are skipped.
        /// </summary>
        internal static void Walk(Transform t, bool skipFaded, Action<Graphic> visit)
        {
            if (!t.gameObject.activeInHierarchy) return;
            if (skipFaded && !GroupVisible(t)) return;
            foreach (var g in t.GetComponents<Graphic>())
                if (g.isActiveAndEnabled) visit(g);
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), skipFaded, visit);
        }
    }
}
