// Stand-in for the Unity Input System (UnityEngine.InputSystem.Controls), not the package: written from this game's callers.
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A key or button. Its state changes only in InputStandIn.NextFrame, one queued state per frame.</summary>
    public class ButtonControl
    {
        readonly Queue<bool> _queued = new Queue<bool>();

        internal ButtonControl() { }

        public bool isPressed { get; private set; }
        /// <summary>True for exactly the one frame in which the control went down.</summary>
        public bool wasPressedThisFrame { get; private set; }

        internal void Queue(bool down) => _queued.Enqueue(down);

        internal void Step()
        {
            bool was = isPressed;
            if (_queued.Count > 0) isPressed = _queued.Dequeue();
            wasPressedThisFrame = isPressed && !was;
        }

        /// <summary>Nothing queued, not down and no edge: NextFrame can stop stepping it.</summary>
        internal bool Idle => _queued.Count == 0 && !isPressed && !wasPressedThisFrame;

        internal void Release()
        {
            _queued.Clear();
            isPressed = wasPressedThisFrame = false;
        }
    }

    public class DpadControl
    {
        internal DpadControl() { }
        public ButtonControl up { get; } = new ButtonControl();
        public ButtonControl down { get; } = new ButtonControl();
        public ButtonControl left { get; } = new ButtonControl();
        public ButtonControl right { get; } = new ButtonControl();
    }

    /// <summary>
    /// A stick fed as four directions at full deflection (key names padN.leftStick.left etc.);
    /// a diagonal has length 1.
    /// </summary>
    public class StickControl
    {
        internal readonly ButtonControl up = new ButtonControl(), down = new ButtonControl(),
                                        left = new ButtonControl(), right = new ButtonControl();

        internal StickControl() { }

        public Vector2 ReadValue()
        {
            float x = (right.isPressed ? 1f : 0f) - (left.isPressed ? 1f : 0f);
            float y = (up.isPressed ? 1f : 0f) - (down.isPressed ? 1f : 0f);
            float k = x != 0f && y != 0f ? 0.70710678f : 1f;
            return new Vector2(x * k, y * k);
        }
    }
}
