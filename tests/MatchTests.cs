using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using YesilcamFighters.Boot;

namespace YesilcamFighters.Tests
{
    public class MatchTests
    {
        static bool Shows(string text, float seconds = 10f) => Game.Until(() => Game.Screen.Contains(text), seconds);

        static void P1Attacks(FightScene s, string key)   // walks up to P2 with D first
        {
            // D walks P1 toward P2 and is released before the press, so the attack isn't read with
            // forward held.
            InputStandIn.Down("d");
            Game.Until(() => s.Fighter2.transform.position.x - s.Fighter1.transform.position.x < 0.75f, 3f);
            InputStandIn.Up("d");
            Game.Press(key);
        }

        // Job 7: intro voices and taunts, round call, KO, time-up, final round, double KO, draw, Enter, F5.
        [Fact]
        public void MatchFlowCountsRoundsAndAnnouncesEachStep()
        {
            var s = Game.Start();
            var m = s.Match;
            Game.Fast(m);
            // Starts non-null, so the Assert.Null below proves that OnMatchEnd fired with null and
            // didn't just stay silent.
            FighterController matchWinner = s.Fighter1;
            m.OnMatchEnd += w => matchWinner = w;
            Game.Press("downArrow");
            Game.Press("enter");
            Assert.True(Shows("KAPLAN RIZA\nmeydan okuyor!", 1f));
            Assert.Equal(FighterAnimator.Taunt, s.Fighter1.anim.animator.StandInState);
            Assert.True(Shows("ŞİMŞEK LEYLA\nmeydan okuyor!", 3f));
            Assert.True(Shows("DÖVÜŞ!", 3f));
            Assert.Equal(MatchPhase.Fighting, m.Phase);
            Game.Seconds(1.1f);
            Assert.Equal(59, m.TimerSeconds);
            Assert.False(m.IsMatchPoint(s.Fighter1));

            // KO: the winner's round, then round 2.
            s.Fighter2.SetHealth(5f);
            P1Attacks(s, "h");
            Assert.True(Shows("K.O.", 2f));
            Assert.True(Shows("KAPLAN RIZA\nraundu aldı", 2f));
            Assert.Equal((1, 0), (m.Wins1, m.Wins2));
            Assert.True(m.IsMatchPoint(s.Fighter1));
            Assert.False(m.IsMatchPoint(s.Fighter2));
            // Set during the round break, so round 2 times out within about a second.
            m.roundSeconds = 1;
            Assert.True(Game.Until(() => m.Phase == MatchPhase.Fighting, 3f));
            Assert.Equal(2, m.Round);
            Assert.Equal(100f, s.Fighter2.Health);

            // Time-up: the healthier side takes the round, then the final round.
            s.Fighter1.SetHealth(40f);
            // With P1 at 40 the time-up goes to P2, making it 1-1, which is why round 3 is the
            // final round.
            Assert.True(Shows("SÜRE DOLDU", 1.2f));
            Assert.True(Shows("ŞİMŞEK LEYLA\nraundu aldı", 3f));
            Assert.True(Shows("SON RAUNT\nRaunt 3", 2f));
            Assert.True(m.IsFinalRound);
            // Restored before round 3 starts, so the final round can't time out before the double
            // KO.
            m.roundSeconds = 60;
            Assert.True(Game.Until(() => m.Phase == MatchPhase.Fighting, 3f));

            // Double KO: a point each, both reach two wins, the match is a draw.
            s.Fighter1.SetHealth(0f);
            s.Fighter2.SetHealth(0f);
            Assert.True(Shows("ÇİFTE K.O.", 1f));
            Assert.True(Shows("BERABERE\nEnter: rövanş", 3f));
            Assert.Equal(MatchPhase.MatchOver, m.Phase);
            Assert.Equal((2, 2), (m.Wins1, m.Wins2));
            Assert.Null(matchWinner);

            // Enter: rematch from round 1; F5 restarts a running fight.
            Game.Press("enter");
            Assert.Equal((MatchPhase.Intro, 1, 0, 0), (m.Phase, m.Round, m.Wins1, m.Wins2));
            Assert.True(Shows("KAPLAN RIZA\nmeydan okuyor!", 1f));
            Assert.True(Game.Until(() => m.Phase == MatchPhase.Fighting, 6f));
            s.Fighter2.SetHealth(50f);
            Game.Press("f5");
            Assert.Equal((MatchPhase.Intro, 100f), (m.Phase, s.Fighter2.Health));
        }

