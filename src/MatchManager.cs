/*
 * Drives a fight through the MatchPhase states. StartMatch resets wins and runs the RoundIntro
 * coroutine, which locks both fighters, plays announcements (plus challenge voices on round 1),
 * then unlocks them and sets Fighting. In Fighting, FixedUpdate checks for defeats and counts down
 * the timer, handing the result to EndRound. RoundOverFlow and RoundResult then show the outcome
 * and either end the match or start the next RoundIntro. _flow holds the running flow coroutine so
 * StartMatch and EnterMenu can stop it. Training mode skips every win check.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;

namespace YesilcamFighters
{
    /// <summary>
    /// Round/match lifecycle: intro → fighting → win check → next round/match end.
    /// Also handles the debug restart (F5).
    /// </summary>
    [DefaultExecutionOrder(-40)]
    public partial class MatchManager : MonoBehaviour
    {
        public event Action<RoundEndKind, FighterController> OnRoundEnd;
        public event Action<FighterController> OnMatchEnd;
        /// <summary>Fires when a round's action begins (ready phase ends).</summary>
        public event Action<int> OnRoundIntro;
        /// <summary>Fires once per match as the fight call + first bell sound out.</summary>
        public event Action OnFightCall;

        [Header("Kurallar")]
        public int roundSeconds = 60;
        public int winsToMatch = 2;

        [Header("Zamanlama (gerçek saniye)")]
        public float roundIntroSeconds = 1.4f;
        public float fightCallSeconds = 0.8f;
        public float koSlowMoScale = 0.3f;
        public float koSlowMoSeconds = 1.2f;
        public float roundOverSeconds = 2.6f;

        [Tooltip("Kapalıysa açılışta maç başlamaz (ana menü bekler).")]
        public bool autoStart = true;

        public FightSimulation sim;
        public FightHUD hud;
        public MatchPhase Phase { get; private set; }
        public int Round { get; private set; }
        public int TimerFrames { get; private set; }
        /// <summary>
        /// Rounds up, so 61 frames left shows as 2 seconds and 0 frames shows as 0.
        /// </summary>
        public int TimerSeconds => Mathf.CeilToInt(TimerFrames / 60f);

        private readonly int[] _wins = new int[2];
        public int Wins1 => _wins[0];
        public int Wins2 => _wins[1];
        public bool IsFinalRound { get; private set; }
        /// <summary>
        /// While this delegate returns true, the F5 and Enter restart keys are ignored.
        /// </summary>
        public static Func<bool> InputBlocked;

        [NonSerialized] public bool training;
        /// <summary>
        /// Seconds each fighter has spent in a calm state, used by TrainingTick.
        /// </summary>
        private float _idleRefill1, _idleRefill2;

        private void Start()
        {
            // Turns off the simulation's own debug reset, so restarts go only through this class's
            // F5 handling.
            if (sim) sim.debugResetEnabled = false;
            if (autoStart) StartMatch();
            else EnterMenu();
        }

        /// <summary>
        /// Restores normal time, so the KO slow motion can't outlive this component.
        /// </summary>
        private void OnDisable() => Time.timeScale = 1f;

        private void Update()
        {
            var kb = Keyboard.current;
            if (kb == null || Phase == MatchPhase.Menu) return;
            if (InputBlocked != null && InputBlocked()) return;

            // F5 restarts in any phase except Menu. Enter restarts only once the match is over.
            if (kb.f5Key.wasPressedThisFrame ||
                (Phase == MatchPhase.MatchOver && (kb.enterKey.wasPressedThisFrame ||
                                                   kb.numpadEnterKey.wasPressedThisFrame)))
            {
                StartMatch();
            }
        }

        private void FixedUpdate()
        {
            // Win checks run only in Fighting, so they pause during the intro, the round-over flow
            // and a death blow.
            if (Phase != MatchPhase.Fighting || sim == null) return;

            var p1 = sim.fighter1;
            var p2 = sim.fighter2;

            if (training)
            {
                TrainingTick(p1, ref _idleRefill1);
                TrainingTick(p2, ref _idleRefill2);
                return;
            }

            if (p1.IsDefeated || p2.IsDefeated)
            {
                // If both fighters are defeated in the same step, the round ends as a double KO
                // with no winner.
                if (p1.IsDefeated && p2.IsDefeated) EndRound(RoundEndKind.DoubleKO, null);
                else EndRound(RoundEndKind.KO, p1.IsDefeated ? p2 : p1);
                return;
            }

            if (TimerFrames > 0) TimerFrames--;
            if (TimerFrames == 0)
            {
                // Compares health as a fraction of max health. Fractions within 0.001 of each
                // other count as a draw (null winner). For example, 0.5 against 0.4 goes to
                // fighter 1.
                float h1 = p1.Health / p1.MaxHealth;
                float h2 = p2.Health / p2.MaxHealth;
                FighterController winner = Mathf.Abs(h1 - h2) < 0.001f ? null : (h1 > h2 ? p1 : p2);
                EndRound(RoundEndKind.TimeUp, winner);
            }
        }

        /// <summary>Antrenmanda can bitmez; bir süre sakin kalınca dolar, sayaç hep dolu tutulur.</summary>
        private void TrainingTick(FighterController f, ref float idle)
        {
            // Keeps the fighter alive at 1 health, so training never ends a round.
            if (f.Health <= 0f) f.SetHealth(1f);
            bool calm = f.State == FighterState.Idle || f.State == FighterState.WalkBack
                        || f.State == FighterState.WalkForward || f.State == FighterState.Crouch;
            // Any non-calm state, such as attacking or being hit, resets the calm timer to zero.
            idle = calm ? idle + Time.fixedDeltaTime : 0f;
            // Health refills only after more than one second of calm.
            if (idle > 1f && f.Health < f.MaxHealth) f.SetHealth(f.MaxHealth);
            // Adds meter every step except during attacks.
            if (f.State != FighterState.Attack) f.AddMeter(100f);
        }

        public void StartMatch()
        {
            // Stopping the old flow first prevents two round sequences from running at once.
            if (_flow != null) StopCoroutine(_flow);
            if (FightAudio.Instance) FightAudio.Instance.StopVoice();
            if (sim && sim.deathBlow) sim.deathBlow.ResetCinematic();
            Time.timeScale = 1f;
            // The game settings override the inspector values on every match start.
            roundSeconds = GameSettings.RoundSeconds;
            winsToMatch = GameSettings.WinsToMatch;
            if (hud) hud.SetVisible(true);
            _wins[0] = _wins[1] = 0;
            Round = 1;
            if (sim)
            {
                sim.fighter1.ResetMeter();
                sim.fighter2.ResetMeter();
            }
            if (hud) hud.ClearAnnouncement();
            _flow = StartCoroutine(RoundIntro());
        }

        private Coroutine _flow;

        private IEnumerator RoundIntro()
        {
            Phase = MatchPhase.Intro;
            // This is true when both players are one win from the match. With winsToMatch 2, a 1–1
            // score makes the next round final.
            IsFinalRound = _wins[0] >= winsToMatch - 1 && _wins[1] >= winsToMatch - 1;
            // The timer runs at 60 frames per second, matching the /60 in TimerSeconds.
            TimerFrames = roundSeconds * 60;
            sim.ResetPositions();
            SetLocked(true);
            if (hud) hud.SnapBars();

            // Training shows a short banner and then unlocks straight away, with no challenge or
            // fight call.
            if (training)
            {
                if (hud) hud.Announce("ANTRENMAN", "Esc: menü  ·  hareket listesi solda", 1.6f, true);
                OnRoundIntro?.Invoke(Round);
                yield return new WaitForSecondsRealtime(0.8f);
                SetLocked(false);
                Phase = MatchPhase.Fighting;
                _flow = null;
                yield break;
            }

            // Meydan okuma: maç başında ilk raund önce oyuncular kendi sesleriyle
            // birbirlerine seslenir.
            if (Round == 1)
            {
                // Left fighter, then right. Each voice finishes before the next one starts, and a
                // fighter with no clip is skipped.
                foreach (FighterController f in new[] { sim.LeftFighter, sim.RightFighter })
                {
                    AudioClip clip = f != null && f.config != null ? f.config.challengeVoice : null;
                    if (clip == null || FightAudio.Instance == null) continue;

                    float len = FightAudio.Instance.PlayVoice(clip);
                    if (f.anim) StartCoroutine(TauntToCamera(f, len));
                    if (hud) hud.Announce(NameOf(f), "meydan okuyor!", len + 0.2f);
                    yield return new WaitForSecondsRealtime(len + 0.25f);
                }
            }

            if (hud)
                hud.Announce(IsFinalRound ? "SON RAUNT" : $"RAUNT {Round}",
                    IsFinalRound ? $"Raunt {Round}" : null, roundIntroSeconds);
            OnRoundIntro?.Invoke(Round);
            // Realtime waits keep the intro's length fixed, whatever the current timeScale.
            yield return new WaitForSecondsRealtime(roundIntroSeconds);

            if (hud) hud.Announce("DÖVÜŞ!", null, fightCallSeconds, true);
            OnFightCall?.Invoke();
            // Unlocking also clears both input histories (see SetLocked).
            SetLocked(false);
            Phase = MatchPhase.Fighting;
            _flow = null;
        }

        /// <summary>
        /// Meydan okurken oyuncu kameraya döner, ses bitince eski yönüne geri döner.
        /// </summary>
        private IEnumerator TauntToCamera(FighterController f, float voiceLen)
        {
            Transform model = f.anim.animator != null ? f.anim.animator.transform : f.anim.transform;
            Camera cam = Camera.main;

            Quaternion from = model.localRotation;
            Quaternion to = from;
            if (cam != null)
            {
                Vector3 dir = cam.transform.position - model.position;
                dir.y = 0f;
                if (dir.sqrMagnitude > 0.0001f)
                    to = Quaternion.Inverse(model.parent.rotation) * Quaternion.LookRotation(dir.normalized, Vector3.up);
            }

            // Taunt hızı ses süresine göre ayarlanır, hareket sesle birlikte bitsin.
            const float turnSeconds = 0.3f;
            // A 2.5 s voice gives 1.97 / 2.5 ≈ 0.79. A 1 s voice gives 1.97, which is clamped to
            // 1.2.
            f.anim.SetTauntSpeed(Mathf.Clamp(1.97f / Mathf.Max(0.1f, voiceLen), 0.6f, 1.2f));
            f.anim.Play(FighterAnimator.Taunt, 0.2f);

            float t = 0f;
            while (t < turnSeconds)
            {
                model.localRotation = Quaternion.Slerp(from, to, t / turnSeconds);
                yield return null;
                t += Time.unscaledDeltaTime;  // timeScale eğilirse dönüş de orantılı kalsın
            }
            model.localRotation = to;

            // Holds the pose for the rest of the voice, after the turn-in time.
            yield return new WaitForSecondsRealtime(Mathf.Max(0f, voiceLen - turnSeconds));

            f.anim.Play(FighterAnimator.Idle, 0.3f);
            t = 0f;
            while (t < turnSeconds)
            {
                // Turns back to the identity local rotation, not to the rotation recorded at the
                // start.
                model.localRotation = Quaternion.Slerp(to, Quaternion.identity, t / turnSeconds);
                yield return null;
                t += Time.unscaledDeltaTime;
            }
            model.localRotation = Quaternion.identity;
        }

        private IEnumerator RoundOverFlow(RoundEndKind kind, FighterController winner)
        {
            if (kind == RoundEndKind.TimeUp)
            {
                if (hud) hud.Announce("SÜRE DOLDU", null, 1.4f);
                yield return new WaitForSecondsRealtime(1.4f);
            }
            else
            {
                // On a KO, it waits one fixed step before announcing and starting slow motion.
                yield return new WaitForFixedUpdate(); // ensure hitstop of the winning hit resolves
                if (hud) hud.Announce(kind == RoundEndKind.DoubleKO ? "ÇİFTE K.O." : "K.O.", null,
                    koSlowMoSeconds + 0.4f, false, true);

                // Slow motion lasts koSlowMoSeconds of real time, and then normal speed resumes
                // for a 0.4 s pause.
                Time.timeScale = koSlowMoScale;
                yield return new WaitForSecondsRealtime(koSlowMoSeconds);
                Time.timeScale = 1f;
                yield return new WaitForSecondsRealtime(0.4f);
            }

            // Runs RoundResult inside this coroutine, so _flow keeps covering the whole sequence.
            yield return RoundResult(winner);
        }

        /// <summary>
        /// The round's result and the match-over steps, shared by RoundOverFlow and the death blow's end.
        /// </summary>
        private IEnumerator RoundResult(FighterController winner)
        {
            if (winner != null && winner.config != null && winner.config.victoryPose && winner.anim)
                winner.anim.Play(FighterAnimator.Victory, 0.3f);

            // If both players reach winsToMatch together, the match ends in a draw with a null
            // winner.
            bool p1Done = _wins[0] >= winsToMatch;
            bool p2Done = _wins[1] >= winsToMatch;
            if (p1Done || p2Done)
            {
                Phase = MatchPhase.MatchOver;
                FighterController matchWinner = (p1Done && p2Done) ? null : (p1Done ? sim.fighter1 : sim.fighter2);
                OnMatchEnd?.Invoke(matchWinner);
                if (hud) hud.Announce(matchWinner == null ? "BERABERE" : NameOf(matchWinner) + " KAZANDI!",
                    "Enter: rövanş  ·  Esc: menü", -1f, matchWinner != null);
                _flow = null;
                yield break;
            }

            if (hud) hud.Announce(winner == null ? "BERABERE" : NameOf(winner), winner == null ? "İki tarafa da puan" : "raundu aldı",
                roundOverSeconds * 0.6f);
            yield return new WaitForSecondsRealtime(roundOverSeconds);

            Round++;
            // Starts the next intro as a new coroutine and stores it in _flow, so it can still be
            // stopped.
            _flow = StartCoroutine(RoundIntro());
        }

        public bool BeginDeathBlow()
        {
            // A death blow can only begin during normal fighting. The DeathBlow phase also
            // suspends FixedUpdate's win checks.
            if (Phase != MatchPhase.Fighting) return false;
            Phase = MatchPhase.DeathBlow;
            SetLocked(true);
            return true;
        }

        /// <summary>Ana menüye dön: savaşan tarafların girdisini kilitle, idle'a al, bekle.</summary>
        public void EnterMenu()
        {
            if (_flow != null) { StopCoroutine(_flow); _flow = null; }
            if (FightAudio.Instance) FightAudio.Instance.StopVoice();
            if (sim && sim.deathBlow) sim.deathBlow.ResetCinematic();
            Time.timeScale = 1f;
            Phase = MatchPhase.Menu;
            _wins[0] = _wins[1] = 0;
            Round = 1;
            // Resets the timer so the hidden HUD state matches a fresh match.
            TimerFrames = roundSeconds * 60;
            if (sim)
            {
                sim.ResetPositions();
                SetLocked(true);
            }
            if (hud)
            {
                hud.ClearAnnouncement();
                hud.SetVisible(false);
            }
        }

        private void SetLocked(bool locked)
        {
            // Both fighters are always set together.
            sim.fighter1.inputLocked = locked;
            sim.fighter2.inputLocked = locked;
            if (!locked)
            {
                // Unlocking clears any input history left in each fighter's input component.
                if (sim.fighter1.input) sim.fighter1.input.ClearHistory();
                if (sim.fighter2.input) sim.fighter2.input.ClearHistory();
            }
        }

        public static string NameOf(FighterController f)
        {
            if (f == null || f.config == null) return "?";
            // Turkish casing maps "i" to "İ", so names are upper-cased as Turkish rather than
            // invariant.
            return f.config.displayName.ToUpper(new CultureInfo("tr-TR"));
        }
    }
}
