// Stand-in for the Unity engine (UnityEngine.UI.Selectable), not the engine: written from this game's callers.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Imitates Unity's Selectable. A move event picks a neighbour through the FindSelectableOn
    /// methods and hands it to the EventSystem as the new selection, while the select, deselect and
    /// pointer-enter handlers do nothing.
    /// </summary>
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public bool wrapAround { get; set; }
    }

    /// <summary>
    /// A UI element that can be selected and navigated. Colour transitions are not drawn. Navigation finds the
    /// nearest active, interactable selectable in the direction by screen position (rect centres).
    /// </summary>
    public class Selectable : MonoBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler, IPointerEnterHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public Graphic targetGraphic { get; set; }
        public Transition transition { get; set; } = Transition.ColorTint;
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public bool interactable { get; set; } = true;

        public virtual bool IsActive() => isActiveAndEnabled;
        public virtual bool IsInteractable() => interactable;

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
            }
            if (next == null || !next.IsActive()) return;
            var es = eventData.eventSystem != null ? eventData.eventSystem : EventSystem.current;
            if (es != null) es.SetSelectedGameObject(next.gameObject);
        }

        public virtual Selectable FindSelectableOnUp() => Vertical ? Find(new Vector2(0, 1)) : null;
        public virtual Selectable FindSelectableOnDown() => Vertical ? Find(new Vector2(0, -1)) : null;
        public virtual Selectable FindSelectableOnLeft() => Horizontal ? Find(new Vector2(-1, 0)) : null;
        public virtual Selectable FindSelectableOnRight() => Horizontal ? Find(new Vector2(1, 0)) : null;

        /// <summary>
        /// Explicit mode finds nothing in this stub, since Navigation carries no selectOnUp-style
        /// targets, whereas Unity returns those explicit targets.
        /// </summary>
        bool Vertical => navigation.mode == Navigation.Mode.Vertical || navigation.mode == Navigation.Mode.Automatic;
        bool Horizontal => navigation.mode == Navigation.Mode.Horizontal || navigation.mode == Navigation.Mode.Automatic;

        /// <summary>
        /// The nearest candidate whose centre lies ahead in dir; with wrapAround (Horizontal/Vertical modes) and
        /// nothing ahead, the farthest one behind (from the last row down to the first).
        /// </summary>
        Selectable Find(Vector2 dir)
        {
            Vector2 me = Centre(this);
            Selectable best = null, wrap = null;
            float bestDist = float.MaxValue, wrapAlong = 0f;
            foreach (var s in FindObjectsByType<Selectable>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if (s == this || !s.IsActive() || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
                Vector2 d = Centre(s) - me;
                float along = Vector2.Dot(d, dir);
                if (along > 0.01f)
                {
                    // This stub ranks candidates by plain squared distance, while Unity's own
                    // search also weighs how closely a candidate lines up with the direction.
                    if (d.sqrMagnitude < bestDist) { bestDist = d.sqrMagnitude; best = s; }
                }
                else if (along < -0.01f && -along > wrapAlong) { wrapAlong = -along; wrap = s; }
            }
            bool wraps = navigation.wrapAround && (navigation.mode == Navigation.Mode.Vertical || navigation.mode == Navigation.Mode.Horizontal);
            return best != null ? best : wraps ? wrap : null;
        }

        static Vector2 Centre(Selectable s)
        {
            if (s.transform is RectTransform rt)
            {
                Rect r = rt.StandInScreenRect();
                return new Vector2(r.x + r.width * 0.5f, r.y + r.height * 0.5f);
            }
            Vector3 p = s.transform.position;
            return new Vector2(p.x, p.y);
        }
    }
}
