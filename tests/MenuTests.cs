using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using YesilcamFighters.Boot;

namespace YesilcamFighters.Tests
{
    public class MenuTests
    {
        // Screen pixels (1920x1080, canvas scale 1) of row i's centre, from GameMenu.Layout. The main menu is the
        // poster screen: its panel's bottom is 975 below the screen's top (y 105), six rows high (36 + 6 * 60), so
        // its top is at y 501, the list 10 below it, row i's top 18 + i * 60 lower and 54 high. Other screens: the
        // panel's top is 250 below the screen's top (y 830), the list 10 below it, row i's top 24 + i * pitch
        // lower, the row pitch - 6 high; the pitch is 70, or 60 on screens with more than six rows.
        static float MainRowY(int i) => 501 - 10 - 18 - 60 * i - 27;
        static float RowY(int i, int rows = 6) => rows > 6 ? 820 - 24 - 60 * i - 27 : 820 - 24 - 70 * i - 32;
        const float Centre = 960, LeftHalf = 700, RightHalf = 1220;

        static void Click(float x, float y) { InputStandIn.Click(x, y); StandIn.Frames(2); }

        /// <summary>Main menu → ANTRENMAN → BAŞLA, with the dummy standing; waits for the fight.</summary>
        static FightScene Training()
        {
            var s = Game.Start();
            InputStandIn.PlugPads(1);
            Click(Centre, MainRowY(2));
            Click(Centre, RowY(3, 5));
            Assert.True(Game.Until(() => s.Match.Phase == MatchPhase.Fighting, 3f));
            return s;
        }

        // Job 1 and the path: keys, pad and mouse move the gold cursor and open, change and close screens;
        // Esc in a fight pauses and pad Start resumes.
        [Fact]
        public void MainMenuKeysPadAndMouse()
        {
            var s = Game.Start();
            InputStandIn.PlugPads(1);
            Assert.Contains("►  TEK OYUNCU  ◄", Game.Screen);
            Game.Press("downArrow");
            Assert.Contains("►  İKİ OYUNCU  ◄", Game.Screen);
            Game.Press("w"); Game.Press("pad1.dpad.up");
            Assert.Contains("►  ÇIKIŞ  ◄", Game.Screen);
            Game.Press("s");
            Assert.Contains("►  TEK OYUNCU  ◄", Game.Screen);
            Game.Press("enter");
            Assert.Contains("Bilgisayara karşı", Game.Screen);
            Game.Press("pad1.leftStick.down"); Game.Press("rightArrow");
            Assert.Contains("►  TARAF\n◄  SAĞ  ►", Game.Screen);
            Game.Press("a");
            Assert.Contains("►  TARAF\n◄  SOL  ►", Game.Screen);
            Game.Press("escape");
            Assert.Contains("►  TEK OYUNCU  ◄", Game.Screen);
            Assert.DoesNotContain("Sokakların efendisi kim?", Game.Screen);

            InputStandIn.Point(Centre, MainRowY(3)); StandIn.Frames(2);
            Assert.Contains("►  AYARLAR  ◄", Game.Screen);
            Click(Centre, MainRowY(4));
            Assert.Contains("Sol çubuk / D-pad", Game.Screen);
            Game.Press("pad1.buttonEast");
            Click(Centre, MainRowY(0));
            Click(LeftHalf, RowY(2));
            Assert.Contains("►  ZORLUK\n◄  KOLAY  ►", Game.Screen);
            Assert.Equal(CpuDifficulty.Easy, GameSettings.Difficulty);
            Click(RightHalf, RowY(2));
            Assert.Contains("►  ZORLUK\n◄  ORTA  ►", Game.Screen);
            Game.Press("pad1.buttonEast");

            Game.Press("pad1.dpad.down"); Game.Press("pad1.dpad.down");
            Game.Press("pad1.buttonSouth");
            Assert.Contains("Süre yok", Game.Screen);
            Click(Centre, RowY(3, 5));                                 // BAŞLA
            Assert.True(Game.Until(() => s.Match.Phase == MatchPhase.Fighting, 3f));
            Game.Press("escape");
            Assert.Contains("DURAKLATILDI", Game.Screen);
            Game.Press("pad1.startButton");
            Assert.DoesNotContain("DURAKLATILDI", Game.Screen);
            Assert.False(GameMenu.IsOpen);
        }

