/*
 * Runs a CPU opponent by installing Next as the fighter's scripted input source, which builds one
 * InputFrame per call. Next first continues any multi-frame command already in progress: the
 * two-button Motion, or SpecialMotion. Next, it may turn a landed normal into a special. It then
 * ticks the cooldowns and runs Perceive, which reacts to incoming projectiles and to the
 * opponent's current attack by blocking, reversing or punishing. When no held direction is left
 * and the decision timer runs out, Decide picks an approach, attack or defensive hold. Queued
 * button presses are sent only on frames when CanAct allows. Every random roll is compared against
 * the current difficulty Profile.
 */
using System;
using UnityEngine;

namespace YesilcamFighters
{
    /// <summary>
    /// Tek oyunculu modda CPU rakip: rakibin durumuna ve mesafeye göre savunma,
    /// ceza ve saldırı girdileri üretir. Zorluk profili dışarıdan verilir.
    /// </summary>
    public class CpuBrain
    {
        // ----- Profil / kaynaklar -----------------------------------------------------
        FighterController _self;
        DeathBlowDirector _deathBlow;
        /// <summary>
        /// A nonzero seed gives a repeatable sequence of decisions. A seed of 0 falls back to the
        /// tick count.
        /// </summary>
        readonly System.Random _rng;

        /// <summary>
        /// reaction and decision are frame counts. The float fields are probabilities in 0..1, each
        /// compared against R(). In Perceive, jumpIn is multiplied by 3 before use.
        /// </summary>
        struct Profile
        {
            public int reaction;
            public int decision;
            public float block;
            public float readLevel;   // mid/low okuma isabetliliği
            public float punish;
            public float aggression;
            public float deathBlow;
            public float jumpIn;
        }

        /// <summary>
        /// Easy and Hard have their own values. Any other enum value gets the middle profile. For
        /// example, Hard's reaction of 5 lets the CPU respond once the opponent's move reaches its
        /// fifth state frame.
        /// </summary>
        static Profile For(CpuDifficulty d)
        {
            switch (d)
            {
                case CpuDifficulty.Easy:
                    return new Profile { reaction = 18, decision = 22, block = 0.2f,
                        readLevel = 0.5f, punish = 0.15f, aggression = 0.28f, deathBlow = 0.35f,
                        jumpIn = 0.04f };
                case CpuDifficulty.Hard:
                    return new Profile { reaction = 5, decision = 7, block = 0.8f,
                        readLevel = 0.92f, punish = 0.85f, aggression = 0.55f, deathBlow = 1.0f,
                        jumpIn = 0.06f };
                default:
                    return new Profile { reaction = 10, decision = 13, block = 0.5f,
                        readLevel = 0.75f, punish = 0.5f, aggression = 0.42f, deathBlow = 0.7f,
                        jumpIn = 0.05f };
            }
        }

        /// <summary>
        /// SetDifficulty replaces this whole profile, so the difficulty can change in the middle of
        /// a fight.
        /// </summary>
        Profile _p;

        // ----- Durum -------------------------------------------------------------------
        int _holdX, _holdY, _holdFrames;  // basılı tutulan yön
        /// <summary>
        /// Holds one bit (1 &lt;&lt; button), set by Press and cleared in Next once it has been
        /// sent.
        /// </summary>
        byte _press;                      // bu fiskte basılacak düğme maskesi
        bool _pressDown;
        /// <summary>
        /// Decremented once per Next call, but only on calls that don't return early for a motion
        /// in progress.
        /// </summary>
        int _cooldown;                    // iki saldırı arasındaki bekleme
        int _decisionTimer;

        // Komut hareketleri (aşağı, aşağı-yan, yan + düğme) birkaç kareye yayılarak girilir.
        int _motionStep = -1;
        /// <summary>
        /// -1 means no special is being entered. Otherwise it counts steps 0..6 of SpecialMotion.
        /// _specialDir is the x sent on the sideways steps.
        /// </summary>
        int _specialStep = -1;
        int _specialDir;
        byte _specialButton;
        int _specialCooldown;
        /// <summary>
        /// Stores the opponent's StateFrame at the last combo check, so the roll runs at most once
        /// for that frame value.
        /// </summary>
        int _comboTried = -1;
        int _dropKickCooldown;

        // Rakibin yeni saldırısı: hareket değiştiyse ya da durum karesi geri sardıysa
        // yeni saldırı sayılır ve tehdit/ceza kararları sıfırlanır.
        MoveData _seenMove;
        bool _decidedThreat;
        bool _decidedPunish;
        /// <summary>
        /// If the opponent's StateFrame drops below this value, the same MoveData has restarted and
        /// is treated as a new attack.
        /// </summary>
        int _seenMoveFrame = -1;

