using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using YesilcamFighters.Boot;

namespace YesilcamFighters.Tests
{
    /// <summary>HUD, audio, camera, arena, debug overlays and the test components (jobs 11-16).</summary>
    public class ShowTests : IDisposable
    {
        // GameSettings' initial values, before and after each test: re-running its type
        // initializer (Game.Start) does not reset them on this runtime.
        public ShowTests() => Dispose();

        public void Dispose()
        {
            GameSettings.MasterVolume = 0.8f; GameSettings.SfxVolume = 0.9f; GameSettings.MusicVolume = 0.5f;
            GameSettings.RoundSeconds = 60; GameSettings.WinsToMatch = 2; GameSettings.Arena = 0;
            GameSettings.Difficulty = CpuDifficulty.Normal;
        }

        static void Close(FighterController a, FighterController b)
        {
            a.ResetFighter(-0.35f, 1);
            b.ResetFighter(0.35f, -1);
        }

        static T Private<T>(object o, string field) =>
            (T)o.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);

        /// <summary>P1: light punch, then quarter-circle forward + light punch while it hits (a special cancel).</summary>
        static void PunchIntoFireball(Action onHit = null)
        {
            Game.Press("t", 1);
            InputStandIn.Down("s"); StandIn.Frames(1);
            InputStandIn.Down("d"); StandIn.Frames(2);
            InputStandIn.Up("s"); StandIn.Frames(3);
            onHit?.Invoke();
            Game.Press("t", 1);
            InputStandIn.Up("d");
        }

        // Job 11: names, timer, round label, announcements, prompts with the keys, letterbox, win mark.
        [Fact]
        public void HudShowsEachAtItsMoment()
        {
            var s = Game.Start();
            GameSettings.WinsToMatch = 1;
            Game.Press("downArrow"); Game.Press("enter");
            Assert.True(Game.Until(() => Game.Screen.Contains("meydan okuyor!")));
            Assert.Contains("KAPLAN RIZA\nmeydan okuyor!", Game.Screen);
            Assert.True(Game.Until(() => Game.Screen.Contains("DÖVÜŞ!")));
            Assert.Contains("KAPLAN RIZA\nSÜPER\nŞİMŞEK LEYLA\nSÜPER\n60\nSON RAUNT", Game.Screen);

            s.Fighter1.AddMeter(100f); s.Fighter2.AddMeter(100f);
            s.Fighter1.SetHealth(10f);
            Game.Seconds(0.2f);
            Assert.Contains("SÜPER HAZIR!  ↓↘→ + TEKME (G/H)", Game.Screen);
            Assert.Contains("SÜPER HAZIR!  ↓↘→ + TEKME (NUM1/NUM2)", Game.Screen);
            Assert.Contains("ÖLÜM VURUŞU HAZIR!  NUM5 + NUM2", Game.Screen);
            Assert.DoesNotContain("Y + H", Game.Screen);

            Close(s.Fighter1, s.Fighter2);           // full health again
            s.Fighter2.SetHealth(10f);
            Game.Seconds(0.2f);
            Assert.Contains("ÖLÜM VURUŞU HAZIR!  Y + H", Game.Screen);
            InputStandIn.Down("y"); InputStandIn.Down("h"); StandIn.Frames(2);
            InputStandIn.Up("y"); InputStandIn.Up("h");
            Assert.Equal(MatchPhase.DeathBlow, s.Match.Phase);
            Game.Seconds(0.5f);
            Assert.DoesNotContain("KAPLAN RIZA", Game.Screen); // the HUD fades under the letterbox
            Assert.Equal(130f, GameObject.Find("LetterboxTop").GetComponent<RectTransform>().sizeDelta.y, 1);
            Assert.True(Game.Until(() => Game.Screen.Contains("ÖLÜM VURUŞU!")));
            Assert.True(Game.Until(() => s.Match.Phase == MatchPhase.MatchOver));
            Game.Seconds(0.5f);
            Assert.Contains("KAPLAN RIZA KAZANDI!\nEnter: rövanş", Game.Screen);
            Assert.Equal(0f, GameObject.Find("LetterboxTop").GetComponent<RectTransform>().sizeDelta.y, 1);
            var mark = GameObject.Find("P1_Win1").transform.GetChild(0).GetComponent<UnityEngine.UI.Image>();
            Assert.Equal(s.Hud.healthColor, mark.color);
            Assert.Null(GameObject.Find("P1_Win2"));    // inactive: one win takes the match
        }