        // Job 9: pause stops time and the fight's sounds, changes the training dummy, and resume brings them back.
        [Fact]
        public void PauseStopsTimeAndSoundAndChangesTheDummy()
        {
            var s = Training();
            AudioSource sfx = null;
            System.Action<AudioSource> played = a => { if (!a.ignoreListenerPause) sfx = a; };
            AudioSource.StandInPlayed += played;
            Game.Press("t", 1);
            Assert.True(Game.Until(() => sfx != null, 0.3f), "no fight sound");
            AudioSource.StandInPlayed -= played;
            Game.Press("pad1.startButton");
            Assert.Contains("DURAKLATILDI", Game.Screen);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(AudioListener.pause);
            Game.Seconds(1f);
            Assert.True(sfx.isPlaying);
            Game.Press("rightArrow"); Game.Press("rightArrow");
            Assert.Contains("◄  EĞİLİR  ►", Game.Screen);
            Game.Press("escape");
            Assert.False(GameMenu.IsOpen);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(AudioListener.pause);
            Game.Seconds(1f);
            Assert.False(sfx.isPlaying);
            Assert.Equal(FighterState.Crouch, s.Fighter2.State);
        }

        // Job 10: changed settings are saved on leaving the screen and loaded again by the next run of the game.
        [Fact]
        public void SettingsSurviveARestart()
        {
            Game.Start();
            Click(Centre, MainRowY(3));
            Click(RightHalf, RowY(8, 10));                             // ARENA → the second (saves at once)
            Game.Press("downArrow"); Game.Press("downArrow");          // GERİ, then ANA SES
            Game.Press("leftArrow");                                   // ANA SES 80 → 70
            for (int i = 0; i < 3; i++) Game.Press("downArrow");
            Game.Press("rightArrow");                                  // TAM EKRAN AÇIK → KAPALI
            Game.Press("downArrow"); Game.Press("rightArrow");         // ÇÖZÜNÜRLÜK 1920 × 1080 → 2560 × 1440
            Game.Press("downArrow"); Game.Press("rightArrow");         // RAUNT SÜRESİ 60 → 99
            Game.Press("downArrow"); Game.Press("leftArrow");          // MAÇ 2 → 1
            Game.Press("downArrow"); Game.Press("rightArrow");         // ZORLUK ORTA → ZOR
            Game.Press("escape");                                      // leaving the screen saves the rest

            var s = Game.Start(false);
            Assert.Equal(0.7f, GameSettings.MasterVolume, 3);
            Assert.Equal(0.7f, AudioListener.volume, 3);
            Assert.Equal(1, s.Arena.CurrentArena);
            Assert.Equal(2560, UnityEngine.Screen.width);
            for (int i = 0; i < 3; i++) Game.Press("downArrow");
            Game.Press("enter");
            var screen = Game.Screen;
            foreach (var v in new[] { "70%", "KAPALI", "2560 × 1440", "99 SN", "TEK RAUNT", "ZOR", s.Arena.ArenaName(1) })
                Assert.Contains($"◄  {v}  ►", screen);
            Game.Press("escape"); Game.Press("enter"); Game.Press("upArrow"); Game.Press("upArrow"); Game.Press("enter");
            Assert.True(Game.Until(() => s.Match.Phase == MatchPhase.Intro, 1f));
            Assert.Equal(99, s.Match.TimerSeconds);
            Assert.Equal(1, s.Match.winsToMatch);
        }

        // Job 17: ÇIKIŞ ends the run; the start's key script stops there.
        [Fact]
        public void QuitEndsTheRun()
        {
            Game.Start();
            var output = new StringWriter();
            KeyScript.Run(KeyScript.Parse(new[] { "0.1 press upArrow", "0.2 press enter", "3 screen" }), 5f, output);
            Assert.True(StandIn.QuitRequested);
            Assert.Contains("çıkış", output.ToString());
            Assert.DoesNotContain("ekran", output.ToString());
            Assert.True(Time.unscaledTime < 1f);
        }

