/*
 * Asset describing one attack: the Animator state to play and the clip times that mark its phases,
 * frame counts at 60 Hz, the hitbox bone and radius, damage, stun and pushback values, and flags
 * for projectile, invulnerability and super moves. Apart from caching the animation hash and
 * deriving total frames and frame advantage, it only stores values for other code to read.
 */
using UnityEngine;

namespace YesilcamFighters
{
    [CreateAssetMenu(menuName = "Yesilcam/Move Data", fileName = "Move")]
    public class MoveData : ScriptableObject
    {
        public string displayName = "Saldırı";

        [Header("Animasyon")]
        [Tooltip("Fighter.controller içindeki durum adı.")]
        public string animState = "Punching";
        private int _hash;
        /// <summary>
        /// The hash is computed on first read and then cached, with 0 meaning "not computed yet".
        /// </summary>
        public int AnimHash => _hash != 0 ? _hash : (_hash = Animator.StringToHash(animState));
        [Tooltip("Klipte hazırlığın başladığı an (sn).")]
        public float clipStart = 0f;
        [Tooltip("Klipte vuran uzvun hedefe ulaştığı an (sn).")]
        public float clipActiveStart = 0.5f;
        public float clipActiveEnd = 0.6f;
        [Tooltip("Klipte duruşa dönüldüğü an (sn).")]
        public float clipEnd = 1f;

        [Header("Kare verisi (60 Hz)")]
        public int startup = 10;
        public int active = 3;
        public int recovery = 15;

        [Header("Hitbox")]
        public HumanBodyBones hitboxBone = HumanBodyBones.RightHand;
        public float hitboxRadius = 0.13f;
        [Range(0f, 1f)]
        [Tooltip("Hitbox uzvun ne kadarını kaplar: 0 = sadece uç (el/ayak), 1 = bir üst ekleme kadar (dirsek/diz). Uç tek küre olursa dibe girilmiş rakibin arkasına uzanıp ıskalar.")]
        public float limbCoverage = 1f;

        [Header("Etki")]
        public float damage = 8f;
        public HitLevel level = HitLevel.Mid;
        [Tooltip("Vurulan rakibin sersemleme süresi (kare).")]
        public int hitstun = 20;
        [Tooltip("Bloklayan rakibin kilitlenme süresi (kare).")]
        public int blockstun = 12;
        [Tooltip("Temas anında iki dövüşçünün donma süresi (kare).")]
        public int hitstop = 6;
        public float pushbackOnHit = 0.3f;
        public float pushbackOnBlock = 0.35f;
        public bool knockdown;
        [Tooltip("Hazırlık ve vuruş boyunca ileri kayma (m).")]
        public float advance = 0.1f;
        [Tooltip("Pozda öne atılan gövdenin itişme kutusunu ne kadar taşıyacağı (1 = tam). Kafa atma gibi yapışık vuruşlarda düşük tutulur, rakip vuruştan önce itilmesin.")]
        [Range(0f, 1f)]
        public float bodyLeadScale = 1f;
        [Tooltip("Vurunca kamera sarsıntısının şiddeti (0 = yok).")]
        public float shake = 0f;

        [Header("Özel hareket")]
        [Tooltip("Ateş / elektrik efekti (mermi ya da gövdeden patlama).")]
        public SpecialFx fx = SpecialFx.None;
        [Tooltip("Açıksa uzuv vurmaz: ilk aktif karede ileri doğru bir mermi (aduket) fırlatılır.")]
        public bool projectile;
        [Tooltip("Mermi hızı (m/s). Ağır yumrukla atılınca 1,45 katı.")]
        public float projectileSpeed = 4.5f;
        public float projectileRadius = 0.3f;
        [Tooltip("Hareketin başından itibaren bu kadar kare dokunulmaz (ters vuruş/ani patlama hareketleri).")]
        public int invulnerableFrames = 0;
        [Tooltip("Süper hareket: süper barı harcar, başında ekran kararır (süper flaşı), bar doldurmaz.")]
        public bool super;

        /// <summary>
        /// With the defaults this is 10 + 3 + 15 = 28 frames.
        /// </summary>
        public int TotalFrames => startup + active + recovery;
        /// <summary>
        /// Treats the hit as landing on the first active frame, so the attacker still has recovery
        /// + active − 1 frames to play out. With the defaults, 20 − (15 + 3 − 1) = +3 on hit. A
        /// knockdown move reports 0.
        /// </summary>
        public int AdvantageOnHit => knockdown ? 0 : hitstun - (recovery + active - 1);
        /// <summary>
        /// Uses the same formula with blockstun: with the defaults, 12 − 17 = −5, so the attacker
        /// is behind on block.
        /// </summary>
        public int AdvantageOnBlock => blockstun - (recovery + active - 1);

        /// <summary>
        /// Inspector edits clear the cached hash, so a renamed animState is rehashed on its next
        /// access.
        /// </summary>
        private void OnValidate() => _hash = 0;
    }
}