        // Rules of the HUD: the damage trail waits chipDelay, then melts at chipSpeed;
        // a lone hit shows no count, a two-hit chain shows "2 VURUŞ!" without a taunt, three bring one.
        [Fact]
        public void DamageTrailAndComboCount()
        {
            var s = Game.Versus();
            var fill = GameObject.Find("P2_Bar").transform.Find("Back").Find("Fill").GetComponent<RectTransform>();
            var chip = GameObject.Find("P2_Bar").transform.Find("Back").Find("Chip").GetComponent<RectTransform>();
            Close(s.Fighter1, s.Fighter2);
            StandIn.Frames(2);
            s.Fighter2.SetHealth(60f);
            StandIn.Frames(2);
            Assert.Equal(0.4f, fill.anchorMin.x, 3);       // the right bar shrinks toward the centre
            Game.Seconds(0.4f);
            Assert.Equal(0f, chip.anchorMin.x, 3);         // still held
            Game.Seconds(0.3f);                            // 0.7 s: 0.2 s of melting at 0.7/s
            Assert.InRange(chip.anchorMin.x, 0.1f, 0.18f);
            Game.Seconds(1f);
            Assert.Equal(0.4f, chip.anchorMin.x, 3);

            s.Fighter2.SetHealth(100f);
            Close(s.Fighter1, s.Fighter2);
            Game.Press("t", 30);
            Assert.Equal(95f, s.Fighter2.Health);
            Assert.DoesNotContain("VURUŞ!", Game.Screen);
            Game.Seconds(0.5f);
            Close(s.Fighter1, s.Fighter2);
            StandIn.Frames(2);
            PunchIntoFireball();
            Assert.True(Game.Until(() => Game.Screen.Contains("2 VURUŞ!"), 1f));
            var quote = GameObject.Find("P1_Combo").transform.Find("Quote").GetComponent<UnityEngine.UI.Text>();
            Assert.Equal("", quote.text);
            Game.Seconds(2f);
            Assert.DoesNotContain("VURUŞ!", Game.Screen);  // faded out by 1.6 s

            // A third hit in the chain (the defender's count set as if two hits had landed).
            Game.Seconds(1f);
            Close(s.Fighter1, s.Fighter2);
            StandIn.Frames(2);
            PunchIntoFireball(() =>
            {
                Assert.Equal(FighterState.Hitstun, s.Fighter2.State);
                typeof(FighterController).GetProperty("ComboTaken").SetValue(s.Fighter2, 2);
            });
            Assert.True(Game.Until(() => Game.Screen.Contains("3 VURUŞ!"), 1f));
            Assert.NotEqual("", quote.text);
            Assert.Contains(quote.text, Game.Screen);
        }

        static AudioClip Sine(string name, float amp, bool square = false)
        {
            var d = new float[22050];
            for (int i = 0; i < d.Length; i++) d[i] = amp * (square ? Mathf.Sign(Mathf.Sin(i * 0.05f)) : Mathf.Sin(i * 0.05f));
            var c = AudioClip.Create(name, d.Length, 1, 44100, false);
            c.SetData(d, 0);
            return c;
        }

        // Job 12: music from the start, ducked under the challenge voices; bell, fight call,
        // whoosh and hit, KO and the crowd 0.75 s later; the music follows its volume setting.
        [Fact]
        public void SoundsPlayAtTheirMoments()
        {
            var s = Game.Start();
            var played = new List<string>();
            Action<AudioSource> record = src => played.Add($"{src.clip.name}@{Time.unscaledTime:F2}");
            AudioSource.StandInPlayed += record;
            try
            {
                s.Audio.crowdCheer = Sine("Alkis", 0.16f, true);
                var music = Private<AudioSource>(s.Audio, "_musicSource");
                Assert.True(music.isPlaying);
                Assert.Equal("Music", music.clip.name);
                Assert.Equal(0.5f * 0.55f, music.volume, 3);
                Game.Press("downArrow"); Game.Press("enter");
                Game.Seconds(0.5f);
                Assert.Equal(0.5f * 0.55f * 0.3f, music.volume, 3);   // ducked under the voice
                Assert.True(Game.Until(() => s.Match.Phase == MatchPhase.Fighting));
                Game.Seconds(0.5f);
                Assert.Equal(0.5f * 0.55f, music.volume, 3);
                var names = played.Select(p => p.Split('@')[0]).ToList();
                Assert.Equal(new[] { "Tone", "Tone", "Meydan_Kaplan Rıza", "Meydan_Şimşek Leyla", "Bell", "Bell" }, names);

                played.Clear();
                Close(s.Fighter1, s.Fighter2);
                s.Fighter2.SetHealth(1f);
                Game.Press("t");
                Assert.True(Game.Until(() => s.Match.Phase == MatchPhase.RoundOver, 2f));
                Game.Seconds(1f);
                names = played.Select(p => p.Split('@')[0]).ToList();
                Assert.Equal(new[] { "Whoosh", "Hit", "KO", "Alkis" }, names);
                float ko = float.Parse(played[2].Split('@')[1]), cheer = float.Parse(played[3].Split('@')[1]);
                Assert.Equal(0.75f, cheer - ko, 1);

                GameSettings.MusicVolume = 1f; GameSettings.Apply();
                Assert.Equal(0.55f, music.volume, 3);
            }
            finally { AudioSource.StandInPlayed -= record; }
        }

