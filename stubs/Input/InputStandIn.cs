// Stand-in for the Unity Input System (UnityEngine.InputSystem), not the package: the stand-in-only feeding API.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Feeds the devices (the start's key script, tests). Every change is queued and applied by
    /// NextFrame at the start of the next frame, so an edge (wasPressedThisFrame) lasts exactly one
    /// frame. KEY is a Keyboard property name without "Key" (enter, escape, f1, w, upArrow,
    /// numpad4, ...) or padN.CONTROL (pad1.buttonSouth, pad1.startButton, pad1.dpad.up,
    /// pad1.leftStick.left for full deflection); pads count from 1.
    /// </summary>
    public static class InputStandIn
    {
        // Controls with queued states, held down or with an edge this frame.
        static readonly HashSet<ButtonControl> s_active = new HashSet<ButtonControl>();
        static float s_mouseX, s_mouseY;
        static bool s_moved, s_clicked;

        /// <summary>Mouse position in screen pixels, origin bottom-left.</summary>
        public static Vector2 MousePosition { get; private set; }
        /// <summary>Point or Click moved the mouse this frame.</summary>
        public static bool MouseMoved { get; private set; }
        /// <summary>Click happened this frame (at MousePosition).</summary>
        public static bool MouseClicked { get; private set; }

        /// <summary>Down for one frame: pressed in the next frame, released in the one after.</summary>
        public static void Press(string key) { var c = Resolve(key); c.Queue(true); c.Queue(false); s_active.Add(c); }
        public static void Down(string key) { var c = Resolve(key); c.Queue(true); s_active.Add(c); }
        public static void Up(string key) { var c = Resolve(key); c.Queue(false); s_active.Add(c); }

        /// <summary>Makes n gamepads plugged (Gamepad.all), adding or unplugging the last ones.</summary>
        public static void PlugPads(int n)
        {
            if (n < 0) throw new ArgumentOutOfRangeException(nameof(n), n, "The number of gamepads cannot be negative.");
            while (Gamepad.Plugged.Count < n) Gamepad.Plugged.Add(new Gamepad());
            if (Gamepad.Plugged.Count > n) Gamepad.Plugged.RemoveRange(n, Gamepad.Plugged.Count - n);
        }

        /// <summary>Moves the mouse to a screen pixel (origin bottom-left) in the next frame.</summary>
        public static void Point(float x, float y)
        {
            s_mouseX = x; s_mouseY = y; s_moved = true;
        }

        /// <summary>Clicks at a screen pixel (origin bottom-left) in the next frame; a new position also counts as a move.</summary>
        public static void Click(float x, float y)
        {
            if (x != s_mouseX || y != s_mouseY) s_moved = true;
            s_mouseX = x; s_mouseY = y; s_clicked = true;
        }

        /// <summary>Called by the player loop first thing every frame.</summary>
        internal static void NextFrame()
        {
            foreach (var c in s_active) c.Step();
            s_active.RemoveWhere(c => c.Idle);
            MousePosition = new Vector2(s_mouseX, s_mouseY);
            MouseMoved = s_moved; MouseClicked = s_clicked;
            s_moved = s_clicked = false;
        }

        /// <summary>Releases every key and button, unplugs the pads and puts the mouse at (0, 0).</summary>
        internal static void StandInReset()
        {
            foreach (var c in s_active) c.Release();
            s_active.Clear();
            Gamepad.Plugged.Clear();
            s_mouseX = s_mouseY = 0f;
            s_moved = s_clicked = false;
            MousePosition = new Vector2(0f, 0f);
            MouseMoved = MouseClicked = false;
        }

        static ButtonControl Resolve(string key)
        {
            if (string.IsNullOrEmpty(key)) throw Unknown(key);
            string[] parts = key.Split('.');
            object o;
            int first;
            if (parts.Length == 1)
            {
                // A keyboard key: the Keyboard property named <name>Key.
                o = Keyboard.current; parts[0] += "Key"; first = 0;
            }
            else if (parts[0].StartsWith("pad", StringComparison.OrdinalIgnoreCase) && int.TryParse(parts[0].Substring(3), out int n))
            {
                if (n < 1 || n > Gamepad.Plugged.Count)
                    throw new ArgumentException($"Input key '{key}': pad {n} is not plugged ({Gamepad.Plugged.Count} plugged; use PlugPads / --pads).", nameof(key));
                o = Gamepad.Plugged[n - 1]; first = 1;
            }
            else throw Unknown(key);

            for (int i = first; i < parts.Length && o != null; i++) o = Member(o, parts[i]);
            return o as ButtonControl ?? throw Unknown(key);
        }

        static object Member(object o, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase;
            var p = o.GetType().GetProperty(name, flags);
            if (p != null) return p.GetIndexParameters().Length == 0 ? p.GetValue(o) : null;
            return o.GetType().GetField(name, flags)?.GetValue(o);
        }

        static ArgumentException Unknown(string key) => new ArgumentException(
            $"Unknown input key '{key ?? "null"}'. Use a Keyboard property name without 'Key' (enter, escape, space, f1, w, upArrow, numpad4, numpadEnter, ...) " +
            "or padN.CONTROL (pad1.buttonSouth, pad1.buttonEast, pad1.startButton, pad1.dpad.up, pad1.leftStick.left, ...).", nameof(key));
    }
}
