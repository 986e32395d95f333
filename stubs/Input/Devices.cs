// Stand-in for the Unity Input System (UnityEngine.InputSystem), not the package: written from this game's callers.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// The one keyboard; it always exists. Keys are fed through InputStandIn by the name of their
    /// property without "Key" (InputStandIn finds them by reflection, so a new key is just a new
    /// property here).
    /// </summary>
    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        Keyboard() { }

        public ButtonControl aKey { get; } = new ButtonControl();
        public ButtonControl dKey { get; } = new ButtonControl();
        public ButtonControl gKey { get; } = new ButtonControl();
        public ButtonControl hKey { get; } = new ButtonControl();
        public ButtonControl sKey { get; } = new ButtonControl();
        public ButtonControl tKey { get; } = new ButtonControl();
        public ButtonControl wKey { get; } = new ButtonControl();
        public ButtonControl yKey { get; } = new ButtonControl();

        public ButtonControl upArrowKey { get; } = new ButtonControl();
        public ButtonControl downArrowKey { get; } = new ButtonControl();
        public ButtonControl leftArrowKey { get; } = new ButtonControl();
        public ButtonControl rightArrowKey { get; } = new ButtonControl();

        public ButtonControl numpad1Key { get; } = new ButtonControl();
        public ButtonControl numpad2Key { get; } = new ButtonControl();
        public ButtonControl numpad4Key { get; } = new ButtonControl();
        public ButtonControl numpad5Key { get; } = new ButtonControl();
        public ButtonControl numpadEnterKey { get; } = new ButtonControl();

        public ButtonControl enterKey { get; } = new ButtonControl();
        public ButtonControl escapeKey { get; } = new ButtonControl();
        public ButtonControl spaceKey { get; } = new ButtonControl();

        public ButtonControl f1Key { get; } = new ButtonControl();
        public ButtonControl f2Key { get; } = new ButtonControl();
        public ButtonControl f3Key { get; } = new ButtonControl();
        public ButtonControl f5Key { get; } = new ButtonControl();
    }

    /// <summary>Gamepads are plugged by InputStandIn.PlugPads; `all` lists them in plug order.</summary>
    public class Gamepad
    {
        internal static readonly List<Gamepad> Plugged = new List<Gamepad>();
        static readonly ReadOnlyCollection<Gamepad> s_all = Plugged.AsReadOnly();

        public static IReadOnlyList<Gamepad> all => s_all;

        internal Gamepad() { }

        public ButtonControl buttonSouth { get; } = new ButtonControl();
        public ButtonControl buttonEast { get; } = new ButtonControl();
        public ButtonControl buttonWest { get; } = new ButtonControl();
        public ButtonControl buttonNorth { get; } = new ButtonControl();
        public ButtonControl startButton { get; } = new ButtonControl();
        public DpadControl dpad { get; } = new DpadControl();
        public StickControl leftStick { get; } = new StickControl();
    }
}