        // Rule: a voice is brought to RMS 0.16 unless its peak would pass 0.95; within 5 % it is left alone.
        [Fact]
        public void VoiceLoudnessMatching()
        {
            var s = Game.Start();
            var voice = Private<AudioSource>(s.Audio, "_voiceSource");
            float Rms(AudioClip c)
            {
                var d = new float[c.samples]; c.GetData(d, 0);
                return Mathf.Sqrt(d.Where(x => Mathf.Abs(x) > 0.02f).Average(x => x * x));
            }
            float Peak(AudioClip c) { var d = new float[c.samples]; c.GetData(d, 0); return d.Max(Mathf.Abs); }

            var quiet = Sine("Sessiz", 0.05f);
            Assert.Equal(0.5f, s.Audio.PlayVoice(quiet), 3);
            Assert.Equal("Sessiz_norm", voice.clip.name);
            Assert.Equal(0.16f / Rms(quiet), Peak(voice.clip) / Peak(quiet), 2);
            Assert.True(voice.isPlaying);

            var spiky = Sine("Sivri", 0.05f);
            var d2 = new float[spiky.samples]; spiky.GetData(d2, 0); d2[100] = 0.9f; spiky.SetData(d2, 0);
            s.Audio.PlayVoice(spiky);
            Assert.Equal(0.95f, Peak(voice.clip), 3);       // the peak limit wins

            var right = Sine("Dogru", 0.165f, true);
            s.Audio.PlayVoice(right);
            Assert.Same(right, voice.clip);                 // gain within 5 %: the clip itself
            Assert.Equal(GameSettings.SfxVolume, voice.volume);
        }

        // Job 13: the main camera takes the rig's pose, looks at the fighters' middle, backs off as
        // they part, and the fighters cannot part further than MaxFighterSeparation.
        [Fact]
        public void CameraKeepsBothFightersInFrame()
        {
            var s = Game.Versus();
            var cam = s.MainCamera.transform;
            float halfTan = Mathf.Tan(20f * Mathf.Deg2Rad) * 16f / 9f;
            Assert.Equal(2f * (9f * halfTan - 1.4f), s.CameraRig.MaxFighterSeparation, 3);
            Assert.Equal(s.CameraRig.MaxFighterSeparation, s.Sim.MaxSeparation);
            Assert.Equal(-(1.1f + 1.4f) / halfTan, cam.position.z, 2);   // 2.2 m apart, 1.4 m margins

            InputStandIn.Down("a"); InputStandIn.Down("rightArrow");
            Game.Seconds(4f);
            InputStandIn.Up("a"); InputStandIn.Up("rightArrow");
            Game.Seconds(2f);
            Vector3 a = s.Fighter1.transform.position, b = s.Fighter2.transform.position;
            Assert.InRange(b.x - a.x, s.Sim.MaxSeparation - 0.1f, s.Sim.MaxSeparation + 0.01f);
            Assert.Equal(s.CameraRig.transform.position, cam.position);
            Assert.Equal(s.CameraRig.transform.rotation, cam.rotation);
            Assert.Equal((a.x + b.x) / 2f, cam.position.x, 2);
            float need = ((b.x - a.x) / 2f + 1.4f) / halfTan;
            Assert.Equal(-need, cam.position.z, 1);        // backed off just enough for both and the margin
            foreach (var x in new[] { a.x, b.x })
                Assert.True(Mathf.Abs(x - cam.position.x) < -cam.position.z * halfTan, "a fighter left the frame");

            s.CameraRig.GetComponent<Unity.Cinemachine.CinemachineCamera>().Lens.FieldOfView = 30f;
            Assert.Equal(2f * (9f * Mathf.Tan(15f * Mathf.Deg2Rad) * 16f / 9f - 1.4f), s.Sim.MaxSeparation, 3);
        }

        static int Reacting() => UnityEngine.Object.FindObjectsByType<MeshRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
            .Count(r => r.name == "Tepki" && r.enabled);