        // Pause branches: none during the intro; Start doesn't leave settings opened from the pause, Esc goes back
        // to it; YENİDEN BAŞLAT and ANA MENÜ bring time and sound back.
        [Fact]
        public void PauseOnlyInAFightAndItsWaysOut()
        {
            var s = Game.Start();
            InputStandIn.PlugPads(1);
            Click(Centre, MainRowY(2));
            Click(Centre, RowY(3, 5));
            Game.Press("escape");
            Assert.Equal(MatchPhase.Intro, s.Match.Phase);
            Assert.False(GameMenu.IsOpen);
            Assert.True(Game.Until(() => s.Match.Phase == MatchPhase.Fighting, 3f));

            Game.Press("pad1.startButton");
            Click(Centre, RowY(3));                                    // AYARLAR
            Game.Press("pad1.startButton");
            Assert.Contains("Raunt süresi ve maç uzunluğu yeni maçta geçerli olur.", Game.Screen);
            Game.Press("escape");
            Assert.Contains("DURAKLATILDI", Game.Screen);
            Assert.Equal(0f, Time.timeScale);
            Click(Centre, RowY(2));                                    // YENİDEN BAŞLAT
            Assert.Equal(MatchPhase.Intro, s.Match.Phase);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(AudioListener.pause);

            Assert.True(Game.Until(() => s.Match.Phase == MatchPhase.Fighting, 3f));
            Game.Press("escape");
            Click(Centre, RowY(5));                                    // ANA MENÜ
            Assert.Contains("►  TEK OYUNCU  ◄", Game.Screen);
            Assert.Equal(MatchPhase.Menu, s.Match.Phase);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(AudioListener.pause);
            Assert.False(s.Match.training);
        }

        // The settings' steps: a volume stops at 100 % without drifting, the match length and the arena wrap (the
        // arena through RASTGELE), and a random arena is never the current one.
        [Fact]
        public void SettingsStepsClampAndWrap()
        {
            var s = Game.Start();
            Click(Centre, MainRowY(3));
            Click(RightHalf, RowY(0, 10));
            Assert.Equal(0.9f, GameSettings.MasterVolume);
            Click(RightHalf, RowY(1, 10)); Click(RightHalf, RowY(1, 10));
            Assert.Contains("◄  100%  ►", Game.Screen);
            Click(LeftHalf, RowY(6, 10)); Click(LeftHalf, RowY(6, 10));
            Assert.Equal(3, GameSettings.WinsToMatch);
            Click(LeftHalf, RowY(8, 10));
            Assert.Contains("◄  RASTGELE  ►", Game.Screen);
            Click(LeftHalf, RowY(8, 10));
            Assert.Equal(2, s.Arena.CurrentArena);
            Click(RightHalf, RowY(8, 10)); Click(RightHalf, RowY(8, 10)); Click(LeftHalf, RowY(8, 10));
            Assert.Equal((-1, 0), (GameSettings.Arena, s.Arena.CurrentArena));
            Game.Press("escape"); Game.Press("downArrow"); Game.Press("enter");
            Assert.NotEqual(0, s.Arena.CurrentArena);
        }

        // GameSettings.Load clamps stored wins to 1..3 and difficulty to 0..2.
        [Fact]
        public void LoadClampsStoredSettings()
        {
            foreach (var (wins, diff, wantWins, wantDiff) in new[] { (7, -3, 3, CpuDifficulty.Easy), (0, 9, 1, CpuDifficulty.Hard) })
            {
                Game.Start();
                PlayerPrefs.SetInt("yf.wins", wins); PlayerPrefs.SetInt("yf.difficulty", diff); PlayerPrefs.Save();
                Game.Start(false);
                Assert.Equal(wantWins, GameSettings.WinsToMatch);
                Assert.Equal(wantDiff, GameSettings.Difficulty);
            }
        }
    }
}
