using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using YesilcamFighters.Boot;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace YesilcamFighters.Tests
{
    /// <summary>Starts the game as boot/ does, for one test: a fresh player, fresh settings, Boot's scene.</summary>
    public static class Game
    {
        public static readonly string Prefs = Path.Combine(Path.GetTempPath(), $"yf-tests-{Environment.ProcessId}.prefs");

        public static FightScene Start(params string[] with) => Start(true, with);

        public static FightScene Start(bool freshPrefs, params string[] with)
        {
            Environment.SetEnvironmentVariable("UNITY_STANDIN_PREFS", Prefs);
            StandIn.Reset();
            if (freshPrefs && File.Exists(Prefs)) File.Delete(Prefs);
            // GameSettings loads once per run of the game; a new run starts from its initial values. Reflection's
            // TypeInitializer.Invoke does not run an initializer twice, and it leaves fields without one (the
            // loaded flag, the Changed event) alone: those are cleared, then the initializer's body is called.
            foreach (var f in typeof(GameSettings).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsInitOnly && !f.IsLiteral) f.SetValue(null, null);
            var rerun = new DynamicMethod("GameSettingsInit", null, Type.EmptyTypes, typeof(GameSettings), true);
            var il = rerun.GetILGenerator();
            il.Emit(OpCodes.Call, typeof(GameSettings).TypeInitializer);
            il.Emit(OpCodes.Ret);
            rerun.Invoke(null, null);
            var scene = FightScene.Build(with);
            StandIn.Frames(2);
            return scene;
        }

        public static void Seconds(float s) => StandIn.Frames(Mathf.RoundToInt(s * 60f));

        public static void Press(string key, int frames = 2) { InputStandIn.Press(key); StandIn.Frames(frames); }

        public static string Screen => StandInScreen.Text();

        /// <summary>Runs frames until the condition holds, at most `seconds`.</summary>
        public static bool Until(Func<bool> done, float seconds = 30f)
        {
            for (int i = 0; i < seconds * 60f; i++)
            {
                if (done()) return true;
                StandIn.Frame();
            }
            return done();
        }

        /// <summary>Main menu → İKİ OYUNCU with these settings, a short round flow and no challenge voices,
        /// then waits for the fight call.</summary>
        public static FightScene Versus(int wins = 2, int seconds = 60)
        {
            var s = Start();
            GameSettings.WinsToMatch = wins;
            GameSettings.RoundSeconds = seconds;
            s.Fighter1.config.challengeVoice = s.Fighter2.config.challengeVoice = null;
            Fast(s.Match);
            Press("downArrow");
            Press("enter");
            Assert.True(Until(() => s.Match.Phase == MatchPhase.Fighting), "the match never reached the fight");
            return s;
        }

        public static void Fast(MatchManager m)
        {
            m.roundIntroSeconds = m.fightCallSeconds = m.koSlowMoSeconds = 0.2f;
            m.roundOverSeconds = 0.4f;
        }
    }
}