        public CpuBrain(FighterController self, DeathBlowDirector deathBlow, CpuDifficulty difficulty, int seed = 0)
        {
            _self = self;
            _deathBlow = deathBlow;
            _rng = new System.Random(seed != 0 ? seed : Environment.TickCount);
            SetDifficulty(difficulty);
        }

        public void SetDifficulty(CpuDifficulty d) => _p = For(d);

        /// <summary>
        /// Overwrites any scripted delegate already on the input, so only one brain drives a
        /// fighter at a time.
        /// </summary>
        public void Attach() => _self.input.scripted = Next;

        public void Detach()
        {
            if (_self.input != null) _self.input.scripted = null;
        }

        /// <summary>
        /// Returns a value in [0, 1). RI's max is exclusive, so RI(0, 7) yields 0..6.
        /// </summary>
        float R() => (float)_rng.NextDouble();
        int RI(int min, int max) => _rng.Next(min, max);

        /// <summary>Her karede CPU'nun girdisini üretir.</summary>
        InputFrame Next(int facing)
        {
            InputFrame f = default;
            var opp = _self.opponent;
            // With no opponent, the CPU sends neutral input and touches no state.
            if (opp == null) return f;
            // Only horizontal distance is used. Height differences are ignored by every range
            // check.
            float dist = Mathf.Abs(opp.transform.position.x - _self.transform.position.x);

            // Devam eden girdiler önceliklidir: kısayol komutları birkaç kareye yayıldığı için
            // her karede yeniden karar verilirse oyuncu başladıklarını tamamlayamaz.
            if (_motionStep >= 0) return Motion();
            // These early returns keep a command going frame after frame, and they also skip the
            // cooldown ticks below.
            if (_specialStep >= 0) return SpecialMotion();

            // --- Tek vuruş isabet ettiyse özel tekniğe bağlamayı dene ---
            if (_self.State == FighterState.Attack && _self.CurrentMove != null
                && _self.CurrentMove.fx == SpecialFx.None
                && !_self.CurrentMove.knockdown
                && opp.State == FighterState.Hitstun && opp.ComboTaken == 1
                && _comboTried != opp.StateFrame
                && _self.config != null && _self.config.specialBurst != null
                && dist < 1.3f)
            {
                // Recorded before the roll, so a failed roll isn't retried on the same stun frame.
                _comboTried = opp.StateFrame;
                // Only within the first 3 stun frames (0..2). On Hard, 0.85 × 0.6 gives a 51%
                // chance of linking.
                if (opp.StateFrame <= 2 && R() < _p.punish * 0.6f)
                {
                    StartSpecial(dir: -1);
                    return SpecialMotion();
                }
            }

            // All three cooldowns count frames of Next, not seconds.
            if (_cooldown > 0) _cooldown--;
            if (_specialCooldown > 0) _specialCooldown--;
            if (_dropKickCooldown > 0) _dropKickCooldown--;

            // Perceive may replace the current hold or clear the queued press before they are
            // applied below.
            Perceive(opp, dist);

            // While a hold runs, the decision timer is frozen, so Decide never interrupts a hold.
            if (_holdFrames > 0)
            {
                _holdFrames--;
                f.x = _holdX; f.y = _holdY;
            }
            else if (--_decisionTimer <= 0)
            {
                // On the default profile (decision = 13), the next decision comes 13 + RI(0, 7)
                // frames later, that is 13..19 frames.
                _decisionTimer = _p.decision + RI(0, _p.decision / 2 + 1);
                Decide(opp, dist);
                // Applies the first frame of a hold chosen by Decide right away, so that frame
                // isn't lost.
                if (_holdFrames > 0) { _holdFrames--; f.x = _holdX; f.y = _holdY; }
            }

            // A queued press waits across frames until CanAct is true. It then overrides the held
            // x with _pressX and forces down for crouching attacks.
            if (_press != 0 && CanAct())
            {
                f.pressed = _press;
                f.x = _pressX;
                if (_pressDown) f.y = -1;
                _press = 0; _pressDown = false;
            }
            return f;
        }

        bool CanAct()
        {
            var s = _self.State;
            // Hitstun and Blockstun do not count, so a press queued while stunned waits for them
            // to end.
            return s == FighterState.Idle || s == FighterState.WalkForward
                || s == FighterState.WalkBack || s == FighterState.Crouch
                || s == FighterState.Landing;
        }