        // Job 14: the arena picked in the settings is applied (no sea: no gulls), round 1 brings the
        // day, a heavy hit makes spectators react (a light one doesn't), the final death blow scares the cat off.
        [Fact]
        public void ArenaPickTimeOfDayAndReactions()
        {
            var s = Game.Start();
            Assert.Equal(3, s.Arena.ArenaCount);
            Assert.Equal(new[] { "İSTANBUL TERASI", "ESKİ HAMAM", "LİMAN" }, Enumerable.Range(0, 3).Select(s.Arena.ArenaName));
            Game.Press("downArrow"); Game.Press("downArrow"); Game.Press("downArrow"); Game.Press("enter");
            for (int i = 0; i < 8; i++) Game.Press("downArrow");
            Game.Press("rightArrow");
            Assert.Contains("◄  ESKİ HAMAM  ►", Game.Screen);
            Assert.Equal(1, s.Arena.CurrentArena);
            Assert.Same(s.Arena.arenas[0].floor, s.Arena.floor.material.mainTexture);
            Assert.False(Private<Transform>(s.Arena, "_gullRoot").gameObject.activeSelf);
            Assert.Equal(1f, s.Arena.sun.intensity, 3);    // the menu's sunset
            GameSettings.WinsToMatch = 1;
            Game.Press("escape"); Game.Press("downArrow"); Game.Press("enter");
            Assert.True(Game.Until(() => s.Match.Phase == MatchPhase.Fighting));
            Assert.Equal(1, s.Arena.CurrentArena);
            Game.Seconds(1.2f);                            // the 2.5 s blend from the round call
            Assert.Equal(1.15f, s.Arena.sun.intensity, 3); // day

            Close(s.Fighter1, s.Fighter2);
            Game.Press("t", 20);
            Assert.Equal(0, Reacting());
            Close(s.Fighter1, s.Fighter2);
            Game.Press("y", 20);
            Assert.True(s.Fighter2.Health < 90f);
            Assert.InRange(Reacting(), 1, 3);

            var cat = GameObject.Find("Seyirci_Kedi").transform;
            float home = cat.position.x;
            Close(s.Fighter1, s.Fighter2);
            s.Fighter2.SetHealth(10f);
            InputStandIn.Down("y"); InputStandIn.Down("h"); StandIn.Frames(2);
            InputStandIn.Up("y"); InputStandIn.Up("h");
            Assert.True(Game.Until(() => s.Match.Phase == MatchPhase.MatchOver));
            Assert.True(cat.position.x > home + 3f, "the cat stayed");
        }

        // Job 15: F1 fighter panel, F2 hit/hurt box lines, F3 input history with the recognised motion.
        [Fact]
        public void DebugOverlaysToggleWithTheirKeys()
        {
            var s = Game.Versus();
            var lines = s.DebugDraw.GetComponentInChildren<MeshRenderer>();
            var mesh = lines.GetComponent<MeshFilter>().sharedMesh;
            Game.Press("f1");
            Assert.Contains("P1 Kaplan Rıza   Can: 100/100\nDurum: Idle", Game.Screen);
            Assert.Contains("X: 1.10  Y: 0.00", Game.Screen);
            Game.Press("f2");
            Assert.True(lines.enabled);
            Assert.True(mesh.vertexCount > 100);
            Game.Press("f3");
            Assert.Contains("P1 girdi\n99+\n•\nP2 girdi", Game.Screen);
            InputStandIn.Down("s"); StandIn.Frames(3);
            InputStandIn.Down("d"); StandIn.Frames(3);
            InputStandIn.Up("s"); StandIn.Frames(3);
            Game.Press("t", 2); InputStandIn.Up("d"); StandIn.Frames(2);
            Assert.Contains("P1 girdi\n↓↘→+AY ✓\n2\n•\n1\n→\n1\n→\nHY\n3\n→\n3\n↘\n3\n↓", Game.Screen);
            Assert.Contains("Hareket: Ateş Topu", Game.Screen);
            Game.Press("f1"); Game.Press("f2"); Game.Press("f3");
            Assert.False(lines.enabled);
            Assert.DoesNotContain("girdi", Game.Screen);
            Assert.DoesNotContain("Can:", Game.Screen);
        }

        static string Report(string name) => File.ReadAllText(Path.Combine("Temp", "AutoTest", name + ".txt"));