        // Time-up compares health ratios, not health; a drawn time-up gives both a point.
        [Fact]
        public void TimeUpJudgesHealthRatioAndADrawScoresBoth()
        {
            var s = Game.Versus(seconds: 1);
            // Raising P2's maximum makes raw health (50 vs 60) and ratio (0.5 vs 0.4) point to
            // different winners.
            s.Fighter2.config.maxHealth = 150f;
            s.Fighter1.SetHealth(50f);   // 0.5
            s.Fighter2.SetHealth(60f);   // 0.4
            Assert.True(Game.Until(() => s.Match.Phase == MatchPhase.RoundOver, 1.2f));
            Assert.Equal((1, 0), (s.Match.Wins1, s.Match.Wins2));

            // Health refills for round 2, so equal ratios at time-up give a draw. 1-0 becomes 2-1,
            // and P1 reaches two wins first.
            Assert.True(Game.Until(() => s.Match.Phase == MatchPhase.MatchOver, 6f));
            Assert.Equal((2, 1), (s.Match.Wins1, s.Match.Wins2));
            Assert.Contains("KAPLAN RIZA KAZANDI!", Game.Screen);
        }

        static void HeavyPunchAndKick() { InputStandIn.Press("y"); InputStandIn.Press("h"); StandIn.Frames(2); }

        // Job 8: at match point, P2 under 20 %: refused while P2 guards, then the cinematic ends the match for P1.
        [Fact]
        public void DeathBlowPlaysItsImpactsAndEndsTheMatch()
        {
            // One win already, so P1 is at match point.
            var s = Game.Versus(wins: 1);
            var victim = s.Fighter2;
            var impacts = new List<bool>();
            float finalX = 0f;
            s.DeathBlow.OnImpact += last => { impacts.Add(last); if (last) finalX = victim.transform.position.x; };
            victim.SetHealth(15f);
            // P2 faces left, so holding right is its back guard. The 0.1 s lets it settle.
            InputStandIn.Down("rightArrow");
            Game.Seconds(0.1f);
            HeavyPunchAndKick();
            Assert.Contains("KORUNDU!", Game.Screen);
            Assert.Equal(MatchPhase.Fighting, s.Match.Phase);
            InputStandIn.Up("rightArrow");
            // The refused attempt still plays out; the next try waits for P1 to be idle.
            Assert.True(Game.Until(() => s.Fighter1.State == FighterState.Idle, 2f));

            HeavyPunchAndKick();
            Assert.Equal(MatchPhase.DeathBlow, s.Match.Phase);
            Assert.True(s.Sim.paused);
            Game.Seconds(0.5f);
            Assert.DoesNotContain("ŞİMŞEK LEYLA", Game.Screen);   // the HUD fades behind the letterbox
            Assert.True(Game.Until(() => s.Match.Phase == MatchPhase.MatchOver, 6f));
            Assert.Equal(new[] { false, false, true }, impacts);
            // Measured from where the victim stood on the last impact, so only the final knockback
            // counts.
            Assert.True(victim.transform.position.x - finalX > 1.4f, "no knockback");
            Assert.Equal((0f, 1), (victim.Health, s.Match.Wins1));
            Assert.Contains("KAPLAN RIZA KAZANDI!", Game.Screen);
            // The cinematic must leave time scale at normal speed.
            Assert.Equal(1f, Time.timeScale);
            Assert.False(s.Sim.paused || s.DeathBlow.IsPlaying);
            Game.Seconds(0.5f);
            Assert.Contains("ŞİMŞEK LEYLA", Game.Screen);
        }

