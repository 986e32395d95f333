using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static YesilcamFighters.FighterState;

namespace YesilcamFighters.Tests
{
    /// <summary>FighterInput: what each slot's devices give the fighter it drives.</summary>
    public class InputTests
    {
        static (int, int, int) Of(InputFrame f) => (f.x, f.y, f.held);
        static void Each(System.Action<string> act, params string[] keys) { foreach (var k in keys) act(k); }

        [Fact]
        public void EachSlotsKeysAndPadAreReadRelativeToFacing()
        {
            var s = Game.Versus(); var p1 = s.Fighter1; var p2 = s.Fighter2;
            var keys = new[] { "d", "y", "leftArrow", "downArrow", "numpad2" };
            Each(InputStandIn.Down, keys);
            StandIn.Frames(2);
            Assert.Equal((1, 0, 1 << 1), Of(p1.LastInput));     // facing right: D is forward, Y heavy punch
            Assert.Equal((1, -1, 1 << 3), Of(p2.LastInput));    // facing left: ← is forward, Numpad 2 heavy kick
            Each(InputStandIn.Up, keys);

            s.Sim.swapSides = true;
            s.Sim.ResetPositions();
            InputStandIn.PlugPads(2);
            Each(InputStandIn.Down, "pad1.dpad.right", "pad1.buttonEast", "pad2.leftStick.up", "pad2.buttonWest");
            StandIn.Frames(2);
            Assert.Equal((-1, 0, 1 << 3), Of(p1.LastInput));    // fighter 1 now faces left: → is back
            Assert.Equal((0, 1, 1 << 0), Of(p2.LastInput));
        }

        [Fact]
        public void APressIsReportedOnceEvenWithoutASampleInItsFrame()
        {
            var p1 = Game.Versus().Fighter1;
            InputStandIn.Down("t");
            int reported = 0;
            for (int i = 0; i < 5; i++) { StandIn.Frame(); if (p1.LastInput.Pressed(FButton.LightPunch)) reported++; }
            Assert.Equal(1, reported);

            Time.timeScale = 0f;   // frames with no simulation step
            InputStandIn.Press("g");
            StandIn.Frames(3);
            Time.timeScale = 1f;
            StandIn.Frame();
            Assert.Equal(1 << 2, p1.LastInput.pressed);
            StandIn.Frame();
            Assert.Equal(0, p1.LastInput.pressed);
        }

        [Fact]
        public void QuarterCirclesMatchOnlyInsideTheWindow()
        {
            var s = Game.Versus(); var p1 = s.Fighter1; var p2 = s.Fighter2;
            InputStandIn.Down("s"); InputStandIn.Down("downArrow"); StandIn.Frames(2);
            InputStandIn.Down("d"); InputStandIn.Down("rightArrow"); StandIn.Frames(2);
            InputStandIn.Up("s"); InputStandIn.Up("downArrow"); StandIn.Frames(2);
            Assert.True(p1.input.MotionMatches(FighterInput.QuarterCircleForward, 20));
            Assert.False(p1.input.MotionMatches(FighterInput.QuarterCircleBack, 20));
            Assert.True(p2.input.MotionMatches(FighterInput.QuarterCircleBack, 20));   // → is back for P2
            StandIn.Frames(20);
            Assert.False(p1.input.MotionMatches(FighterInput.QuarterCircleForward, 20));
        }

        [Fact]
        public void AScriptWinsOverTheKeysAndThePauseMenuDropsPresses()
        {
            var p1 = Game.Versus().Fighter1;
            p1.input.scripted = _ => new InputFrame { y = -1 };
            InputStandIn.Down("w"); InputStandIn.Press("t");
            StandIn.Frames(3);
            Assert.Equal(Crouch, p1.State);
            Assert.Equal((0, -1, 0), Of(p1.LastInput));

            p1.input.scripted = null;
            InputStandIn.Up("w");
            Game.Press("escape");
            Assert.Contains("DURAKLATILDI", Game.Screen);
            Game.Press("t");
            Game.Press("escape");
            Assert.DoesNotContain("DURAKLATILDI", Game.Screen);
            StandIn.Frames(3);
            Assert.Equal(Idle, p1.State);
        }
    }
}
