using UnityEngine;

namespace YesilcamFighters
{
    /// <summary>
    /// Thin wrapper over the humanoid's <see cref="Animator"/>. Clips are crossfaded by state;
    /// movement speed / gait speed nudge the corresponding blend trees. CrossFadeInFixedTime
    /// makes the play deterministic regardless of frame rate.
    /// Blok duruşu "Guard" katmanının ağırlığıyla yumuşakça açılıp kapanır.
    /// </summary>
    public class FighterAnimator : MonoBehaviour
    {
        /// <summary>
        /// Expected to be the humanoid's Animator; Reset fills it from children, and every method
        /// below does nothing while it is missing.
        /// </summary>
        public Animator animator;

        [Tooltip("Blok duruşunun açılıp kapanma hızı (ağırlık/sn).")]
        public float guardBlendSpeed = 12f;

        private const int GuardLayer = 1;
        /// <summary>
        /// The last state passed to Play, not read back from the animator, so it can differ from
        /// what is actually playing.
        /// </summary>
        private int _current;
        private float _guardTarget;
        /// <summary>
        /// Starts at 0, so the guard stance is fully off until SetGuard(true) blends it in.
        /// </summary>
        private float _guardWeight;

        /// <summary>Sol-sağ aynalama açık mı.</summary>
        public bool Mirrored { get; private set; }

        /// <summary>Aynalamayı açar/kapatır ve animatörün "Mirror" parametresini ayarlar.</summary>
        public void SetMirror(bool on)
        {
            Mirrored = on;
            // Mirrored is updated even without an animator, so Side keeps mapping bones either
            // way.
            if (animator) animator.SetBool(MirrorParam, on);
        }

        /// <summary>Sağ-el / sol-ayak gibi kemikler arasında aynalamaya göre eşleme:
        /// "LeftUpperArm" ↔ "RightUpperArm", "RightHand" ↔ "LeftHand". Ayna kapalıyken
        /// veya eşleşme yoksa aynı kemiği döndürür.</summary>
        public HumanBodyBones Side(HumanBodyBones b)
        {
            if (!Mirrored) return b;
            string n = b.ToString();
            // Substring drops the 4- or 5-letter prefix: "LeftUpperArm" becomes "Right" +
            // "UpperArm". Bones without a side prefix, such as Hips, give null.
            string m = n.StartsWith("Left") ? "Right" + n.Substring(4)
                     : n.StartsWith("Right") ? "Left" + n.Substring(5) : null;
            return m != null && System.Enum.TryParse(m, out HumanBodyBones o) ? o : b;
        }

        static readonly int WalkSpeedParam = Animator.StringToHash("WalkSpeed");
        static readonly int JumpSpeedParam = Animator.StringToHash("JumpSpeed");
        static readonly int AttackSpeedParam = Animator.StringToHash("AttackSpeed");
        static readonly int ReactSpeedParam = Animator.StringToHash("ReactSpeed");
        static readonly int TauntSpeedParam = Animator.StringToHash("TauntSpeed");
        static readonly int MirrorParam = Animator.StringToHash("Mirror");

        public static readonly int Idle = Animator.StringToHash("Idle");
        public static readonly int WalkForward = Animator.StringToHash("WalkForward");
        public static readonly int WalkBack = Animator.StringToHash("WalkBack");
        public static readonly int Crouch = Animator.StringToHash("Crouch");
        public static readonly int Jump = Animator.StringToHash("Jump");
        public static readonly int HitStand = Animator.StringToHash("HitStand");
        public static readonly int BlockStand = Animator.StringToHash("BlockStand");
        public static readonly int Knockdown = Animator.StringToHash("Knockdown");
        public static readonly int GetUp = Animator.StringToHash("GetUp");
        public static readonly int Taunt = Animator.StringToHash("Taunt");
        public static readonly int Victory = Animator.StringToHash("Victory");

        void Reset() { animator = GetComponentInChildren<Animator>(); }

        void Awake()
        {
            // Simulation tick — not rendering — drives the clock, so visuals step on
            // exactly the same frames on every device.
            if (animator) animator.updateMode = AnimatorUpdateMode.Fixed;
        }

        /// <param name="clipTime">CrossFade start offset in seconds into the target clip,
        /// divided by <paramref name="speed"/> so a sped-up/slowed-down clip lands on the right beat.</param>
        public void Play(int state, float fade = 0.1f, float clipTime = 0f, bool fullRestart = false, float speed = 1f)
        {
            // Asking again for the current state is ignored, so replaying the same clip, for
            // example a second hit, needs fullRestart.
            if (animator == null || (!fullRestart && _current == state)) return;
            _current = state;
            // The 0.01 floor keeps a zero or negative speed from dividing by zero. For example,
            // clipTime 0.3 at speed 1.5 starts 0.2 s into the clip. Layer 0 is the base layer.
            animator.CrossFadeInFixedTime(state, fade, 0, clipTime / Mathf.Max(0.01f, speed));
        }

        public void SetWalkSpeed(float s) { if (animator) animator.SetFloat(WalkSpeedParam, s); }
        public void SetJumpSpeed(float s) { if (animator) animator.SetFloat(JumpSpeedParam, s); }
        /// <summary>Atılan vuruş animasyonunun hızı.</summary>
        public void SetAttackSpeed(float s) { if (animator) animator.SetFloat(AttackSpeedParam, s); }
        /// <summary>Savunma/sendelemede takip edilen vuruşun hızı.</summary>
        public void SetReactSpeed(float s) { if (animator) animator.SetFloat(ReactSpeedParam, s); }
        public void SetTauntSpeed(float s) { if (animator) animator.SetFloat(TauntSpeedParam, s); }

        /// <summary>Blok duruşunu yumuşakça aç/kapat.</summary>
        public void SetGuard(bool on) { _guardTarget = on ? 1f : 0f; }

        /// <summary>Durdurma (hitstop) sırasında animasyon da donsun — vuruş bir dondurma anı.</summary>
        public void SetFrozen(bool frozen) { if (animator) animator.speed = frozen ? 0f : 1f; }

        void Update()
        {
            if (animator == null) return;
            // The guard stance lives on layer 1. A controller with only the base layer skips
            // blending instead of weighting a layer that doesn't exist.
            if (animator.layerCount <= 1) return;
            // At 12 weight per second, a full open or close takes about 0.083 s. This runs on
            // Time.deltaTime, not animator.speed, so it keeps moving while frozen.
            _guardWeight = Mathf.MoveTowards(_guardWeight, _guardTarget, guardBlendSpeed * Time.deltaTime);
            animator.SetLayerWeight(GuardLayer, _guardWeight);
        }
    }
}
