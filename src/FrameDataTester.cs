/*
 * Runs every configured move of one or both fighters through scripted test cases and compares
 * measured frame advantage with the values stored on each MoveData. Start hooks the simulation's
 * contact event and launches Run. Run waits for the fighting phase, then for each attacker and
 * move calls Case for a hit, a block and a range search, or only for the listed sweep distances.
 * Case repositions both fighters, installs scripted inputs, feeds the move's button and
 * directions, and watches states frame by frame, while OnContact records the current attacker's
 * first contact. The finished table goes to the log, an auto-test report and report, with done set
 * last.
 */
using System.Collections;
using System.Text;
using UnityEngine;

namespace YesilcamFighters
{
    /// <summary>
    /// Geçici sınama: her hareketi atıp isabet ve blok avantajını ("ilk karede
    /// tekrar oynayabilen taraf yiyen − atan") ölçer, tablodaki değerlerle
    /// karşılaştırır ve hareketin menzilini ikili aramayla bulur.
    /// </summary>
    public class FrameDataTester : MonoBehaviour
    {
        public FightSimulation sim;
        public MatchManager match;
        public bool skipRange;
        [Tooltip("Saldıran sağda, sola bakar (aynalı animasyon testi).")]
        public bool mirrorSide;
        [Header("Filtre (teşhis için)")]
        [Tooltip("-1: ikisi de, 0: P1, 1: P2")]
        public int onlyAttacker = -1;
        [Tooltip("Boş değilse yalnız bu etiket (HY, AY, HT, AT, ↓AY, ↓HT, ↓AT).")]
        public string onlyMove = "";
        [Tooltip("Doluysa menzil yerine bu mesafeler tek tek denenir.")]
        public float[] sweep;
        public float closeDistance = 0.85f;
        public string report = "";
        /// <summary>
        /// Set only after all cases finish and inputs are cleared, so it can be polled as a
        /// completion flag.
        /// </summary>
        public bool done;
        /// <summary>
        /// Cmp adds to this for each advantage that differs from the table. A move also adds one
        /// when its block case misses or is not blocked, or its hit case misses, so one move can
        /// add more than one.
        /// </summary>
        public int mismatches;

        private InputFrame _attCmd;
        private InputFrame _defCmd;
        /// <summary>
        /// One-frame button mask: the attacker's scripted input reads it and clears it, so each
        /// press reaches the simulation once.
        /// </summary>
        private byte _press;
        private FighterController _attacker;
        private bool _contact;
        private bool _blocked;
        private int _contactFrame;

        void Start()
        {
            if (sim == null) sim = FindAnyObjectByType<FightSimulation>();
            if (match == null) match = FindAnyObjectByType<MatchManager>();
            sim.OnContact += OnContact;
            StartCoroutine(Run());
        }

        void OnDestroy()
        {
            if (sim != null)
            {
                sim.OnContact -= OnContact;
                sim.fighter1.input.scripted = null;
                sim.fighter2.input.scripted = null;
            }
        }

        private void OnContact(FighterController a, FighterController d, MoveData m, bool blocked)
        {
            // Only the current attacker's first contact in a case counts; Case resets _contact
            // after the settling frames.
            if (a != _attacker || _contact) return;
            _contact = true;
            _blocked = blocked;
            _contactFrame = sim.Frame;
        }

