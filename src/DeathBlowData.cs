/*
 * Serializable asset that holds only data for a finisher move: a Timeline to play, a list of timed
 * impacts tied to humanoid bones, placement distances, a window in which the victim follows the
 * attacker, and knockback and slow-motion values for the last hit. It contains no logic, so
 * whatever reads it supplies all the behavior.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace YesilcamFighters
{
    // Bir ölüm vuruşu hareketinin ayarları. Görsel kısım Timeline'dır; buradaki
    // alanlar vuruş anlarını, yerleşimi ve son vuruşun etkisini tanımlar.
    [CreateAssetMenu(menuName = "Yesilcam/Death Blow", fileName = "DeathBlow")]
    public class DeathBlowData : ScriptableObject
    {
        /// <summary>
        /// Each entry pairs a time with a humanoid bone, a shake strength and a flag that marks the
        /// closing hit.
        /// </summary>
        [System.Serializable]
        public struct Impact
        {
            public float time;
            public HumanBodyBones bone;
            public float shake;
            public bool final;
        }

        public string displayName = "Ölüm Vuruşu";
        public TimelineAsset timeline;

        [Header("Vuruşlar")]
        public Impact[] impacts;

        [Header("Yerleşim")]
        [Tooltip("Rakibin başlangıçta saldırana uzaklığı (m).")]
        public float victimDistance = 1.5f;
        [Tooltip("Saldıranın önünde gereken toplam alan (m). Duvara yakınsa ikisi birden geri alınır.")]
        public float requiredSpace = 4f;

        [Header("Rakip, saldıranın kalçasını bu aralıkta takip eder (vuruşlarla itilir)")]
        public float followStart = -1f;
        public float followEnd = -1f;
        public float followOffset = 0.85f;
        [Tooltip("Takip sırasında rakip, sıradaki darbenin vuran uzvunun (ayak/el) en az bu kadar önünde tutulur: uzuv rakibin içinden geçmesin.")]
        public float tipClearance = 0.22f;

        [Header("Son vuruş")]
        public float knockbackDistance = 1.5f;
        public float knockbackDuration = 0.6f;
        public float slowMoScale = 0.3f;
        [Tooltip("Ağır çekim süresi (gerçek saniye).")]
        public float slowMoSeconds = 0.7f;

        [Header("Kök kaydırma")]
        [Tooltip("Klipteki ilerleme pozun içine gömülü. Bu anda saldıranın kökü kalçasının altına taşınır (bir sonraki klip burada kesmeyle başlamalı). <0: kapalı.")]
        public float rootShiftTime = -1f;
    }
}
