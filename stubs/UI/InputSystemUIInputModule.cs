// Stand-in for the Unity Input System package (UnityEngine.InputSystem.UI), not the package: written from this game's callers.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// Runs from its EventSystem's Update once the default actions are assigned. Keys / pad d-pad / left stick edges
    /// send OnMove to the selected object, Enter / Numpad Enter / Space / pad south send OnSubmit, and a mouse move
    /// or click reaches the topmost raycast-target Graphic under the pointer (OnPointerEnter / OnPointerClick).
    /// </summary>
    public class InputSystemUIInputModule : BaseInputModule
    {
        bool _actions;
        GameObject _hovered;
        readonly Dictionary<Gamepad, Vector2> _stick = new Dictionary<Gamepad, Vector2>();

        public void AssignDefaultActions() => _actions = true;

        internal override void StandInProcess(EventSystem es)
        {
            if (!_actions) return;
            bool up = false, down = false, left = false, right = false, submit = false;
            var kb = Keyboard.current;
            if (kb != null)
            {
                up = kb.upArrowKey.wasPressedThisFrame || kb.wKey.wasPressedThisFrame;
                down = kb.downArrowKey.wasPressedThisFrame || kb.sKey.wasPressedThisFrame;
                left = kb.leftArrowKey.wasPressedThisFrame || kb.aKey.wasPressedThisFrame;
                right = kb.rightArrowKey.wasPressedThisFrame || kb.dKey.wasPressedThisFrame;
                submit = kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame || kb.spaceKey.wasPressedThisFrame;
            }
            var seen = new HashSet<Gamepad>();
            foreach (var g in Gamepad.all)
            {
                seen.Add(g);
                up |= g.dpad.up.wasPressedThisFrame;
                down |= g.dpad.down.wasPressedThisFrame;
                left |= g.dpad.left.wasPressedThisFrame;
                right |= g.dpad.right.wasPressedThisFrame;
                submit |= g.buttonSouth.wasPressedThisFrame;
                // The stick sends a move when it crosses 0.5 in a direction.
                Vector2 now = g.leftStick.ReadValue();
                _stick.TryGetValue(g, out Vector2 was);
                _stick[g] = now;
                up |= was.y < 0.5f && now.y >= 0.5f;
                down |= was.y > -0.5f && now.y <= -0.5f;
                right |= was.x < 0.5f && now.x >= 0.5f;
                left |= was.x > -0.5f && now.x <= -0.5f;
            }
            foreach (var g in new List<Gamepad>(_stick.Keys)) if (!seen.Contains(g)) _stick.Remove(g);

            if (up) Move(es, MoveDirection.Up, new Vector2(0, 1));
            if (down) Move(es, MoveDirection.Down, new Vector2(0, -1));
            if (left) Move(es, MoveDirection.Left, new Vector2(-1, 0));
            if (right) Move(es, MoveDirection.Right, new Vector2(1, 0));
            if (submit)
            {
                var data = new BaseEventData(es);
                EventSystem.Send<ISubmitHandler>(es.currentSelectedGameObject, h => h.OnSubmit(data));
            }

            if (InputStandIn.MouseMoved || InputStandIn.MouseClicked) Pointer(es, InputStandIn.MousePosition, InputStandIn.MouseClicked);
        }

        static void Move(EventSystem es, MoveDirection dir, Vector2 v)
        {
            var data = new AxisEventData(es) { moveDir = dir, moveVector = v };
            EventSystem.Send<IMoveHandler>(es.currentSelectedGameObject, h => h.OnMove(data));
        }

        void Pointer(EventSystem es, Vector2 pos, bool click)
        {
            GameObject hit = Raycast(pos);
            var data = new PointerEventData(es) { button = PointerEventData.InputButton.Left, position = pos };
            if (hit != _hovered)
            {
                _hovered = hit;
                var h = EventSystem.HandlerOf<IPointerEnterHandler>(hit);
                EventSystem.Send<IPointerEnterHandler>(h, x => x.OnPointerEnter(data));
            }
            if (!click) return;
            // A press on something that would not take the current selection clears it (the background, a label).
            if (EventSystem.HandlerOf<ISelectHandler>(hit) != es.currentSelectedGameObject) es.SetSelectedGameObject(null);
            var c = EventSystem.HandlerOf<IPointerClickHandler>(hit);
            EventSystem.Send<IPointerClickHandler>(c, x => x.OnPointerClick(data));
        }

        /// <summary>
        /// The topmost active, enabled raycast-target Graphic under the point, among canvases with an enabled
        /// GraphicRaycaster: highest sortingOrder first, then last in hierarchy order.
        /// </summary>
        static GameObject Raycast(Vector2 pos)
        {
            GameObject top = null;
            foreach (var canvas in StandInScreen.RootCanvases())
            {
                var ray = canvas.GetComponent<GraphicRaycaster>();
                if (ray == null || !ray.enabled) continue;
                StandInScreen.Walk(canvas.transform, false, g =>
                {
                    if (g.raycastTarget && g.rectTransform != null && g.rectTransform.StandInContainsScreenPoint(pos)) top = g.gameObject;
                });
            }
            return top;
        }
    }
}