        private IEnumerator Run()
        {
            while (match != null && match.Phase != MatchPhase.Fighting) yield return Tick;

            var sb = new StringBuilder();
            sb.AppendLine("Karakter | Hareket | İsabet avantajı (ölçülen/tablo) | Blok avantajı (ölçülen/tablo) | Blok sonucu | Menzil (m)");

            var atts = new[] { sim.fighter1, sim.fighter2 };
            for (int ai = 0; ai < 2; ai++)
            {
                // onlyAttacker 0 keeps index 0 (fighter1), 1 keeps index 1 (fighter2), and −1
                // keeps both.
                if (onlyAttacker >= 0 && atts[ai] != (onlyAttacker == 0 ? sim.fighter1 : sim.fighter2)) continue;
                var att = atts[ai];
                var def = att == sim.fighter1 ? sim.fighter2 : sim.fighter1;
                foreach (var e in Moves(att.config))
                {
                    var label = e.label; var move = e.move;
                    if (!string.IsNullOrEmpty(onlyMove) && label != onlyMove) continue;
                    // A non-empty sweep replaces the hit, block and range cases with one unblocked
                    // case per listed distance, marked ✓ on contact.
                    if (sweep != null && sweep.Length > 0)
                    {
                        var line = new StringBuilder(att.config.displayName + " " + label + " tarama: ");
                        foreach (float d2 in sweep)
                        {
                            var p = new Result();
                            yield return Case(att, def, e, d2, false, p);
                            line.Append($"{d2:F2}={(p.contact ? "✓" : "x")} ");
                        }
                        sb.AppendLine(line.ToString());
                        continue;
                    }
                    var hit = new Result(); var blk = new Result();
                    yield return Case(att, def, e, closeDistance, false, hit);
                    yield return Case(att, def, e, closeDistance, true, blk);

                    // If the move connects at 0.8, seven halvings of the 0.8–2.6 interval narrow
                    // the reach to (2.6−0.8)/128 ≈ 0.014 m. The reported value is lo, the farthest
                    // distance seen to connect.
                    float lo = 0.8f, hi = 2.6f;
                    var probe = new Result();
                    // With skipRange set, probe keeps contact false and the range stays 0.
                    if (!skipRange) yield return Case(att, def, e, lo, false, probe);
                    float range = 0f;
                    if (probe.contact)
                    {
                        for (int i = 0; i < 7; i++)
                        {
                            float d = (lo + hi) * 0.5f;
                            probe = new Result();
                            yield return Case(att, def, e, d, false, probe);
                            if (probe.contact) lo = d; else hi = d;
                        }
                        range = lo;
                    }

                    // Knockdown moves are only checked for contact; no hit advantage is compared
                    // for them.
                    string hitTxt = move.knockdown ? (hit.contact ? "yere serdi" : "ISKA")
                        : Cmp(hit, move.AdvantageOnHit);
                    string blkTxt = Cmp(blk, move.AdvantageOnBlock);
                    string blocked = blk.contact ? (blk.blocked ? "bloklandı" : "BLOKLANAMADI!") : "ISKA";
                    if (!blk.contact || !blk.blocked || !hit.contact) mismatches++;
                    sb.AppendLine($"{att.config.displayName} | {label} {move.displayName} | {hitTxt} | {blkTxt} | {blocked} | {range:F2}");
                }
            }

            sim.fighter1.input.scripted = null;
            sim.fighter2.input.scripted = null;
            sim.ResetPositions();
            report = sb.ToString();
            Debug.Log("[FrameDataTester]\n" + report + $"\nUyuşmazlık: {mismatches}");
            AutoTestReport.Write("framedata", report);
            done = true;
        }

        static readonly WaitForFixedUpdate Tick = new WaitForFixedUpdate();

        /// <summary>
        /// advantage stays int.MinValue when either fighter never returned to neutral within the
        /// case, and Cmp reports that as not measured.
        /// </summary>
        class Result { public bool contact, blocked; public int advantage = int.MinValue; }

        string Cmp(Result r, int table)
        {
            if (!r.contact) return "ISKA";
            if (r.advantage == int.MinValue) return "ölçülemedi";
            if (r.advantage != table) mismatches++;
            return $"{Signed(r.advantage)} / {Signed(table)}{(r.advantage != table ? " ≠" : "")}";
        }

        static string Signed(int v) => v > 0 ? "+" + v : v.ToString();

        /// <summary>
        /// x is 0 for neutral, 1 and −1 for the arrow directions in the labels, and −2 for the
        /// down, down-back, back sequence of the special.
        /// </summary>
        struct Entry { public string label; public MoveData move; public FButton b; public bool down; public int x; }

        static Entry Make(string l, MoveData m, FButton b, bool d = false, int x = 0) =>
            new Entry { label = l, move = m, b = b, down = d, x = x };

        static System.Collections.Generic.IEnumerable<Entry> Moves(FighterConfig c)
        {
            var all = new System.Collections.Generic.List<Entry>
            {
                Make("HY", c.lightPunch, FButton.LightPunch), Make("AY", c.heavyPunch, FButton.HeavyPunch),
                Make("HT", c.lightKick, FButton.LightKick), Make("AT", c.heavyKick, FButton.HeavyKick),
                Make("↓HY", c.crouchLightPunch, FButton.LightPunch, true), Make("↓AY", c.crouchHeavyPunch, FButton.HeavyPunch, true),
                Make("↓HT", c.crouchLightKick, FButton.LightKick, true), Make("↓AT", c.crouchHeavyKick, FButton.HeavyKick, true),
                Make("→HY", c.forwardLightPunch, FButton.LightPunch, false, 1), Make("→AY", c.forwardHeavyPunch, FButton.HeavyPunch, false, 1),
                Make("→HT", c.forwardLightKick, FButton.LightKick, false, 1), Make("→AT", c.forwardHeavyKick, FButton.HeavyKick, false, 1),
                Make("←HY", c.backLightPunch, FButton.LightPunch, false, -1), Make("←AY", c.backHeavyPunch, FButton.HeavyPunch, false, -1),
                Make("←HT", c.backLightKick, FButton.LightKick, false, -1), Make("←AT", c.backHeavyKick, FButton.HeavyKick, false, -1),
                Make("↓↙←Y", c.specialBurst, FButton.LightPunch, false, -2),
            };
            // Moves left null in the config are skipped.
            foreach (var e in all) if (e.move != null) yield return e;
        }

