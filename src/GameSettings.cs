/*
 * Holds option and match values in static fields shared across scenes. Load reads them from
 * PlayerPrefs once per run, and Save writes them back and flushes. Both end in Apply, which sets
 * AudioListener.volume from MasterVolume and then raises Changed. Load clamps wins to 1..3 and
 * difficulty to 0..2, but takes round seconds and arena as stored.
 */
using System;
using UnityEngine;

namespace YesilcamFighters
{
    /// <summary>Options shared by Boot, FightScene and PauseMenu. Stored in PlayerPrefs.</summary>
    public static class GameSettings
    {
        public static float MasterVolume = 0.8f;
        public static float SfxVolume = 0.9f;
        public static float MusicVolume = 0.5f;
        public static int RoundSeconds = 60;
        /// <summary>
        /// Lists the round lengths, in seconds, that can be chosen.
        /// </summary>
        public static readonly int[] RoundSecondOptions = { 30, 45, 60, 99 };
        public static int WinsToMatch = 2;
        public static readonly int[] WinsOptions = { 1, 2, 3 };
        public static CpuDifficulty Difficulty = CpuDifficulty.Normal;
        public static int Arena = 0;             // index into FightScene.Arenas (0 = stüdyo)

        // Current match configuration.
        public static GameMode Mode = GameMode.VsCpu;
        public static int HumanSide = 0;         // which side the human picked
        public static bool HumanOnLeft = true;   // effective side for the current fight (random-side support)

        /// <summary>
        /// Makes Load run once, so later calls keep changes made in memory instead of reading prefs
        /// again.
        /// </summary>
        static bool _loaded;
        public static event Action Changed;      // MasterVolume uygulandıktan SONRA tetiklenir (abone olan tutarlı değer görür)

        public static void Load()
        {
            if (_loaded) return;
            _loaded = true;
            MasterVolume = PlayerPrefs.GetFloat("yf.master", MasterVolume);
            SfxVolume = PlayerPrefs.GetFloat("yf.sfx", SfxVolume);
            MusicVolume = PlayerPrefs.GetFloat("yf.music", MusicVolume);
            RoundSeconds = PlayerPrefs.GetInt("yf.roundSeconds", RoundSeconds);
            // A stored 5 becomes 3, and a stored 0 becomes 1.
            WinsToMatch = Mathf.Clamp(PlayerPrefs.GetInt("yf.wins", WinsToMatch), 1, 3);
            // The clamp runs before the cast, so any stored value outside 0..2 maps to the nearest
            // end.
            Difficulty = (CpuDifficulty)Mathf.Clamp(PlayerPrefs.GetInt("yf.difficulty", (int)Difficulty), 0, 2);
            Arena = PlayerPrefs.GetInt("yf.arena", Arena);
            Apply();
        }

        public static void Save()
        {
            PlayerPrefs.SetFloat("yf.master", MasterVolume);
            PlayerPrefs.SetFloat("yf.sfx", SfxVolume);
            PlayerPrefs.SetFloat("yf.music", MusicVolume);
            PlayerPrefs.SetInt("yf.roundSeconds", RoundSeconds);
            PlayerPrefs.SetInt("yf.wins", WinsToMatch);
            PlayerPrefs.SetInt("yf.difficulty", (int)Difficulty);
            PlayerPrefs.SetInt("yf.arena", Arena);
            // Flushes prefs to storage before Apply notifies listeners.
            PlayerPrefs.Save();
            Apply();
        }

        public static void Apply()
        {
            AudioListener.volume = MasterVolume;     // ana ses seviyesi
            Changed?.Invoke();                       // dinleyiciler güncel MasterVolume ile bilgilendirilir
        }

        public static string DifficultyName(CpuDifficulty d)
        {
            switch (d)
            {
                case CpuDifficulty.Easy: return "KOLAY";
                case CpuDifficulty.Normal: return "ORTA";
                // Any value other than Easy or Normal gets the third label.
                default: return "ZOR";
            }
        }
    }
}