        // Job 16: the frame-data table (one move, no range search), the hit probe and the camera probe
        // write their reports to Temp/AutoTest/ with measured figures.
        [Fact]
        public void TestComponentsWriteTheirReports()
        {
            if (Directory.Exists("Temp/AutoTest")) Directory.Delete("Temp/AutoTest", true);
            var s = Game.Start("FrameDataTester", "HitProbe", "CamProbe");
            s.FrameData.onlyMove = "HY"; s.FrameData.onlyAttacker = 0; s.FrameData.skipRange = true;
            s.CamProbe.seconds = 1f;
            Game.Press("downArrow"); Game.Press("enter");
            Assert.True(Game.Until(() => s.FrameData.done, 40f));
            var lp = s.Fighter1.config.lightPunch;
            Assert.Equal(3, lp.AdvantageOnHit); Assert.Equal(-1, lp.AdvantageOnBlock);
            string row = $"Kaplan Rıza | HY Çabuk Yumruk | +{lp.AdvantageOnHit} / +{lp.AdvantageOnHit} | {lp.AdvantageOnBlock} / {lp.AdvantageOnBlock} | bloklandı | 0.00";
            Assert.Contains(row, s.FrameData.report);
            Assert.Equal(2, s.FrameData.report.Trim().Split('\n').Length);
            Assert.Equal(0, s.FrameData.mismatches);
            Assert.Equal(s.FrameData.report, Report("framedata"));

            var probe = Report("hitprobe").Trim().Split('\n');
            Assert.StartsWith("f0 act=False", probe[0]);
            Assert.True(probe.Length >= 2 * lp.TotalFrames, $"{probe.Length} probe lines");
            Assert.Contains(probe, l => l.StartsWith($"f{lp.TotalFrames - 1} "));
            Assert.Matches(@"^kare=6\d taşan=0 enKötü sol=0\.0 sağ=0\.0 üst=0\.0", Report("camprobe"));
            Assert.Null(GameObject.Find("CamProbe"));      // done and gone
        }

        // The soak run with two CPUs, one short match: its counts add up and it hands the game back.
        [Fact]
        public void SoakWithCpusCountsOneMatch()
        {
            var s = Game.Start();
            GameSettings.RoundSeconds = 10; GameSettings.WinsToMatch = 1;
            var soak = new GameObject("AutoTest").AddComponent<SoakTester>();
            soak.sim = s.Sim; soak.match = s.Match;
            soak.useCpuBrain = true; soak.matchesToPlay = 1; soak.timeScale = 8f;
            Assert.True(Game.Until(() => soak.done, 120f));
            Assert.Equal(1, soak.matches);
            Assert.Equal(soak.rounds, soak.kos + soak.timeUps);
            Assert.Equal(1, soak.rounds);
            Assert.True(soak.hits + soak.blocks > 0);
            Assert.Equal(0, soak.errors);
            Assert.StartsWith($"Maç 1, raunt {soak.rounds} (KO {soak.kos}, süre {soak.timeUps}, berabere {soak.drawRounds})", soak.report);
            Assert.Contains("İhlaller: yok", soak.report);
            Assert.Equal(soak.report, Report("soak"));
            Assert.Equal(MatchPhase.MatchOver, s.Match.Phase);
            Assert.Equal(1f, Time.timeScale);
            Assert.Null(s.Fighter1.input.scripted);
            Assert.Equal(1.4f, s.Match.roundIntroSeconds);  // timings restored
        }

        // Rules of the arena pick: "random" never repeats the arena on show; SetArena clamps its
        // index; the sea arenas bring the gulls back.
        [Fact]
        public void RandomArenaChangesAndIndexClamps()
        {
            var s = Game.Start();
            var gulls = Private<Transform>(s.Arena, "_gullRoot").gameObject;
            var startGame = typeof(GameMenu).GetMethod("StartGame", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            GameSettings.Arena = -1;
            var seen = new HashSet<int>();
            for (int i = 0, last = s.Arena.CurrentArena; i < 8; i++, last = s.Arena.CurrentArena)
            {
                startGame.Invoke(s.Menu, new object[] { GameMode.Versus, 0 });
                Assert.NotEqual(last, s.Arena.CurrentArena);
                seen.Add(s.Arena.CurrentArena);
            }
            Assert.Equal(3, seen.Count);

            s.Arena.SetArena(1);
            Assert.False(gulls.activeSelf);
            s.Arena.SetArena(-4);
            Assert.Equal(0, s.Arena.CurrentArena);
            Assert.True(gulls.activeSelf);
            s.Arena.SetArena(1);
            s.Arena.SetArena(9);
            Assert.Equal(2, s.Arena.CurrentArena);
            Assert.True(gulls.activeSelf);
            Assert.Same(s.Arena.arenas[1].floor, s.Arena.floor.material.mainTexture);
            Assert.Equal("?", s.Arena.ArenaName(3));
        }
    }
}