        // The death blow needs match point and health strictly under 20 %; quarter-circle forward + heavy punch also starts it.
        [Fact]
        public void DeathBlowNeedsMatchPointAndHealthUnderAFifth()
        {
            var s = Game.Versus();
            bool Idle() => Game.Until(() => s.Fighter1.State == FighterState.Idle, 2f);
            s.Fighter2.SetHealth(10f);
            HeavyPunchAndKick();
            Assert.Equal(MatchPhase.Fighting, s.Match.Phase);   // round 1 of two wins: no match point
            Assert.True(Idle());
            s.Match.winsToMatch = 1;
            // Exactly 20 % is refused; the rule is strictly below.
            s.Fighter2.SetHealth(20f);
            HeavyPunchAndKick();
            Assert.Equal(MatchPhase.Fighting, s.Match.Phase);
            Assert.True(Idle());
            s.Fighter2.SetHealth(19f);
            // S, S+D, D, then Y: a quarter circle forward, two frames per step so each direction
            // registers.
            InputStandIn.Down("s"); StandIn.Frames(2);
            InputStandIn.Down("d"); StandIn.Frames(2);
            InputStandIn.Up("s"); StandIn.Frames(2);
            Game.Press("y");
            // Released after the press, so D is still held when Y is read.
            InputStandIn.Up("d");
            Assert.Equal(MatchPhase.DeathBlow, s.Match.Phase);
        }

        // Job 4: no timer, full meter, move list; health refills after a calm second; the dummy changes from pause.
        [Fact]
        public void TrainingRefillsHealthAndTheDummyChangesFromPause()
        {
            var s = Game.Start();
            var dummy = s.Fighter2;
            foreach (var k in new[] { "downArrow", "downArrow", "enter", "downArrow", "downArrow", "downArrow", "enter" }) Game.Press(k);
            Assert.True(Game.Until(() => s.Match.Phase == MatchPhase.Fighting, 2f));
            Assert.Contains("∞", Game.Screen);
            Assert.Contains("T  Çabuk Yumruk", Game.Screen);
            // Captured to show that training never runs the clock down.
            int timer = s.Match.TimerFrames;

            P1Attacks(s, "h");
            Assert.True(Game.Until(() => dummy.Health < 100f, 1f));
            Assert.True(Game.Until(() => dummy.State == FighterState.Idle, 1f));
            // Refill needs a calm second: 0.9 s after the dummy is idle it is still hurt, 1.1 s
            // after it is full.
            Game.Seconds(0.9f);
            Assert.True(dummy.Health < 100f);
            Assert.Equal(FighterController.MaxMeter, s.Fighter1.Meter);
            Game.Seconds(0.2f);
            Assert.Equal(100f, dummy.Health);
            Assert.Equal((MatchPhase.Fighting, timer), (s.Match.Phase, s.Match.TimerFrames));

            foreach (var k in new[] { "escape", "rightArrow", "escape" }) Game.Press(k);   // RAKİP: BLOK YAPAR
            Game.Seconds(0.2f);
            Assert.True(dummy.IsGuardingHigh);
            foreach (var k in new[] { "escape", "rightArrow", "rightArrow", "rightArrow", "escape" }) Game.Press(k);   // BİLGİSAYAR
            Assert.True(dummy.isCpu);
            Assert.Contains("ŞİMŞEK LEYLA  (BİLGİSAYAR)", Game.Screen);
        }

        // Job 3: TEK OYUNCU on ZOR: the CPU is tagged, walks, guards and attacks (punishing: the seeded test below).
        [Fact]
        public void CpuOpponentWalksGuardsAndAttacks()
        {
            var s = Game.Start();
            foreach (var k in new[] { "enter", "downArrow", "downArrow", "rightArrow", "downArrow", "downArrow", "enter" }) Game.Press(k);
            Assert.Equal(CpuDifficulty.Hard, GameSettings.Difficulty);
            Assert.True(Game.Until(() => s.Match.Phase == MatchPhase.Fighting));
            Assert.Contains("ŞİMŞEK LEYLA  (BİLGİSAYAR)", Game.Screen);
            var cpu = s.Fighter2;
            var seen = new HashSet<FighterState>();
            bool guarded = false;
            for (int i = 0; i < 1200; i++)
            {
                // A punch every 40 frames gives the CPU something to guard against.
                if (i % 40 == 0) InputStandIn.Press("h");
                StandIn.Frame();
                seen.Add(cpu.State);
                guarded |= cpu.IsGuardingHigh || cpu.IsGuardingLow;
            }
            Assert.Contains(FighterState.WalkForward, seen);
            Assert.Contains(FighterState.Attack, seen);
            Assert.True(guarded, "never guarded");
        }

