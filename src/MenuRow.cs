/*
 * Turns a Unity Selectable into a menu row that Init wires to its texts, background and up to
 * three delegates. OnSelect and OnDeselect set the selected flag and call Refresh, which redraws
 * the markers, the colours and the value read from the getter. Moves, submits and clicks all end
 * in the change or submit delegate.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace YesilcamFighters
{
    /// <summary>
    /// A focusable menu row. Navigable with keyboard and gamepad, mouse and touch work too.
    /// When selected it renders a gold cursor. When given a change delegate it hosts an option picker:
    /// left/right change the value, and a click goes to whichever arrow was clicked.
    /// </summary>
    public class MenuRow : Selectable, ISubmitHandler, IPointerClickHandler
    {
        static readonly Color Gold = new Color(1f, 0.78f, 0.2f);
        Text _label, _value;
        Image _bg;
        string _text;
        System.Func<string> _get;
        System.Action<int> _change;
        System.Action _submit;
        bool _selected;

        public void Init(string text, Text label, Text value, Image bg,
                         System.Func<string> get, System.Action<int> change, System.Action submit)
        {
            _text = text; _label = label; _value = value; _bg = bg;
            _get = get; _change = change; _submit = submit;
            Refresh();
        }

        void Refresh()
        {
            // Selection events can call Refresh before Init has set the label, so drawing is
            // skipped until then.
            if (_label == null) return;
            // Rows without a getter show markers on both sides, while option rows show only the
            // left one because their value text already carries arrows.
            _label.text = _selected ? (_get == null ? "►  " + _text + "  ◄" : "►  " + _text) : _text;
            _label.color = _selected ? Gold : Color.white;
            _bg.color = _selected ? new Color(1f, 0.78f, 0.2f, 0.12f) : new Color(1f, 1f, 1f, 0f);
            if (_value != null)
                _value.text = "◄  " + _get() + "  ►";
        }

        public override void OnSelect(BaseEventData e)
        {
            base.OnSelect(e);
            _selected = true;
            Refresh();
            FightAudio.Instance?.PlayMenuMove();
        }
        public override void OnDeselect(BaseEventData e)
        {
            base.OnDeselect(e);
            _selected = false;
            Refresh();
        }

        public override void OnPointerEnter(PointerEventData e)
        {
            base.OnPointerEnter(e);
            // Hovering selects the row, so the mouse goes through OnSelect and plays the same move
            // sound as the keyboard.
            if (EventSystem.current)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public override void OnMove(AxisEventData e)
        {
            // Option rows use left and right to change their value instead of moving focus, and
            // every other move falls through to normal navigation.
            if (_change != null && (e.moveDir == MoveDirection.Left || e.moveDir == MoveDirection.Right))
            {
                _change(e.moveDir == MoveDirection.Right ? +1 : -1);
                FightAudio.Instance?.PlayMenuMove();
                Refresh();
                return;
            }
            base.OnMove(e);
        }

        /// <summary>
        /// Keyboard or gamepad submit always steps an option forward by one.
        /// </summary>
        public void OnSubmit(BaseEventData e) { Activate(+1); }

        public void OnPointerClick(PointerEventData e)
        {
            if (e.button != PointerEventData.InputButton.Left) return;
            // An option row gets changed by the arrow that was actually clicked.
            int dir = 1;
            if (_change != null && _submit == null)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    (RectTransform)transform, e.position, e.pressEventCamera, out Vector2 p);
                // The point is relative to the row's pivot, so with a centred pivot a click on the
                // left half steps back and one on the right half steps forward.
                dir = p.x < 0 ? -1 : +1;
            }
            Activate(dir);
        }

        void Activate(int dir)
        {
            if (!IsActive() || !IsInteractable()) return;
            FightAudio.Instance?.PlayMenuOk();
            // The submit delegate wins, so a row given both delegates changes its value only
            // through left and right moves.
            if (_submit != null) { _submit(); return; }
            if (_change != null) { _change(dir); Refresh(); }
        }
    }
}
