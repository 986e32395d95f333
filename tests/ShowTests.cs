using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace YesilcamFighters.Tests
{
    // HUD, audio, camera, arena, debug overlays and the test components (jobs 11-16).
    public class ShowTests
    {
        static void Wait(string text, float sec = 30f) => Assert.True(Game.Until(() => Game.Screen.Contains(text), sec), text);
        static void Until(Func<bool> done, float sec = 30f) => Assert.True(Game.Until(done, sec));
        static void Has(params string[] parts) { foreach (var p in parts) Assert.Contains(p, Game.Screen); }
        static void Keys(params string[] keys) { foreach (var k in keys) Game.Press(k); }
        static void Close(FighterController a, FighterController b) { a.ResetFighter(-0.35f, 1); b.ResetFighter(0.35f, -1); }
        static T Private<T>(object o, string f) => (T)o.GetType().GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        static string Report(string name) => File.ReadAllText($"Temp/AutoTest/{name}.txt");

        static void DeathBlowKeys()
        {
            InputStandIn.Down("y"); InputStandIn.Down("h"); StandIn.Frames(2);
            InputStandIn.Up("y"); InputStandIn.Up("h");
        }

        // P1: light punch, then quarter-circle forward + light punch as it hits (a special cancel).
        static void PunchIntoFireball(Action onHit = null)
        {
            Game.Press("t", 1);
            InputStandIn.Down("s"); StandIn.Frames(1);
            InputStandIn.Down("d"); StandIn.Frames(2);
            InputStandIn.Up("s"); StandIn.Frames(3);
            onHit?.Invoke();
            Game.Press("t", 1); InputStandIn.Up("d");
        }

        // Job 11: training's timer and move list; the challenge and round call; names, timer, super
        // and death-blow prompts with each side's keys; the letterbox; the winner, win mark, CPU tag.
        [Fact]
        public void HudShowsEachAtItsMoment()
        {
            var s = Game.Start();
            Keys("downArrow", "downArrow", "enter", "downArrow", "downArrow", "downArrow", "enter");
            Until(() => s.Match.Phase == MatchPhase.Fighting);
            StandIn.Frames(2);
            Has("KAPLAN RIZA\nSÜPER HAZIR!  ↓↘→ + TEKME (G/H)", "∞\nRAUNT 1\nKAPLAN RIZA   (→ = rakibe doğru)\nT  Çabuk Yumruk");
            Keys("escape", "downArrow", "downArrow", "downArrow", "downArrow", "downArrow", "enter"); // ANA MENÜ
            GameSettings.WinsToMatch = 1;
            Keys("downArrow", "enter");
            Wait("KAPLAN RIZA\nmeydan okuyor!");
            Assert.DoesNotContain("Çabuk Yumruk", Game.Screen);
            Wait("SON RAUNT\nRaunt 1");
            Wait("DÖVÜŞ!");
            Has("KAPLAN RIZA\nSÜPER\nŞİMŞEK LEYLA\nSÜPER\n60\nSON RAUNT");

            s.Fighter2.AddMeter(100f);
            s.Fighter1.SetHealth(10f);
            Game.Seconds(0.2f);
            Has("ÖLÜM VURUŞU HAZIR!  NUM5 + NUM2", "SÜPER HAZIR!  ↓↘→ + TEKME (NUM1/NUM2)");
            Assert.DoesNotContain("Y + H", Game.Screen);
            Close(s.Fighter1, s.Fighter2);              // full health again
            s.Fighter2.SetHealth(10f);
            Game.Seconds(0.2f);
            Has("ÖLÜM VURUŞU HAZIR!  Y + H");
            DeathBlowKeys();
            Game.Seconds(0.5f);
            var letterbox = GameObject.Find("LetterboxTop").GetComponent<RectTransform>();
            Assert.Equal(130f, letterbox.sizeDelta.y, 1);
            Assert.DoesNotContain("KAPLAN RIZA", Game.Screen);   // the HUD fades behind it
            Wait("ÖLÜM VURUŞU!");
            Wait("KAPLAN RIZA KAZANDI!\nEnter: rövanş");
            Game.Seconds(0.5f);
            Assert.Equal(0f, letterbox.sizeDelta.y, 1);
            Assert.Equal(s.Hud.healthColor, GameObject.Find("P1_Win1").transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().color);
            Assert.Null(GameObject.Find("P1_Win2"));    // inactive: one win takes the match
            s.Fighter2.isCpu = true;
            StandIn.Frames(1);
            Has("ŞİMŞEK LEYLA  (BİLGİSAYAR)");
        }

        // Rules of the HUD: the damage trail holds chipDelay, then melts at chipSpeed; a lone hit
        // shows no count, two hits show "2 VURUŞ!" alone, a third brings a taunt.
        [Fact]
        public void DamageTrailAndComboCount()
        {
            var s = Game.Versus();
            var back = GameObject.Find("P2_Bar").transform.Find("Back");
            RectTransform fill = (RectTransform)back.Find("Fill"), chip = (RectTransform)back.Find("Chip");
            s.Fighter2.SetHealth(60f);
            StandIn.Frames(2);
            Assert.Equal(0.4f, fill.anchorMin.x, 3);   // the right bar shrinks toward the centre
            Game.Seconds(0.4f);
            Assert.Equal(0f, chip.anchorMin.x, 3);
            Game.Seconds(0.3f);                        // 0.2 s past the hold at 0.7 bar/s
            Assert.InRange(chip.anchorMin.x, 0.1f, 0.18f);
            Game.Seconds(1f);
            Assert.Equal(0.4f, chip.anchorMin.x, 3);

            Close(s.Fighter1, s.Fighter2);
            Game.Press("t", 30);
            Assert.Equal(95f, s.Fighter2.Health);
            Assert.DoesNotContain("VURUŞ!", Game.Screen);
            Close(s.Fighter1, s.Fighter2);
            PunchIntoFireball();
            Wait("2 VURUŞ!", 1f);
            var quote = GameObject.Find("P1_Combo").transform.Find("Quote").GetComponent<UnityEngine.UI.Text>();
            Assert.Equal("", quote.text);
            Game.Seconds(2f);
            Assert.DoesNotContain("VURUŞ!", Game.Screen); // gone by 1.6 s

            Close(s.Fighter1, s.Fighter2);
            PunchIntoFireball(() => typeof(FighterController).GetProperty("ComboTaken").SetValue(s.Fighter2, 2)); // as if two hits had landed
            Until(() => Game.Screen.Contains("3 VURUŞ!\n" + quote.text), 1f);
            Assert.NotEqual("", quote.text);
        }

        static AudioClip Wave(string name, float amp)   // 0.5 s of square wave: RMS and peak are amp
        {
            var d = Enumerable.Range(0, 22050).Select(i => amp * Mathf.Sign(Mathf.Sin(i * 0.05f))).ToArray();
            var c = AudioClip.Create(name, d.Length, 1, 44100, false);
            c.SetData(d, 0);
            return c;
        }

        // Job 12: music from the start, ducked under the challenge voices; bell and fight call; whoosh,
        // hit, KO and the crowd 0.75 s later; the music follows its volume setting.
        [Fact]
        public void SoundsPlayAtTheirMoments()
        {
            var s = Game.Start();
            var played = new List<(string clip, float t)>();
            Action<AudioSource> record = src => played.Add((src.clip.name, Time.unscaledTime));
            AudioSource.StandInPlayed += record;
            try
            {
                s.Audio.crowdCheer = Wave("Alkis", 0.16f);
                var music = Private<AudioSource>(s.Audio, "_musicSource");
                Assert.True(music.isPlaying && music.clip.name == "Music");
                Assert.Equal(0.5f * 0.55f, music.volume, 3);
                Keys("downArrow", "enter");
                Game.Seconds(0.5f);
                Assert.Equal(0.5f * 0.55f * 0.3f, music.volume, 3);   // ducked under the voice
                Until(() => s.Match.Phase == MatchPhase.Fighting);
                Game.Seconds(0.5f);
                Assert.Equal(0.5f * 0.55f, music.volume, 3);
                Assert.Equal(new[] { "Tone", "Tone", "Meydan_Kaplan Rıza", "Meydan_Şimşek Leyla", "Bell", "Bell" }, played.Select(p => p.clip));

                played.Clear();
                Close(s.Fighter1, s.Fighter2);
                s.Fighter2.SetHealth(1f);
                Game.Press("t");
                Game.Seconds(1.5f);
                Assert.Equal(new[] { "Whoosh", "Hit", "KO", "Alkis" }, played.Select(p => p.clip));
                Assert.Equal(0.75f, played[3].t - played[2].t, 1);

                GameSettings.MusicVolume = 1f; GameSettings.Apply();
                Assert.Equal(0.55f, music.volume, 3);
            }
            finally { AudioSource.StandInPlayed -= record; }
        }

        // Rule: a voice is brought to RMS 0.16 (samples over 0.02) unless its peak would pass 0.95;
        // within 5 % it is played as it is.
        [Fact]
        public void VoiceLoudnessMatching()
        {
            var s = Game.Start();
            var voice = Private<AudioSource>(s.Audio, "_voiceSource");
            float Peak() { var d = new float[voice.clip.samples]; voice.clip.GetData(d, 0); return d.Max(Mathf.Abs); }
            Assert.Equal(0.5f, s.Audio.PlayVoice(Wave("Sessiz", 0.05f)), 3);
            Assert.True(voice.isPlaying && voice.clip.name == "Sessiz_norm");
            Assert.Equal(0.16f, Peak(), 3);
            var spiky = Wave("Sivri", 0.05f);
            spiky.SetData(new[] { 0.9f }, 100);
            s.Audio.PlayVoice(spiky);
            Assert.Equal(0.95f, Peak(), 3);
            var right = Wave("Dogru", 0.165f);
            s.Audio.PlayVoice(right);
            Assert.Same(right, voice.clip);
        }

        // Rule: a given clip is trimmed to 5 ms before the first frame where any channel reaches 60 % of the peak,
        // up to the last frame where any channel is still over 0.3 % of it.
        [Fact]
        public void TrimKeepsASoundHeldByTheSecondChannel()
        {
            var d = new float[44100 * 2];
            for (int i = 22050; i < 30870; i++) { d[i * 2] = 0.001f; d[i * 2 + 1] = 0.8f; }
            var stereo = AudioClip.Create("Stereo", 44100, 2, 44100, false);
            stereo.SetData(d, 0);
            var trim = (AudioClip)typeof(FightAudio).GetMethod("Trim", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { stereo });
            Assert.Equal(30870 - 22050 + 220, trim.samples);
        }

        // Job 13: the main camera takes the rig's pose, centred on the fighters and backed off to fit
        // them with the margins; walking apart stops at MaxFighterSeparation, which follows the lens.
        [Fact]
        public void CameraKeepsBothFightersInFrame()
        {
            var s = Game.Versus();
            var cam = s.MainCamera.transform;
            float halfTan = Mathf.Tan(20f * Mathf.Deg2Rad) * 16f / 9f;
            Assert.Equal(2f * (9f * halfTan - 1.4f), s.Sim.MaxSeparation, 3);
            Assert.Equal(-(1.1f + 1.4f) / halfTan, cam.position.z, 2);

            InputStandIn.Down("a"); InputStandIn.Down("rightArrow");
            Game.Seconds(4f);
            InputStandIn.Up("a"); InputStandIn.Up("rightArrow");
            Game.Seconds(2f);
            float a = s.Fighter1.transform.position.x, b = s.Fighter2.transform.position.x;
            Assert.InRange(b - a, s.Sim.MaxSeparation - 0.1f, s.Sim.MaxSeparation + 0.01f);
            Assert.Equal(s.CameraRig.transform.position, cam.position);
            Assert.Equal(s.CameraRig.transform.rotation, cam.rotation);
            Assert.Equal((a + b) / 2f, cam.position.x, 2);
            Assert.Equal(-((b - a) / 2f + 1.4f) / halfTan, cam.position.z, 1);

            s.CameraRig.GetComponent<Unity.Cinemachine.CinemachineCamera>().Lens.FieldOfView = 30f;
            Assert.Equal(2f * (9f * Mathf.Tan(15f * Mathf.Deg2Rad) * 16f / 9f - 1.4f), s.Sim.MaxSeparation, 3);
        }

        // Job 14: an arena picked in the settings shows at once (no sea: no gulls); "random" starts
        // another one; round 1 brings the day; a heavy hit makes spectators react, a light one
        // doesn't; the final death blow scares the cat off.
        [Fact]
        public void ArenaPickTimeOfDayAndReactions()
        {
            var s = Game.Start();
            Assert.Equal(new[] { "İSTANBUL TERASI", "ESKİ HAMAM", "LİMAN" }, Enumerable.Range(0, s.Arena.ArenaCount).Select(s.Arena.ArenaName));
            Keys("downArrow", "downArrow", "downArrow", "enter");
            for (int i = 0; i < 8; i++) Game.Press("downArrow");
            Game.Press("rightArrow");
            Has("◄  ESKİ HAMAM  ►");
            Assert.Equal(1, s.Arena.CurrentArena);
            Assert.Same(s.Arena.arenas[0].floor, s.Arena.floor.material.mainTexture);
            Assert.False(Private<Transform>(s.Arena, "_gullRoot").gameObject.activeSelf);
            Assert.Equal(1f, s.Arena.sun.intensity, 3);    // the menu's sunset
            Keys("leftArrow", "leftArrow");
            Has("◄  RASTGELE  ►");
            Assert.Equal(0, s.Arena.CurrentArena);
            GameSettings.WinsToMatch = 1;
            Keys("escape", "downArrow", "enter");
            Until(() => s.Match.Phase == MatchPhase.Fighting);
            Game.Seconds(1.2f);                            // the 2.5 s blend from the round call
            Assert.NotEqual(0, s.Arena.CurrentArena);
            Assert.Equal(1.15f, s.Arena.sun.intensity, 3); // day

            int Reacting() => UnityEngine.Object.FindObjectsByType<MeshRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .Count(r => r.name == "Tepki" && r.enabled);
            Close(s.Fighter1, s.Fighter2);
            Game.Press("t", 20);
            Assert.Equal(0, Reacting());
            Close(s.Fighter1, s.Fighter2);
            Game.Press("y", 20);
            Assert.InRange(Reacting(), 1, 3);

            var cat = GameObject.Find("Seyirci_Kedi").transform;
            float home = cat.position.x;
            bool early = false;
            s.DeathBlow.OnImpact += final => early |= !final && cat.position.x != home;
            Close(s.Fighter1, s.Fighter2);
            s.Fighter2.SetHealth(10f);
            DeathBlowKeys();
            Until(() => s.Match.Phase == MatchPhase.MatchOver);
            Assert.True(cat.position.x > home + 3f && !early, "the cat fled at the wrong time");
        }

        // Job 15: F1 fighter panel, F2 hit/hurt box lines, F3 input history with the recognised motion.
        [Fact]
        public void DebugOverlaysToggleWithTheirKeys()
        {
            var s = Game.Versus();
            var lines = s.DebugDraw.GetComponentInChildren<MeshRenderer>();
            Game.Seconds(2f);                                  // the neutral entry passes 99 samples
            Keys("f1", "f2", "f3");
            Has("P1 Kaplan Rıza   Can: 100/100\nDurum: Idle", "X: 1.10  Y: 0.00", "P1 girdi\n99+\n•\nP2 girdi");
            Assert.True(lines.enabled && lines.GetComponent<MeshFilter>().sharedMesh.vertexCount > 100);
            InputStandIn.Down("s"); StandIn.Frames(3);
            InputStandIn.Down("d"); StandIn.Frames(3);
            InputStandIn.Up("s"); StandIn.Frames(3);
            Game.Press("t", 2); InputStandIn.Up("d"); StandIn.Frames(2);
            Has("P1 girdi\n↓↘→+AY ✓\n2\n•\n1\n→\n1\n→\nHY\n3\n→\n3\n↘\n3\n↓", "Hareket: Ateş Topu");
            Keys("f1", "f2", "f3");
            Assert.False(lines.enabled);
            Assert.DoesNotContain("girdi", Game.Screen);
            Assert.DoesNotContain("Can:", Game.Screen);
        }

        // Job 16: the frame-data table (one move, no range search) measures the table's advantages;
        // the hit probe and the camera probe write their reports to Temp/AutoTest/.
        [Fact]
        public void TestComponentsWriteTheirReports()
        {
            if (Directory.Exists("Temp/AutoTest")) Directory.Delete("Temp/AutoTest", true);
            var s = Game.Start("FrameDataTester", "HitProbe", "CamProbe");
            s.FrameData.onlyMove = "HY"; s.FrameData.onlyAttacker = 0; s.FrameData.skipRange = true;
            s.CamProbe.seconds = 1f;
            Keys("downArrow", "enter");
            Until(() => s.FrameData.done, 40f);
            var lp = s.Fighter1.config.lightPunch;
            Assert.Equal((3, -1), (lp.AdvantageOnHit, lp.AdvantageOnBlock));
            Assert.EndsWith("\nKaplan Rıza | HY Çabuk Yumruk | +3 / +3 | -1 / -1 | bloklandı | 0.00\n", s.FrameData.report);
            Assert.Equal(0, s.FrameData.mismatches);
            Assert.Equal(s.FrameData.report, Report("framedata"));

            var probe = Report("hitprobe").Split('\n');
            Assert.StartsWith("f0 act=False", probe[0]);
            Assert.Contains(probe, l => l.StartsWith($"f{lp.TotalFrames - 1} "));
            Assert.Matches(@"^kare=6\d taşan=0 enKötü sol=0\.0 sağ=0\.0 üst=0\.0", Report("camprobe"));
        }

        // The soak run with two CPUs, one short match: its counts agree with the match's and it hands
        // the game back (time scale, inputs, timings).
        [Fact]
        public void SoakWithCpusCountsOneMatch()
        {
            var s = Game.Start();
            GameSettings.RoundSeconds = 10; GameSettings.WinsToMatch = 1;
            var soak = new GameObject("AutoTest").AddComponent<SoakTester>();
            soak.sim = s.Sim; soak.match = s.Match;
            soak.useCpuBrain = true; soak.matchesToPlay = 1; soak.timeScale = 8f;
            int timeUps = 0;
            s.Match.OnRoundEnd += (kind, w) => timeUps += kind == RoundEndKind.TimeUp ? 1 : 0;
            Until(() => soak.done, 120f);
            Assert.Equal((1, 1, timeUps, 0), (soak.matches, soak.kos + soak.timeUps, soak.timeUps, soak.errors));
            Assert.True(soak.hits + soak.blocks > 0);
            Assert.StartsWith($"Maç 1, raunt 1 (KO {soak.kos}, süre {timeUps}, berabere {soak.drawRounds})", soak.report);
            Assert.Contains("İhlaller: yok", soak.report);
            Assert.Equal(soak.report, Report("soak"));
            Assert.Equal((1f, 1.4f), (Time.timeScale, s.Match.roundIntroSeconds));
            Assert.Null(s.Fighter1.input.scripted);
        }
    }
}