        private static bool Neutral(FighterController f) =>
            f.State == FighterState.Idle || f.State == FighterState.WalkForward ||
            f.State == FighterState.WalkBack || f.State == FighterState.Crouch;

        private IEnumerator Case(FighterController att, FighterController def, Entry e, float distance, bool block, Result r)
        {
            var move = e.move;
            bool down = e.down;
            _attacker = att;
            KeepMatchAlive();
            sim.ResetPositions();
            // For a hit the pair is centred on 0, so distance 0.85 puts the attacker at −0.425 and
            // the defender at 0.425. For a block the defender starts against the arena edge with
            // the attacker distance in front of it, and mirrorSide flips both positions and
            // facings.
            float defX = block ? sim.arenaHalfWidth - def.PushRadius : distance * 0.5f;
            int side = mirrorSide ? -1 : 1;
            att.ResetFighter((defX - distance) * side, side);
            def.ResetFighter(defX * side, -side);

            _attCmd = new InputFrame(); _defCmd = new InputFrame();
            _press = 0;
            if (block)
            {
                // The defender holds back to block, adding down for low-level moves.
                _defCmd.x = -1;
                if (move.level == HitLevel.Low) _defCmd.y = -1;
            }
            att.input.scripted = _ => { var f = _attCmd; f.pressed = _press; _press = 0; return f; };
            def.input.scripted = _ => _defCmd;

            // Twelve settling frames pass before contact tracking is reset, so contacts during the
            // reset are ignored.
            for (int i = 0; i < 12; i++) yield return Tick;
            _contact = false;

            // The special's input is down for three frames, down plus back for three, then back
            // alone with the button.
            if (e.x == -2)
            {
                _attCmd = new InputFrame { y = -1 };
                for (int i = 0; i < 3; i++) yield return Tick;
                _attCmd.x = -1;
                for (int i = 0; i < 3; i++) yield return Tick;
                _attCmd.y = 0;
            }
            else _attCmd.x = e.x;
            if (down) _attCmd.y = -1;
            // The button becomes a single-bit mask from its enum value.
            _press = (byte)(1 << (int)e.b);
            int start = sim.Frame;
            int attNeutral = -1, defNeutral = -1;
            bool started = false;
            // The loop gives up 120 frames after the move's total length if neither side settles.
            while (sim.Frame - start < move.TotalFrames + 120)
            {
                yield return Tick;
                // Once the press has been consumed, held down and direction inputs are released.
                if (_press == 0) { if (down) _attCmd.y = 0; if (e.x != 0) _attCmd.x = 0; }
                // Recovery is timed only after the attacker has actually entered the Attack state.
                if (!started) { started = att.State == FighterState.Attack; continue; }
                if (attNeutral < 0 && Neutral(att)) attNeutral = sim.Frame;
                // Defender recovery is only taken after the contact frame, so its neutral state
                // before the hit doesn't count.
                if (_contact && defNeutral < 0 && sim.Frame > _contactFrame && Neutral(def)) defNeutral = sim.Frame;
                if (attNeutral >= 0 && (!_contact || defNeutral >= 0)) break;
                // A knocked-down defender ends the case once the attacker has recovered, leaving
                // advantage unmeasured.
                if ((def.State == FighterState.Knockdown || def.State == FighterState.GetUp) && attNeutral >= 0) break;
            }
            r.contact = _contact;
            r.blocked = _blocked;
            // Advantage is defender recovery minus attacker recovery: if the attacker is neutral
            // at frame 127 and the defender at 130, the result is +3.
            if (_contact && attNeutral >= 0 && defNeutral >= 0) r.advantage = defNeutral - attNeutral;
            att.input.scripted = null;
            def.input.scripted = null;
        }

        void KeepMatchAlive()
        {
            if (match == null) return;
            // Before each case the round timer property is set through reflection to roundSeconds
            // × 60.
            typeof(MatchManager).GetProperty("TimerFrames").SetValue(match, match.roundSeconds * 60);
        }
    }
}