        void Hold(int x, int y, int frames)
        {
            // Replaces any earlier hold. Only one direction can be held at a time.
            _holdX = x; _holdY = y; _holdFrames = frames;
        }

        void Press(FButton b, bool down, int x = 0)
        {
            // Stores a single-button mask. Calling Press again before the press is sent discards
            // the earlier button.
            _press = (byte)(1 << (int)b);
            _pressDown = down;
            // Çömelik saldırılarda yön girilmez.
            _pressX = down ? 0 : x;
            // İleri + ağır tekme (drop kick) tekrar kullanılmadan önce bir süre bekler.
            if (b == FButton.HeavyKick && !down && x > 0)
                _dropKickCooldown = 150 + RI(0, 120);
            // Sets a gap of 14..29 frames before Decide's attack branches can fire again. Clearing
            // the hold lets the press take effect without a stale direction.
            _cooldown = 14 + RI(0, 16);
            _holdFrames = 0;
        }

        /// <summary>
        /// Written only by Press and read only in Next when the press is sent.
        /// </summary>
        int _pressX;

        // ----- Algı: rakibin geldiği saldırıya cevabı -----------------------------------
        void Perceive(FighterController opp, float dist)
        {
            // Yaklaşan mermiye tepki: blokla, üstünden atla ya da bekle.
            var sim = _self.sim;
            // Reacts only to a projectile closer than 2.2 units, and only when no hold or special
            // is already running.
            if (sim != null && sim.IncomingProjectile(_self, out float incoming)
                && incoming < 2.2f && _holdFrames <= 0 && CanAct() && _specialStep < 0)
            {
                float choice = R();
                // On the default profile (block 0.5, jumpIn 0.05), rolls below 0.5 block, rolls
                // below 0.65 jump over, and the rest stay neutral.
                if (choice < _p.block)
                    Hold(-1, 0, 20);                           // blok (geri tut)
                else if (choice < _p.block + _p.jumpIn * 3f)
                    Hold(1, 1, 40);                            // zıpla-geç
                else
                    Hold(0, 0, 10);                            // nötr kal
                // Drops any queued attack so the CPU doesn't press a button in front of the
                // projectile.
                _press = 0;
            }

            if (opp.State != FighterState.Attack || opp.CurrentMove == null)
            {
                // Clearing this makes the opponent's next attack count as new, even when it uses
                // the same MoveData.
                _seenMove = null;
                return;
            }

            MoveData mv = opp.CurrentMove;
            // A new attack resets both one-shot decisions, so the threat reaction and the punish
            // each happen once per attack.
            if (mv != _seenMove || opp.StateFrame < _seenMoveFrame)
            {
                _seenMove = mv;
                _decidedThreat = false;
                _decidedPunish = false;
            }
            _seenMoveFrame = opp.StateFrame;

            // Reacts only after the profile's reaction delay, while the move is still in startup
            // or active frames, and within 3 units.
            if (!_decidedThreat && opp.StateFrame >= _p.reaction && opp.StateFrame < mv.startup + mv.active && dist < 3f)
            {
                _decidedThreat = true;
                var burst = _self.config != null ? _self.config.specialBurst : null;

                // Özel teknik — dokunulmazlık kareleriyle saldırının içinden geçebiliyorsa.
                if (burst != null && !mv.projectile && dist < 1.4f && _specialCooldown == 0
                    && opp.StateFrame + burst.startup < mv.startup + burst.invulnerableFrames
                    && R() < _p.punish * 0.3f)
                {
                    StartSpecial(dir: -1);
                }
                else if (R() < _p.block)
                {
                    bool low = mv.level == HitLevel.Low;
                    // With readLevel 0.75, a quarter of blocks guard the wrong height.
                    if (R() > _p.readLevel) low = !low;  // zayıf okuyucu yanlış taraf seçer
                    // The block lasts until the attack's active frames end, plus 6 frames. For
                    // startup 8, active 3, seen at frame 6, that is 8 + 3 − 6 + 6 = 11 frames.
                    int dur = mv.startup + mv.active - opp.StateFrame + 6;
                    Hold(-1, low ? -1 : 0, dur);
                    _press = 0;
                }
            }

            // Saldırı sona erdi, rakip iyileşmede → punish penceresi
            if (!_decidedPunish && opp.StateFrame >= mv.startup + mv.active)
            {
                _decidedPunish = true;
                // Punishes only if at least 10 frames of the move remain, and only once per
                // attack.
                if (mv.TotalFrames - opp.StateFrame >= 10 && R() < _p.punish)
                {
                    var pick = PickAttack(dist, punish: true);
                    if (pick.HasValue) { _holdFrames = 0; Press(pick.Value.b, pick.Value.down, pick.Value.x); }
                }
            }
        }

