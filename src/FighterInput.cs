using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace YesilcamFighters
{
    /// <summary>
    /// Bir dövüşçünün girdisi: oyuncu yuvasının klavye tuşları ve gamepad'i, ya da bir betik
    /// (bot, CPU, antrenman mankeni). Yönler bakış yönüne göredir. Son yönlerin geçmişinden
    /// çeyrek daire hareketleri tanınır; F3 listesi için de kısa bir kayıt tutulur.
    /// </summary>
    public class FighterInput : MonoBehaviour
    {
        /// <summary>P1: W A S D + T Y G H ve 1. gamepad. P2: ok tuşları + Numpad 4 5 1 2 ve 2. gamepad.</summary>
        public PlayerSlot slot;

        /// <summary>
        /// When set, Sample returns scripted(facing) instead of reading the devices. Its frames
        /// still go through the history and the log like device frames.
        /// </summary>
        [NonSerialized] public Func<int, InputFrame> scripted;

        /// <summary>↓↘→ and ↓↙← in numpad notation relative to facing.</summary>
        public static readonly int[] QuarterCircleForward = { 2, 3, 6 };
        public static readonly int[] QuarterCircleBack = { 2, 1, 4 };

        /// <summary>One row of the F3 list: a direction and pressed buttons, and how long they lasted.</summary>
        public struct LogEntry
        {
            public int frames;     // samples this entry has lasted
            public int numpad;     // direction, numpad notation
            public byte pressed;   // buttons pressed on the entry's first sample
            public bool motion;    // a motion was recognised while this entry was the newest
        }

        const int HistorySize = 32;   // more than the 20-sample window FighterController asks for
        const int LogSize = 18;       // the input display's rows
        const float StickDeadZone = 0.5f;

        readonly int[] _history = new int[HistorySize];
        int _historyNext, _historyCount;
        readonly LogEntry[] _log = new LogEntry[LogSize];   // [0] is the newest
        int _logCount;
        byte _pending;          // presses seen in Update that no Sample has reported yet
        int _edgeFrame = -1;    // frame whose device press edges were already taken

        public int MotionCount { get; private set; }
        public int LogCount => _logCount;
        /// <summary>Newest first: 0 is the current entry.</summary>
        public LogEntry GetLog(int i) => _log[i];

        /// <summary>The slot's pad: the first gamepad for P1, the second for P2; null when it is not plugged.</summary>
        public Gamepad AssignedPad
        {
            get
            {
                int i = (int)slot;
                return i < Gamepad.all.Count ? Gamepad.all[i] : null;
            }
        }

        public void SetSlot(PlayerSlot s)
        {
            slot = s;
            _pending = 0;
        }

        void Update()
        {
            // A press that comes and goes in a frame without a fixed step would never be seen by
            // Sample, so it is kept until the next one.
            byte edges = TakeEdges();
            if (scripted == null && !GameMenu.IsOpen) _pending |= edges;
        }

        /// <summary>
        /// Called once per simulation tick. pressed holds each button that went down since the
        /// previous Sample, so one press is reported once however many fixed steps a frame has.
        /// </summary>
        public InputFrame Sample(int facing)
        {
            byte pressed = (byte)(_pending | TakeEdges());
            _pending = 0;

            InputFrame f = default;
            if (scripted != null) f = scripted(facing);
            // Menü/duraklatma açıkken dövüş girdisi durur; basılanlar saklanmaz, atılır.
            else if (!GameMenu.IsOpen)
            {
                bool left = false, right = false, up = false, down = false;
                var kb = Keyboard.current;
                if (kb != null && slot == PlayerSlot.P1)
                {
                    left = kb.aKey.isPressed; right = kb.dKey.isPressed; up = kb.wKey.isPressed; down = kb.sKey.isPressed;
                }
                else if (kb != null)
                {
                    left = kb.leftArrowKey.isPressed; right = kb.rightArrowKey.isPressed;
                    up = kb.upArrowKey.isPressed; down = kb.downArrowKey.isPressed;
                }
                var pad = AssignedPad;
                if (pad != null)
                {
                    Vector2 s = pad.leftStick.ReadValue();
                    left |= pad.dpad.left.isPressed || s.x < -StickDeadZone;
                    right |= pad.dpad.right.isPressed || s.x > StickDeadZone;
                    up |= pad.dpad.up.isPressed || s.y > StickDeadZone;
                    down |= pad.dpad.down.isPressed || s.y < -StickDeadZone;
                }
                // Opposite directions cancel. x is a world direction times facing, so +1 is toward
                // the opponent.
                int worldX = (right ? 1 : 0) - (left ? 1 : 0);
                f.x = facing < 0 ? -worldX : worldX;
                f.y = (up ? 1 : 0) - (down ? 1 : 0);
                f.held = ReadButtons(false);
                f.pressed = pressed;
            }

            Record(f);
            return f;
        }

        /// <summary>
        /// True when the directions of the last window samples hold the pattern's steps in order
        /// (other directions may come between them).
        /// </summary>
        public bool MotionMatches(int[] pattern, int window)
        {
            int n = Mathf.Min(window, _historyCount), step = 0;
            // Oldest of the window first.
            for (int i = n; i >= 1 && step < pattern.Length; i--)
                if (_history[(_historyNext - i + HistorySize) % HistorySize] == pattern[step]) step++;
            if (step < pattern.Length) return false;

            MotionCount++;
            if (_logCount > 0) _log[0].motion = true;
            return true;
        }

        /// <summary>Forgets the directions, so a motion already used cannot match again.</summary>
        public void ClearHistory() => _historyCount = 0;

        void Record(InputFrame f)
        {
            int numpad = f.Numpad;
            _history[_historyNext] = numpad;
            _historyNext = (_historyNext + 1) % HistorySize;
            if (_historyCount < HistorySize) _historyCount++;

            // Same direction and same pressed buttons: the newest entry just lasts one more sample.
            if (_logCount > 0 && _log[0].numpad == numpad && _log[0].pressed == f.pressed)
            {
                _log[0].frames++;
                return;
            }
            Array.Copy(_log, 0, _log, 1, LogSize - 1);
            _log[0] = new LogEntry { frames = 1, numpad = numpad, pressed = f.pressed };
            if (_logCount < LogSize) _logCount++;
        }

        /// <summary>
        /// The devices' press edges of this frame, taken only once per frame: a second Sample in
        /// the same frame, or the Update after it, gets nothing.
        /// </summary>
        byte TakeEdges()
        {
            if (_edgeFrame == Time.frameCount) return 0;
            _edgeFrame = Time.frameCount;
            return ReadButtons(true);
        }

        /// <summary>Bit (int)FButton for each button of this slot that is held (or went down this frame).</summary>
        byte ReadButtons(bool edges)
        {
            int mask = 0;
            var kb = Keyboard.current;
            if (kb != null)
            {
                // Order of FButton: light punch, heavy punch, light kick, heavy kick.
                var keys = slot == PlayerSlot.P1
                    ? new[] { kb.tKey, kb.yKey, kb.gKey, kb.hKey }
                    : new[] { kb.numpad4Key, kb.numpad5Key, kb.numpad1Key, kb.numpad2Key };
                for (int i = 0; i < 4; i++)
                    if (edges ? keys[i].wasPressedThisFrame : keys[i].isPressed) mask |= 1 << i;
            }
            var pad = AssignedPad;
            if (pad != null)
            {
                var buttons = new[] { pad.buttonWest, pad.buttonNorth, pad.buttonSouth, pad.buttonEast };
                for (int i = 0; i < 4; i++)
                    if (edges ? buttons[i].wasPressedThisFrame : buttons[i].isPressed) mask |= 1 << i;
            }
            return (byte)mask;
        }
    }
}
