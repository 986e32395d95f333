/*
 * Holds one fighter's tuning data as a Unity asset and picks the move a button press performs. The
 * three-argument GetMove tries the forward or back slot first and then falls back to the
 * two-argument overload. That overload tries the crouching slot and then the standing slot, so
 * each empty slot drops to the next level down. If the standing slot is also empty, the result is
 * null.
 */
using UnityEngine;

namespace YesilcamFighters
{
    /// <summary>
    /// One fighter: walk and jump settings, body size and health, the challenge voice,
    /// the victory pose, the death blow and the move list.
    /// </summary>
    [CreateAssetMenu(menuName = "Yesilcam/Fighter Config", fileName = "FighterConfig")]
    public class FighterConfig : ScriptableObject
    {
        public string displayName = "Dövüşçü";

        [Header("Yürüme")]
        public float walkForwardSpeed = 1.5f;
        public float walkBackSpeed = 1.1f;
        [Tooltip("Ayak kaymasını azaltmak için yürüme animasyonunun oynatma hızı.")]
        public float walkForwardAnimSpeed = 1.25f;
        public float walkBackAnimSpeed = 2.2f;

        [Header("Zıplama")]
        [Tooltip("Yerden kalkmadan önceki hazırlık kareleri.")]
        public int jumpSquatFrames = 6;
        [Tooltip("Havada kalınan kare sayısı.")]
        public int jumpAirFrames = 38;
        /// <summary>
        /// Metres, like the horizontal jump speed, while the jump's timing is set by the frame
        /// counts.
        /// </summary>
        public float jumpHeight = 1f;
        [Tooltip("İleri/geri zıplamada yatay hız (m/s).")]
        public float jumpHorizontalSpeed = 2.3f;
        [Tooltip("Yere inişteki toparlanma kareleri.")]
        public int landingFrames = 5;

        [Header("Gövde")]
        [Tooltip("İtişme kutusu yarıçapı (m). İki dövüşçü bundan fazla iç içe giremez.")]
        public float pushRadius = 0.35f;
        public float maxHealth = 100f;

        [Tooltip("Maçın başında (1. raunt öncesi) çalan meydan okuma sesi. Boşsa atlanır.")]
        public AudioClip challengeVoice;
        [Tooltip("Raunt/maç kazanınca 'Victory' durumunu oynatır (klip karakterin override controller'ından gelir).")]
        public bool victoryPose;

        [Header("Ölüm vuruşu (son raunt, rakibin canı %20 altı, ağır yumruk + ağır tekme)")]
        public DeathBlowData deathBlow;

        [Header("Hareket listesi (ayakta)")]
        public MoveData lightPunch;
        public MoveData heavyPunch;
        public MoveData lightKick;
        public MoveData heavyKick;

        [Header("Hareket listesi (eğilerek ↓ + tuş). Boşsa ayakta hali kullanılır.")]
        public MoveData crouchLightPunch;
        public MoveData crouchHeavyPunch;
        public MoveData crouchLightKick;
        public MoveData crouchHeavyKick;

        [Header("İleri + tuş (→). Boşsa ayakta hali kullanılır.")]
        public MoveData forwardLightPunch;
        public MoveData forwardHeavyPunch;
        public MoveData forwardLightKick;
        public MoveData forwardHeavyKick;

        [Header("Geri + tuş (←). Boşsa ayakta hali kullanılır. Tuşa basılınca blok bırakılır.")]
        public MoveData backLightPunch;
        public MoveData backHeavyPunch;
        public MoveData backLightKick;
        public MoveData backHeavyKick;

        [Header("Özel hareketler")]
        [Tooltip("↓↘→ + yumruk: mermi (aduket). Ağır yumrukla daha hızlı.")]
        public MoveData specialProjectile;
        [Tooltip("↓↙← + yumruk: gövdeden patlama (yakın mesafe, başında dokunulmaz).")]
        public MoveData specialBurst;
        [Tooltip("↓↘→ + tekme, süper bar doluyken.")]
        public MoveData superMove;

        /// <summary>
        /// x is the held horizontal direction: above zero selects the forward slots, below zero the
        /// back slots, and zero skips straight to the crouch or standing lookup. When crouching, x
        /// is ignored entirely.
        /// </summary>
        public MoveData GetMove(FButton b, bool crouching, int x)
        {
            if (!crouching && x != 0)
            {
                // Any button that is not LightPunch, HeavyPunch or LightKick lands on the
                // HeavyKick slot. For example, standing with x = -1 and HeavyPunch, an unassigned
                // backHeavyPunch falls through to heavyPunch.
                MoveData d = x > 0
                    ? (b == FButton.LightPunch ? forwardLightPunch : b == FButton.HeavyPunch ? forwardHeavyPunch
                       : b == FButton.LightKick ? forwardLightKick : forwardHeavyKick)
                    : (b == FButton.LightPunch ? backLightPunch : b == FButton.HeavyPunch ? backHeavyPunch
                       : b == FButton.LightKick ? backLightKick : backHeavyKick);
                if (d != null) return d;
            }
            return GetMove(b, crouching);
        }

        public MoveData GetMove(FButton b, bool crouching)
        {
            if (crouching)
            {
                // Uses the same button mapping as above. An unassigned crouch slot falls through
                // to the standing move.
                MoveData d = b == FButton.LightPunch ? crouchLightPunch : b == FButton.HeavyPunch ? crouchHeavyPunch
                             : b == FButton.LightKick ? crouchLightKick : crouchHeavyKick;
                if (d != null) return d;
            }

            // Final fallback, with no further default, so this returns null when the standing slot
            // for the button is unassigned.
            return b == FButton.LightPunch ? lightPunch
                 : b == FButton.HeavyPunch ? heavyPunch
                 : b == FButton.LightKick ? lightKick
                 : heavyKick;
        }
    }
}
