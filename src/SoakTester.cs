/*
 * Plays a run of matches at a raised time scale, with both fighters driven by scripted inputs from
 * either random bots or CPU brains, and audits the simulation on every fixed step. Start
 * subscribes to simulation and match events, shortens the between-round timings and attaches the
 * input drivers. The event handlers tally outcomes, while FixedUpdate checks match flow and each
 * fighter's state and records each breach through Violation. Once matchesToPlay matches have
 * ended, Finish builds the report and Cleanup reverses the subscriptions, timings, scripted inputs
 * and time settings.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace YesilcamFighters
{
    /// <summary>
    /// Uzun süreli dayanıklılık testi: iki taraf (rastgele bot ya da bilgisayar rakibi) hızlandırılmış
    /// zamanda art arda maç oynar. Akış, konum, duvar, can, dokunulmazlık, donuk animasyon, yön ve
    /// takılma ihlalleri sayılır.
    ///
    /// Koşu sonunda bulgu sayıları `report` alanına yazılır.
    /// </summary>
    [DefaultExecutionOrder(-30)] // Başkalarından önce sayar
    public class SoakTester : MonoBehaviour
    {
        public float timeScale = 4f;
        public int matchesToPlay = 6;
        public int seed = 1;
        /// <summary>
        /// Rastgele bot yerine gerçek bilgisayar rakibi (<see cref="CpuBrain"/>) iki tarafta oynar.
        /// </summary>
        [Tooltip("Rastgele bot yerine gerçek bilgisayar rakibi (CpuBrain) iki tarafta oynar.")]
        public bool useCpuBrain;
        public CpuDifficulty cpuDifficulty = CpuDifficulty.Hard;
        public FightSimulation sim;
        public MatchManager match;
        public string report = "";

        // Bulgular
        public int projectiles, bursts, supers, maxCombo, matches, rounds, kos, timeUps;
        public int drawRounds, deathBlows, hits, blocks, errors, fixedFrames;
        public bool done;
        /// <summary>
        /// Contact counts are keyed by "attacker/move" display names.
        /// </summary>
        readonly Dictionary<string, int> _moveHits = new Dictionary<string, int>();
        /// <summary>
        /// Violation counts are kept per kind. _examples holds at most 30 sample lines, shared
        /// between logged errors and violations.
        /// </summary>
        readonly Dictionary<string, int> _violations = new Dictionary<string, int>();
        readonly List<string> _examples = new List<string>();
        readonly Dictionary<FighterController, (FighterState state, int frame)> _stuck
            = new Dictionary<FighterController, (FighterState, int)>();

        BotInput _bot1, _bot2;
        CpuBrain _cpu1, _cpu2;
        /// <summary>
        /// _lastPhase and _phaseFrames measure how many fixed steps the current phase has lasted.
        /// _dbWasPlaying lets deathBlows count only the step on which a death blow begins.
        /// </summary>
        MatchPhase _lastPhase;
        bool _dbWasPlaying;
        int _phaseFrames;
        int _matchOverFrames;
        readonly float[] _savedTimings = new float[5];

        void Start()
        {
            if (sim == null) sim = FindAnyObjectByType<FightSimulation>();
            if (match == null) match = FindAnyObjectByType<MatchManager>();

            // Subscribed by method rather than lambda so that Cleanup can remove them with -=.
            sim.OnContact += OnContact;
            sim.OnSpecial += OnSpecial;
            sim.OnSuper += OnSuper;
            // OnContact gets a second handler, which reads the defender's ComboTaken after each
            // unblocked contact.
            sim.OnContact += OnComboContact;
            match.OnRoundEnd += OnRoundEnd;
            match.OnMatchEnd += OnMatchEnd;
            Application.logMessageReceived += OnLog;

            // Raunt arasındaki sahneleri de kısalt
            _savedTimings[0] = match.roundIntroSeconds;
            _savedTimings[1] = match.fightCallSeconds;
            _savedTimings[2] = match.koSlowMoSeconds;
            _savedTimings[3] = match.roundOverSeconds;
            match.roundIntroSeconds = 0.25f;
            match.fightCallSeconds = 0.15f;
            match.koSlowMoSeconds = 0.25f;
            match.roundOverSeconds = 0.4f;

            if (useCpuBrain)
            {
                _cpu1 = new CpuBrain(sim.fighter1, sim.deathBlow, cpuDifficulty, seed);
                // The second side gets a seed derived from the first: with seed 1 it is 1×7919+13
                // = 7932.
                _cpu2 = new CpuBrain(sim.fighter2, sim.deathBlow, cpuDifficulty, seed * 7919 + 13);
                _cpu1.Attach(); _cpu2.Attach();
            }
            else
            {
                _bot1 = new BotInput(sim.fighter1, sim.deathBlow, seed);
                _bot2 = new BotInput(sim.fighter2, sim.deathBlow, seed * 7919 + 13);
                _bot1.Attach(); _bot2.Attach();
            }

            // maximumDeltaTime caps how much scaled time one rendered frame may advance. Raising
            // it to 1 s lets the extra fixed steps needed at a high time scale run instead of
            // being capped.
            Time.maximumDeltaTime = 1f;
            match.StartMatch();
        }

        void OnDestroy()
        {
            Cleanup();
        }

        void Cleanup()
        {
            if (sim == null) return;
            sim.OnContact -= OnContact;
            sim.OnSpecial -= OnSpecial;
            sim.OnSuper -= OnSuper;
            sim.OnContact -= OnComboContact;
            if (match)
            {
                match.OnRoundEnd -= OnRoundEnd;
                match.OnMatchEnd -= OnMatchEnd;
                match.roundIntroSeconds = _savedTimings[0];
                match.fightCallSeconds = _savedTimings[1];
                match.koSlowMoSeconds = _savedTimings[2];
                match.roundOverSeconds = _savedTimings[3];
            }
            Application.logMessageReceived -= OnLog;
            _bot1?.Detach();
            _bot2?.Detach();
            _cpu1?.Detach();
            _cpu2?.Detach();
            sim.fighter1.input.scripted = null;
            sim.fighter2.input.scripted = null;
            Time.timeScale = 1f;
            Time.maximumDeltaTime = 1f / 3f;
        }

        /// <summary>
        /// Error, exception and assert messages all count as errors, whatever their source.
        /// </summary>
        void OnLog(string msg, string stack, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            {
                errors++;
                if (_examples.Count < 30) _examples.Add($"[{type}] {msg}");
            }
        }

        // ----------------------------------------------------------------- Bulgular

        void OnContact(FighterController a, FighterController d, MoveData m, bool blocked)
        {
            if (blocked) blocks++; else hits++;
            string key = $"{a.config.displayName}/{m.displayName}";
            _moveHits.TryGetValue(key, out int n);
            _moveHits[key] = n + 1;
        }

        void OnSpecial(FighterController f, MoveData m) { if (m.projectile) projectiles++; else bursts++; }

        void OnSuper(FighterController f, MoveData m) => supers++;

        /// <summary>
        /// maxCombo holds the highest ComboTaken seen on a defender right after an unblocked
        /// contact.
        /// </summary>
        void OnComboContact(FighterController a, FighterController d, MoveData m, bool b) { if (!b) maxCombo = Mathf.Max(maxCombo, d.ComboTaken); }

        void OnRoundEnd(RoundEndKind kind, FighterController winner)
        {
            rounds++;
            // Every round end other than TimeUp counts as a KO. A null winner also adds a draw,
            // independent of the kind.
            if (kind == RoundEndKind.TimeUp) timeUps++;
            else kos++;
            if (winner == null) drawRounds++;
        }

        void OnMatchEnd(FighterController winner) => matches++;

        // ----------------------------------------------------------------- Akıcılık

        void Update()
        {
            // Update only ever raises timeScale, and it reapplies it every frame the conditions
            // hold. Any lower scale in other phases is left alone until Cleanup resets it to 1.
            if (done) return;
            // Çekim hızı yalnız ölüm vuruşu oynamıyorken, dövüş ya da giriş aşamasında yükseltilir.
            if ((sim.deathBlow == null || !sim.deathBlow.IsPlaying)
                && (match.Phase == MatchPhase.Fighting || match.Phase == MatchPhase.Intro))
                Time.timeScale = timeScale;
        }

        void FixedUpdate()
        {
            if (done) return;
            fixedFrames++;
            MatchPhase phase = match.Phase;
            if (phase != _lastPhase) { _lastPhase = phase; _phaseFrames = 0; }
            else _phaseFrames++;

            bool dbPlaying = sim.deathBlow != null && sim.deathBlow.IsPlaying;
            // Death blows are counted on the rising edge only, so one death blow spanning many
            // steps adds 1.
            if (dbPlaying && !_dbWasPlaying) deathBlows++;
            _dbWasPlaying = dbPlaying;

            // After more than 30 fixed steps in MatchOver, the run either finishes or starts the
            // next match. The counter is reset to 0 once play leaves MatchOver.
            if (phase == MatchPhase.MatchOver)
            {
                // Sonuç izletilsin, sonra yeni maçı başlatalım
                if (++_matchOverFrames > 30)
                {
                    _matchOverFrames = 0;
                    if (matches >= matchesToPlay) { Finish(); return; }
                    match.StartMatch();
                }
                return;
            }
            _matchOverFrames = 0;

            // The Intro limit grows with timeScale: at 4 it allows 7200 steps, and at 1 or below
            // it stays at 1800.
            if (phase == MatchPhase.Intro
                && _phaseFrames > 1800f * Mathf.Max(1f, timeScale))
                Violation("akış", "Intro aşaması takıldı");

            if (phase == MatchPhase.RoundOver && _phaseFrames > 1800)
                Violation("akış", "RoundOver aşaması takıldı");
            if (phase == MatchPhase.DeathBlow && _phaseFrames > 1200)
                Violation("akış", "Ölüm vuruşu bitmedi");

            // Fighter and spacing checks are skipped while a death blow plays or the simulation is
            // paused. The flow checks above still run in those cases.
            if (dbPlaying || sim.paused) return;

            Check(sim.fighter1);
            Check(sim.fighter2);
            if (phase == MatchPhase.Fighting && (sim.fighter1.IsDefeated || sim.fighter2.IsDefeated))
                Violation("akış", "Can 0 ama raunt bitmedi");

            // Yerdeki, KO olmuş ya da sinematikteki dövüşçülere iç içe geçme denetimi uygulanmaz.
            var a = sim.fighter1; var b = sim.fighter2;
            bool solid = Solid(a) && Solid(b);
            float dist = Mathf.Abs(a.transform.position.x - b.transform.position.x);
            // The overlap check allows 0.03 of slack: with push radii of 0.4 each, any distance
            // under 0.77 is flagged.
            if (solid && dist < a.PushRadius + b.PushRadius - 0.03f)
                Violation("iç içe", $"mesafe {dist:F2} < {a.PushRadius + b.PushRadius:F2} ({a.State}/{b.State})");
            // Separation is checked even when a fighter is down or in a cinematic, with 0.05 of
            // slack.
            if (dist > sim.MaxSeparation + 0.05f)
                Violation("kadraj", $"ayrılık {dist:F2} > {sim.MaxSeparation:F2}");
        }

        static bool Solid(FighterController f)
            => f.State != FighterState.Knockdown && f.State != FighterState.KO && f.State != FighterState.Cinematic;

        void Check(FighterController f)
        {
            Vector3 p = f.transform.position;
            if (!float.IsFinite(p.x) || !float.IsFinite(p.y))
                Violation("konum", $"{f.name} NaN/sonsuz konum");

            // The wall limit includes 0.01 of slack: arenaHalfWidth 5 with PushRadius 0.4 gives
            // 4.61.
            float limit = sim.arenaHalfWidth - f.PushRadius + 0.01f;
            if (Mathf.Abs(p.x) > limit) Violation("duvar", $"{f.name} x={p.x:F2} sınır {limit:F2} ({f.State})");
            if (p.y < -0.01f || p.y > 3f) Violation("yükseklik", $"{f.name} y={p.y:F2} ({f.State})");

            if (f.Health < 0 || f.Health > f.MaxHealth) Violation("can", $"{f.name} can {f.Health}");

            if (f.State == FighterState.Attack && f.CurrentMove == null)
                Violation("saldırı", $"{f.name} Attack ama hareket yok");

            // Dokunulmazlık yalnız yerde, kalkarken, KO'da ya da hareketin dokunulmaz karelerinde beklenir
            bool expected = f.State == FighterState.Knockdown || f.State == FighterState.GetUp
                || f.State == FighterState.KO || f.State == FighterState.Attack && f.CurrentMove != null
                    && f.StateFrame <= f.CurrentMove.invulnerableFrames;
            // Because && binds tighter than ||, the Attack clause above is a single group.
            // Invulnerability is therefore expected from StateFrame 0 through invulnerableFrames
            // inclusive of a move, and in Knockdown, GetUp and KO.
            if (f.hurtboxes != null && f.hurtboxes.invulnerable && !expected)
                Violation("dokunulmazlık", $"{f.name} {f.State} durumunda dokunulmaz");

            // Donmuş animasyon: hitstop yokken animator.speed 0'da kalmamalı
            if (sim.HitstopRemaining == 0
                && f.anim != null && f.anim.animator != null && f.anim.animator.speed == 0f)
                Violation("donuk animasyon", $"{f.name} hitstop yokken animator.speed 0 ({f.State})");
            // Facing is checked only in neutral states, and only when the fighters are more than
            // 0.1 apart in x. For example, an opponent 2 to the left gives sign -1, so Facing 1 is
            // flagged.
            bool idle = f.State == FighterState.Idle || f.State == FighterState.WalkForward
                        || f.State == FighterState.WalkBack || f.State == FighterState.Crouch;
            float dirToOpp = f.opponent.transform.position.x - p.x;
            if (idle && Mathf.Abs(dirToOpp) > 0.1f && Mathf.Sign(dirToOpp) != f.Facing)
                Violation("yön", $"{f.name} rakibe arkası dönük ({f.State})");

            // Any state other than the four neutral ones, KO or Cinematic that lasts more than 300
            // frames is reported as stuck.
            if (f.State != FighterState.Idle && f.State != FighterState.WalkForward && f.State != FighterState.WalkBack
                && f.State != FighterState.Crouch && f.State != FighterState.KO && f.State != FighterState.Cinematic
                && f.StateFrame > 300)
                Violation("takılma", $"{f.name} {f.State} {f.StateFrame} karedir");
        }

        void Violation(string kind, string detail)
        {
            _violations.TryGetValue(kind, out int n);
            _violations[kind] = n + 1;
            // Every violation is counted, but at most three examples are kept per kind, within the
            // shared 30-line limit. n is the count before this violation.
            if (n < 3 && _examples.Count < 30)
                _examples.Add($"[{kind}] kare {sim.Frame}, raunt {match.Round}: {detail}");
        }

        void Finish()
        {
            // Setting done stops both Update and FixedUpdate from doing further work.
            done = true;
            var sb = new StringBuilder();
            sb.AppendLine($"Maç {matches}, raunt {rounds} (KO {kos}, süre {timeUps}, berabere {drawRounds}), " +
                          $"ölüm vuruşu {deathBlows}, mermi {projectiles}, patlama {bursts}, süper {supers}, en uzun kombo {maxCombo}");
            // The minutes estimate assumes 60 fixed steps per second, so 216000 steps reads as
            // 60.0.
            sb.AppendLine($"Sabit kare {fixedFrames} (~{fixedFrames / 60f / 60f:F1} oyun dakikası), isabet {hits}, blok {blocks}, hata logu {errors}");
            sb.Append("İhlaller: ");
            if (_violations.Count == 0) sb.Append("yok");
            foreach (var kv in _violations) sb.Append($"{kv.Key}={kv.Value}  ");
            sb.AppendLine();
            foreach (var e in _examples) sb.AppendLine("  " + e);
            sb.Append("Hareket temasları: ");
            foreach (var kv in _moveHits) sb.Append($"{kv.Key}={kv.Value}  ");
            report = sb.ToString();

            Cleanup();
            Debug.Log("[SoakTester]\n" + report);
            AutoTestReport.Write("soak", report);
        }
    }
}