        // CpuBrain (Hard, seeded): guards while P1's heavy kick comes, and attacks during its recovery.
        [Fact]
        public void CpuGuardsAnAttackAndPunishesItsRecovery()
        {
            var s = Game.Versus();
            var p1 = s.Fighter1; var cpu = s.Fighter2;
            int tick = 0, guarded = 0, punished = 0;
            // Presses heavy kick on every 60th frame and nothing else: the first frame and then
            // once a second at 60 frames per second. pressed is a bit mask indexed by FButton.
            p1.input.scripted = _ => new InputFrame { pressed = (byte)(tick++ % 60 == 0 ? 1 << (int)FButton.HeavyKick : 0) };
            // Counts a punish only when the CPU starts a move while P1 is past startup plus active
            // frames, i.e. in recovery.
            cpu.OnAttackStart += (f, m) => punished += p1.State == FighterState.Attack
                && p1.StateFrame >= p1.CurrentMove.startup + p1.CurrentMove.active ? 1 : 0;
            new CpuBrain(cpu, s.DeathBlow, CpuDifficulty.Hard, seed: 3).Attach();
            for (int i = 0; i < 300; i++)
            {
                // Re-placed every frame so that pushback or walking can't change the 1.2 m gap the
                // kicks whiff at.
                p1.transform.position = new Vector3(cpu.transform.position.x - 1.2f, 0f, 0f);   // P1's kicks whiff
                StandIn.Frame();
                if (p1.State == FighterState.Attack && (cpu.IsGuardingHigh || cpu.IsGuardingLow)) guarded++;
            }
            Assert.True(guarded > 0 && punished >= 3, $"guarded {guarded}, punished {punished}");

            // Close in, P1's kicks land or are guarded: a press the CPU queues during hit- or blockstun waits for it to end.
            var next = cpu.input.scripted;
            int stunnedPresses = 0;
            // Wraps the brain's delegate instead of replacing it, so the CPU still plays and every
            // frame it produces is checked.
            cpu.input.scripted = facing =>
            {
                var f = next(facing);
                if (f.pressed != 0 && (cpu.State == FighterState.Hitstun || cpu.State == FighterState.Blockstun)) stunnedPresses++;
                return f;
            };
            for (int i = 0; i < 600; i++)
            {
                p1.transform.position = new Vector3(cpu.transform.position.x - 0.7f, 0f, 0f);
                StandIn.Frame();
            }
            Assert.Equal(0, stunnedPresses);
        }

        // CpuBrain: from 1.7 m it only starts moves of its table that reach that far; Hard attacks more often than Easy.
        [Fact]
        public void CpuAttacksOnlyWithinReachAndHardMoreOftenThanEasy()
        {
            var s = Game.Versus();
            var p1 = s.Fighter1; var cpu = s.Fighter2; var c = cpu.config;
            // P1 stays idle, so every attack the CPU starts comes from distance alone.
            p1.input.scripted = _ => default;
            var reach = new[] { c.crouchHeavyPunch, c.heavyKick, c.forwardHeavyPunch, c.forwardHeavyKick };
            var started = new List<MoveData>();
            cpu.OnAttackStart += (f, m) => started.Add(m);
            // Indexed by the enum value. The assertion reads Easy at 0 and Hard at 2, so the array
            // has to reach the largest value.
            var count = new int[3];   // by difficulty
            foreach (var d in new[] { CpuDifficulty.Easy, CpuDifficulty.Hard })
            {
                // Cleared per difficulty, so each count covers only its own 300 frames.
                started.Clear();
                var brain = new CpuBrain(cpu, s.DeathBlow, d, seed: 5);
                brain.Attach();
                for (int i = 0; i < 300; i++)
                {
                    p1.transform.position = new Vector3(cpu.transform.position.x - 1.7f, 0f, 0f);
                    StandIn.Frame();
                }
                // Detached before the next brain attaches, so two brains never drive the same
                // fighter.
                brain.Detach();
                Assert.All(started, m => Assert.Contains(m, reach));
                count[(int)d] = started.Count;
            }
            Assert.True(count[0] > 0 && count[2] > count[0], $"Easy {count[0]}, Hard {count[2]}");
        }
    }
}

