using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace YesilcamFighters.Tests
{
    public class MenuTests
    {
        // Job 1: arrows move the gold cursor, Enter opens a screen, Esc goes back.
        [Fact]
        public void MainMenuScreensOpenAndClose()
        {
            Game.Start();
            Assert.Contains("►  TEK OYUNCU  ◄", Game.Screen);
            Game.Press("enter");
            Assert.Contains("Bilgisayara karşı", Game.Screen);
            Game.Press("escape");
            Assert.Contains("Sokakların efendisi kim?", Game.Screen);
            Game.Press("downArrow"); Game.Press("downArrow");
            Assert.Contains("►  ANTRENMAN  ◄", Game.Screen);
            Game.Press("enter");
            Assert.Contains("Süre yok", Game.Screen);
        }
    }
}