        // ----- Karar: yönelip saldırı / saldırı / savunma düzeni ------------------------
        void Decide(FighterController opp, float dist)
        {
            // Ölüm vuruşu kullanılabiliyorsa önce onu dene.
            if (_deathBlow != null && _deathBlow.IsAvailableFor(_self)
                && dist <= 2.6f && R() < _p.deathBlow && CanAct())
            {
                // Only arms the motion. Next plays it out over the following 7 calls.
                _motionStep = 0;
                return;
            }

            // Rakip yerdeyse uygun mesafeye geç
            if (opp.State == FighterState.Knockdown || opp.State == FighterState.GetUp || opp.State == FighterState.KO)
            {
                // Keeps the distance between 1.3 and 2 units while the opponent is down, and never
                // attacks then.
                if (dist > 2f) Hold(1, 0, 8);
                else if (dist < 1.3f) Hold(-1, 0, 8);
                return;
            }

            float r = R();

            var cfg = _self.config;

            // On the default profile, the super chance is 0.35 + 0.42 × 0.3 = 0.476. A melee super
            // also requires dist < 1.6.
            if (_self.SuperReady && cfg != null && CanAct() && _cooldown == 0 && r < 0.35f + _p.aggression * 0.3f)
            {
                bool canFire = !cfg.superMove.projectile || (_self.sim == null || _self.sim.CanFireProjectile(_self));
                if (canFire && (cfg.superMove.projectile || dist < 1.6f))
                {
                    // The super is entered as a forward special on the heavy kick button.
                    StartSpecial(dir: 1, heavy: true, kick: true);
                    return;
                }
            }

            // Uzaktaysa mermi at.
            if (dist > 2.3f && cfg != null && cfg.specialProjectile != null
                && _specialCooldown == 0 && _cooldown == 0 && CanAct()
                && (_self.sim == null || _self.sim.CanFireProjectile(_self))
                && r < _p.aggression * 0.6f)
            {
                // Yarı yarıya ağır ya da hafif yumrukla.
                StartSpecial(dir: 1, heavy: R() < 0.5f);
                return;
            }
            // Rerolled so the range bands below don't depend on the roll already used for the
            // super and projectile checks.
            r = R();

            // Yaklaşma
            if (dist > 2.7f)
            {
                // 75% walk in, then a jumpIn-sized band to jump, and the rest wait in place.
                if (r < 0.75f) Hold(1, 0, RI(10, 26));                 // walk forward
                else if (r < 0.75f + _p.jumpIn) Hold(1, 1, 40);        // jump forward
                else Hold(0, 0, RI(6, 14));
                return;
            }

            // Orta mesafe mücadele
            if (dist > 1.9f)
            {
                // Mid range: the drop kick needs both cooldowns at 0, and then fires with
                // probability aggression × 0.25.
                if (_cooldown == 0 && _dropKickCooldown == 0 && r < _p.aggression * 0.25f)
                    Press(FButton.HeavyKick, false, 1);  // drop kick
                else if (r < 0.8f) Hold(1, 0, RI(10, 22));
                else if (r < 0.85f) Hold(-1, 0, RI(8, 18));  // geri çekil
                else Hold(0, 0, RI(4, 10));
                return;
            }

            // Yakın mesafe
            if (_cooldown == 0 && r < _p.aggression)
            {
                // If PickAttack finds nothing in range, control falls through to the defensive
                // bands below.
                var pick = PickAttack(dist, punish: false);
                if (pick.HasValue) { Press(pick.Value.b, pick.Value.down, pick.Value.x); return; }
            }

            r = R();
            // Bands: 35% stand block, 15% crouch block, 15% short back-off, a jumpIn chance of
            // neutral jump, and the rest step forward.
            if (r < 0.35f) Hold(-1, 0, RI(10, 24));                    // block (holding back)
            else if (r < 0.5f) Hold(-1, -1, RI(10, 20));               // crouch block
            else if (r < 0.65f) Hold(-1, 0, RI(6, 12));
            else if (r < 0.65f + _p.jumpIn) Hold(0, 1, 40);            // neutral jump evasion
            else Hold(1, 0, RI(4, 10));                                // mix-up
        }

        struct Pick { public FButton b; public bool down; public int x; }

        /// <summary>Mesafeye uyan saldırılar arasından ağırlıklı rastgele seçim yapar.</summary>
        Pick? PickAttack(float dist, bool punish)
        {
            // {düğme, aşağı, maks. mesafe, ağırlık, x}
            var table = new (FButton b, bool down, float range, float w, int x)[]
            {
                (FButton.LightPunch, false, 1.15f, punish ? 3f : 2f, 0),
                (FButton.HeavyPunch, false, 1.33f, punish ? 3f : 1.5f, 0),
                (FButton.LightKick,  false, 1.55f, 1.5f, 0),
                (FButton.HeavyPunch, true,  1.75f, 1f, 0),   // crouch heavy
                (FButton.LightKick,  true,  1.55f, punish ? 0.3f : 1.2f, 0),
                (FButton.HeavyKick,  true,  1.65f, punish ? 1.5f : 0.8f, 0),  // 2H
                (FButton.HeavyKick,  false, 2f,    punish ? 0.6f : 0.5f, 0),  // swing kick
                (FButton.HeavyPunch, false, 1.75f, punish ? 1f : 0.8f, 1),    // ileri + ağır yumruk
                (FButton.HeavyKick, false, 2.45f, punish ? 0.6f : 0.4f, 1),   // drop kick
                (FButton.LightKick,  false, 1.0f, 0.8f, -1),
                (FButton.HeavyPunch, false, 1.2f, punish ? 1.2f : 0.6f, -1),
            };

            // Weights are summed only over rows that pass Usable, so rows out of range never get
            // picked.
            float sum = 0;
            bool dkOk = _dropKickCooldown == 0;
            // A row is usable when dist is within its range. The forward heavy kick (drop kick) is
            // also refused under 0.9 units or while its cooldown runs.
            bool Usable(FButton b, bool down, float range, int x)
                => dist <= range && !(b == FButton.HeavyKick && !down && x > 0
                    && (dist < 0.9f || !dkOk));
            foreach (var (b, down, range, w, x) in table) if (Usable(b, down, range, x)) sum += w;
            // Past 2.45 units, no row is in range, so this returns null.
            if (sum <= 0) return null;

            // At dist 1.1 and not punishing, the usable weights sum to 10.3. A pick of 3.0 passes
            // light punch (3.0 − 2 = 1.0), then reaches heavy punch (1.0 − 1.5 < 0).
            float pick = R() * sum;
            foreach (var (b, down, range, w, x) in table)
            {
                if (!Usable(b, down, range, x)) continue;
                pick -= w;
                if (pick <= 0) return new Pick { b = b, down = down, x = x };
            }
            // Reached only if float rounding leaves pick just above zero after the last row.
            return null;
        }

        void StartSpecial(int dir, bool heavy = false, bool kick = false)
        {
            _specialStep = 0;
            _specialDir = dir;
            // Kick takes priority and picks heavy kick. Otherwise heavy picks heavy punch, and the
            // default is light punch.
            _specialButton = (byte)(1 << (kick ? (int)FButton.HeavyKick : heavy ? (int)FButton.HeavyPunch : (int)FButton.LightPunch));
            // Blocks new specials for 120..239 frames of Next.
            _specialCooldown = 120 + RI(0, 120);
            _holdFrames = 0;
            _press = 0;
        }

        // ----- Komut girişi: birkaç kare boyunca sırayla ---------------------------------
        InputFrame SpecialMotion()
        {
            InputFrame f = default;
            // Steps 0–2 send down, steps 3–5 send down plus direction, and step 6 sends direction
            // plus the button. That is seven frames in all, after which the step resets to -1 and
            // a 20-frame cooldown starts.
            if (_specialStep < 3) f.y = -1;
            else if (_specialStep < 6) { f.y = -1; f.x = _specialDir; }
            else { f.x = _specialDir; f.pressed = _specialButton; }
            _specialStep = _specialStep >= 6 ? -1 : _specialStep + 1;
            if (_specialStep < 0) _cooldown = 20;
            return f;
        }

        InputFrame Motion()
        {
            InputFrame f = default;
            // Same seven-step shape as SpecialMotion, but always forward, with heavy punch and
            // heavy kick pressed together on the last step and a 30-frame cooldown afterwards.
            if (_motionStep < 3) f.y = -1;
            else if (_motionStep < 6) { f.y = -1; f.x = 1; }
            else { f.x = 1; f.pressed = (byte)(1 << (int)FButton.HeavyPunch | 1 << (int)FButton.HeavyKick); }
            _motionStep = _motionStep >= 6 ? -1 : _motionStep + 1;
            if (_motionStep < 0) _cooldown = 30;
            return f;
        }
    }
}
