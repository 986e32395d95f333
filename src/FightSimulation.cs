/*
 * Runs a frame-counted fight loop in FixedUpdate. While hitstop counts down, both animators stay
 * frozen and nothing else advances; otherwise each fighter ticks, bodies are separated and clamped
 * to the arena, melee and projectile contacts are resolved, and each fighter post-ticks. Contacts
 * from both fighters are tested before either is applied, so hits on the same frame both land.
 * Apply is the shared path that turns any contact into a hit or block, meter gain, chip, wall
 * pushback, effects and a hitstop length, and the longest hitstop of the frame wins. Projectiles
 * live in a private list that fighters fill through SpawnProjectile and that is moved, clashed and
 * expired each simulated frame.
 */
using System;
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;

namespace YesilcamFighters
{
    /// <summary>
    /// The deterministic fight simulation. It resolves two authored combatants on a
    /// cinematic fighting-game stage without relying on physics contacts.
    /// </summary>
    [DefaultExecutionOrder(-50)]
    public class FightSimulation : MonoBehaviour
    {
        public FighterController fighter1;   // left starting side
        public FighterController fighter2;   // right starting side
        public FightCameraRig cameraRig;
        [Tooltip("Arena yarı genişliği (m). Dövüşçünün merkezi bu sınırdan dışarı çıkamaz (itişme yarıçapı düşülür).")]
        public float arenaHalfWidth = 7.25f;

        [Tooltip("DEBUG: aktif karede ıskalayan saldırıların mesafesini konsola yazar.")]
        public bool logWhiffs;

        public HitEffects hitEffects;
        public CinemachineImpulseSource impulse;
        public DeathBlowDirector deathBlow;

        /// <summary>
        /// Counts simulated frames since the last ResetPositions; it does not advance during
        /// hitstop or pause.
        /// </summary>
        public int Frame { get; private set; }
        /// <summary>
        /// Frames left in the current freeze. Every writer takes the maximum of the pending and the
        /// new value, so a shorter stop never cuts a longer one short.
        /// </summary>
        public int HitstopRemaining { get; private set; }

        public float startSeparation = 2.2f;
        /// <summary>
        /// Falls back to 8 m when no camera rig is assigned.
        /// </summary>
        public float MaxSeparation => cameraRig != null ? cameraRig.MaxFighterSeparation : 8f;
        /// <summary>
        /// When false, Update ignores the F5 reset key.
        /// </summary>
        [NonSerialized] public bool debugResetEnabled = true;

        /// <summary>
        /// Arguments are attacker, defender, move and whether it was blocked; raised once per
        /// applied contact, melee or projectile.
        /// </summary>
        public event Action<FighterController, FighterController, MoveData, bool> OnContact;
        public event Action<FighterController, MoveData>  OnSpecial;
        public event Action<FighterController, MoveData>  OnSuper;
        /// <summary>
        /// While set, FixedUpdate does nothing except clear any live projectiles.
        /// </summary>
        [NonSerialized] public bool paused;

        /// <summary>Süper için ekran kararması + kısa donma.</summary>
        public const int SuperFlashFrames = 42; // süper donma
        /// <summary>
        /// Reuses the hitstop counter to freeze for at least 42 frames (0.7 s at 60 simulated
        /// frames per second), so FixedUpdate's countdown also ends this freeze and unfreezes both
        /// animators.
        /// </summary>
        public void SuperFlash(FighterController f, MoveData m)
        {
            HitstopRemaining = Mathf.Max(HitstopRemaining, SuperFlashFrames);
            SetFrozen(true);
            SuperDarken.Flash(1.05f);
            OnSuper?.Invoke(f, m);
        }

        /// <summary>
        /// Decremented once per simulated frame, so hitstop frames do not use up a projectile's
        /// range.
        /// </summary>
        const int ProjectileLife = 4 * 60;                    // saniyede 60 çekimle 4 saniye menzil

        [NonSerialized] public bool swapSides;               // aktif round'da oyuncu sağdaysa doğru başlangıç

        /// <summary>
        /// Moves only along x at the constant speed vx; z is forced to 0 at spawn and y never
        /// changes afterwards.
        /// </summary>
        class Projectile
        {
            public FighterController owner;
            public MoveData move;
            public Vector3 pos;
            public float vx;
            public int   life;
            public SpecialFxVisual fx;
        }
        /// <summary>
        /// Holds at most one entry per owner, because SpawnProjectile checks CanFireProjectile
        /// first.
        /// </summary>
        readonly List<Projectile> _projectiles = new List<Projectile>();

        /// <summary>
        /// A default Contact has happened set to false, which is what TestHit returns for every
        /// miss.
        /// </summary>
        struct Contact
        {
            public bool happened;
            public bool blocked;
            public FighterController attacker;
            public FighterController defender;
            public MoveData move;
            public Vector3 point;
        }

        void Start()
        {
            // Her iki dövüşçü de birbirini biliyor.
            fighter1.opponent = fighter2; fighter1.sim = this;
            fighter2.opponent = fighter1; fighter2.sim = this;

            // Puts both fighters on their start marks after the opponent links are set, and clears
            // freeze, frame count and projectiles.
            ResetPositions();
        }

        /// <summary>Round’daki sol/sağ taraf (oyuncu-ayrımı varsa oyuncunun).</summary>
        public FighterController LeftFighter  => swapSides ? fighter2 : fighter1;
        public FighterController RightFighter => swapSides ? fighter1 : fighter2;

        public void ResetPositions()
        {
            // With startSeparation 2.2, the left fighter starts at x = -1.1 facing +1 and the
            // right fighter at +1.1 facing -1.
            LeftFighter.ResetFighter(-startSeparation * 0.5f, +1);
            RightFighter.ResetFighter(+startSeparation * 0.5f, -1);
            // Unfreezing here keeps the animators from staying stuck if a reset lands in the
            // middle of hitstop.
            SetFrozen(false);
            HitstopRemaining = 0;
            Frame = 0;
            ClearProjectiles();
        }

        /// <summary>Debug: F5 ile pozisyonları sıfırlar.</summary>
        void Update()
        {
            if (!debugResetEnabled) return;
            // Keyboard.current is null when no keyboard is present, so it is checked before
            // reading F5.
            if (UnityEngine.InputSystem.Keyboard.current != null &&
                UnityEngine.InputSystem.Keyboard.current.f5Key.wasPressedThisFrame)
                ResetPositions();
        }

        void FixedUpdate()
        {
            if (paused) { if (_projectiles.Count > 0) ClearProjectiles(); return; }
            if (HitstopRemaining > 0)
            {
                // The frame that brings the counter to zero still skips the simulation; ticking
                // resumes on the next fixed step.
                HitstopRemaining--;
                if (HitstopRemaining == 0)
                    SetFrozen(false);
                return;
            }

            float dt = Time.fixedDeltaTime;
            Frame++;

            fighter1.Tick(dt);
            fighter2.Tick(dt);
            // Push runs after both ticks so it corrects the positions they just produced, and
            // before CheckHits so hit tests see separated bodies.
            ResolvePush();
            CheckHits();

            // PostTick runs after hits are applied, so it sees this frame's hit or block results.
            fighter1.PostTick();
            fighter2.PostTick();
        }

        // --- Hit and Block Resolution -----------------------------------

        void CheckHits()
        {
            // Mutual hits: when two attacks overlap on the same frame, both
            // fighters take their results (chip / KO together) instead of order privilege.
            Contact h1 = TestHit(fighter1, fighter2);
            // Both tests finish before any Apply, so the second test is not affected by state
            // changes from the first hit.
            Contact h2 = TestHit(fighter2, fighter1);
            int stop = 0;
            if (h1.happened) stop = Mathf.Max(stop, Apply(h1));
            if (h2.happened) stop = Mathf.Max(stop, Apply(h2));

            // Projectiles: hits, clashes and range expiry.
            stop = Mathf.Max(stop, TickProjectiles(Time.fixedDeltaTime));

            // One freeze covers every contact this frame: a 10-frame hit and a 6-frame block
            // landing together freeze for 10 frames.
            if (stop > 0)
            {
                HitstopRemaining = Mathf.Max(HitstopRemaining, stop);
                SetFrozen(true);
            }
        }

        Contact TestHit(FighterController att, FighterController def)
        {
            Contact none = default;

            // Debug: saldırı karelerini konsola yazar.
            if (logWhiffs && att.State == FighterState.Attack && att.anim && att.anim.animator)
            {
                // The offset is multiplied by Facing so that reach reads positive toward the front
                // for either side.
                Vector3 off = att.HitboxCenter - att.transform.position;
                Debug.Log($"[Atk] {att.name} {att.CurrentMove.displayName} kare {att.StateFrame}{(att.HitboxActive ? " AKTİF" : "") } " +
                          $"uzanma={off.x * att.Facing:F2} yükseklik={off.y:F2} " +
                          $"mesafe={Mathf.Abs(def.transform.position.x - att.transform.position.x):F2}");
            }
            if (!att.HitboxActive || def.hurtboxes == null) return none;
            MoveData move = att.CurrentMove;
            // Low posture dodges high attacks outright, before any overlap test.
            if (move.level == HitLevel.High && def.IsLowPosture) return none;  // high attacks pass over crouching defenders

            Vector3 contact;
            HurtZone zone;
            // Overlaps is given the segment from HitboxStart to HitboxCenter and the move's
            // radius, and returns the contact point; the hurt zone is not used further here.
            if (!def.hurtboxes.Overlaps(att.HitboxStart, att.HitboxCenter,
                                        move.hitboxRadius, out contact, out zone))
            {
                // Debug: ıskalayan saldırıları konsola döker (ayar için)
                if (logWhiffs)
                    Debug.Log($"[Whiff] {att.name} {move.displayName} kare {att.StateFrame}: " +
                              $"hitbox {att.HitboxCenter:F2}, en yakın hurtbox'a {def.hurtboxes.Distance(att.HitboxStart, att.HitboxCenter, move.hitboxRadius):F2} m");
                return none;
            }

            // Blocking is decided at test time from the defender's current state and the move's
            // level.
            return new Contact
            {
                happened = true,
                attacker = att,
                defender = def,
                move = move,
                point    = contact,
                blocked  = def.CanBlock(move.level)
            };
        }

        /// <summary>
        /// Projectile contacts pass projectile = true, which skips the attacker's OnAttackConnected
        /// and the wall pushback.
        /// </summary>
        int Apply(Contact c, bool projectile = false)
        {
            if (!projectile)
                c.attacker.OnAttackConnected();

            if (c.blocked)
                c.defender.ApplyBlock(c.move, c.attacker);
            else
                c.defender.ApplyHit(c.move, c.attacker);

            // Süper barını besler (süper hamleler hariç).
            if (!c.move.super)
            {
                float dmg = c.move.damage;
                // With damage 10, a hit gives the attacker 7 and the defender 4.5 meter; a block
                // gives 3.5 and 2.5.
                c.attacker.AddMeter(c.blocked ? dmg * 0.35f : dmg * 0.7f);
                c.defender.AddMeter(c.blocked ? dmg * 0.25f : dmg * 0.45f);
            }

            // Bloklanan özel hareketler yüzde 15 blok hasarı verir; bu hasar öldürmez.
            if (c.blocked && c.move.fx != SpecialFx.None)
                c.defender.SetHealth(Mathf.Max(1f, c.defender.Health - c.move.damage * 0.15f));

            // Savunan duvara dayalıysa saldıran geri itilir.
            float wallX = arenaHalfWidth - c.defender.PushRadius;
            // The wall test allows 0.05 m of slack. With arenaHalfWidth 7.25 and PushRadius 0.4,
            // any defender at |x| >= 6.80 counts as cornered.
            if (!projectile && Mathf.Abs(c.defender.transform.position.x) >= wallX - 0.05f)
                c.attacker.StartPushback(c.blocked ? c.move.pushbackOnBlock : c.move.pushbackOnHit, -c.attacker.Facing, 10);

            // Asks for the heavy effect when the move shakes or knocks down, even on block.
            if (hitEffects) hitEffects.Spawn(c.point, c.blocked, c.move.shake > 0f || c.move.knockdown);
            // The camera impulse fires only on unblocked hits with positive shake.
            if (impulse && !c.blocked && c.move.shake > 0f)
                impulse.GenerateImpulseWithForce(c.move.shake);

            // Raised after ApplyHit or ApplyBlock and the meter changes have run.
            OnContact?.Invoke(c.attacker, c.defender, c.move, c.blocked);

            // A block freezes two frames less than a hit but never below 1: hitstop 8 gives 6 on
            // block, and hitstop 2 gives 1.
            int stop = c.blocked ? Mathf.Max(1, c.move.hitstop - 2) : c.move.hitstop;
            // An unblocked hit that leaves the defender defeated adds 12 frames, so a KO from a
            // move with hitstop 8 freezes for 20 frames.
            if (!c.blocked && c.defender.IsDefeated) stop += 12;
            return stop;
        }

        /// <summary>
        /// Only freezes the animators; the simulation itself is held by FixedUpdate returning early
        /// while HitstopRemaining is positive.
        /// </summary>
        void SetFrozen(bool frozen)
        {
            if (fighter1 && fighter1.anim) fighter1.anim.SetFrozen(frozen);
            if (fighter2 && fighter2.anim) fighter2.anim.SetFrozen(frozen);
        }

        /// <summary>Dövüşçü itişi: dövüşçüler arena sınırı dışına çıkamaz, dövüşçü dövüşçüyü iter.</summary>
        void ResolvePush()
        {
            Transform t1 = fighter1.transform, t2 = fighter2.transform;
            Vector3 p1 = t1.position;
            Vector3 p2 = t2.position;
            float r1 = fighter1.PushRadius;
            float r2 = fighter2.PushRadius;
            // During a knockdown or KO, both overlap corrections are skipped, so bodies may
            // overlap; the wall clamp still applies.
            bool active = fighter1.State != FighterState.Knockdown && fighter2.State != FighterState.Knockdown
                       && fighter1.State != FighterState.KO && fighter2.State != FighterState.KO;

            // Gövdenin bakış yönündeki öne kayması.
            float lead1 = fighter1.BodyLead * fighter1.Facing;
            // Pushboxes are centred at position plus lead, so gap is measured between these
            // shifted centres.
            float lead2 = fighter2.BodyLead * fighter2.Facing;

            // 1) Body collision: pushboxes offset by the body lead.
            float gap = (p2.x + lead2) - (p1.x + lead1);
            float need = r1 + r2;
            if (active && Mathf.Abs(gap) < need)
            {
                float dir = Mathf.Abs(gap) > 0.0001f ? Mathf.Sign(gap) : fighter1.Facing; // ikisi aynı: karşı yönlerine it
                // Each fighter moves half the overlap: radii 0.4 each and a gap of 0.5 give a push
                // of 0.3, 0.15 apiece.
                float push = need - Mathf.Abs(gap);
                p1.x -= dir * push * 0.5f;
                p2.x += dir * push * 0.5f;
            }

            // 2) Arena snap — each fighter's body cylinder stays inside the walls.
            float max1 = arenaHalfWidth - r1;
            float max2 = arenaHalfWidth - r2;
            // Clamping can undo part of the push when a fighter is against a wall, which step 3
            // handles.
            p1.x = Mathf.Clamp(p1.x, -max1, max1);
            p2.x = Mathf.Clamp(p2.x, -max2, max2);

            // 3) Still overlapping after the wall clamp: the fighter at the wall stays,
            //    the other one is placed just outside the pushbox.
            gap = (p2.x + lead2) - (p1.x + lead1);
            if (active && Mathf.Abs(gap) < need)
            {
                float dir = Mathf.Abs(gap) > 0.0001f ? Mathf.Sign(gap) : fighter1.Facing;
                bool p1Wall = Mathf.Abs(p1.x) >= max1 - 0.0001f;
                // Solves gap == dir * need for the fighter away from the wall, so the two pushbox
                // edges just touch.
                if (p1Wall) p2.x = (p1.x + lead1) - lead2 + dir * need;
                else        p1.x = (p2.x + lead2) - lead1 - dir * need;
                // Clamps again so the moved fighter also stays inside the walls.
                p1.x = Mathf.Clamp(p1.x, -max1, max1);
                p2.x = Mathf.Clamp(p2.x, -max2, max2);
            }

            // Positions are written back once, after all three steps.
            t1.position = p1;
            t2.position = p2;
        }

        // --- Projectiles -------------------------------------------------

        /// <summary>Dövüşçünün alanda aktif bir topu yoksa true.</summary>
        public bool CanFireProjectile(FighterController f)
        {
            // A linear scan is enough because the list holds at most one projectile per fighter.
            foreach (var p in _projectiles)
                if (p.owner == f) return false;
            return true;
        }

        public void SpawnProjectile(FighterController f, MoveData m, bool heavy)
        {
            if (!CanFireProjectile(f)) return;                  // en fazla bir aktif top
            // Fallback origin 0.75 m ahead and 1.2 m up, used when no animator or hand bones are
            // found.
            Vector3 o = f.transform.position + new Vector3(f.Facing * 0.75f, 1.2f, 0f);
            // Öndeki bilekten çık; yükseklik sabit bir bantta kalsın.
            Animator a = f.anim != null ? f.anim.animator : null;
            if (a != null)
            {
                Transform ha = a.GetBoneTransform(HumanBodyBones.LeftHand);
                Transform hb = a.GetBoneTransform(HumanBodyBones.RightHand);
                if (ha != null && hb != null)
                {
                    // Picks the hand further along the facing direction, which is the front wrist
                    // for either facing.
                    Vector3 wrist = (ha.position.x - hb.position.x) * f.Facing > 0 ? ha.position : hb.position;
                    o.x = wrist.x + f.Facing * 0.25f;
                    // A wrist at y 1.4 gives an origin at 1.25; a wrist at 0.8 gives 0.95.
                    o.y = Mathf.Clamp(wrist.y, 0.95f, 1.25f);
                }
            }
            o.z = 0f;
            // The heavy version travels 1.45 times faster, and vx takes its sign from Facing.
            var p = new Projectile
            {
                owner = f,
                move = m,
                pos  = o,
                life = ProjectileLife,
                vx = m.projectileSpeed * (heavy ? 1.45f : 1f) * f.Facing
            };
            // The visual is created at the final origin, and TickProjectiles moves it to the
            // projectile's position each frame.
            p.fx = SpecialFxVisual.CreateProjectile(m.fx, o, f.Facing, m.projectileRadius);
            _projectiles.Add(p);
            OnSpecial?.Invoke(f, m);
        }

        /// <summary>Shoryuken: nearby burst follows the fighter's chest.</summary>
        public void SpawnBurst(FighterController f, MoveData m)
        {
            Animator a = f.anim != null ? f.anim.animator : null;
            Transform chest = a != null ? a.GetBoneTransform(HumanBodyBones.Chest) : null;
            // Attaches to the chest bone when found, else to the fighter root. Lifetime in seconds
            // is active frames plus 10, or plus 30 for supers, over 60: active 6 gives 16/60 ≈
            // 0.27 s.
            SpecialFxVisual.CreateBurst(m.fx, chest != null ? chest : f.transform, m.hitboxRadius,
                                        (m.active + (m.super ? 30 : 10)) / 60f);
            OnSpecial?.Invoke(f, m);
        }

        /// <summary>Hedefe yaklaşan bir rakip topu varsa true; distance en yakın olanın uzaklığına set edilir.</summary>
        public bool IncomingProjectile(FighterController target, out float distance)
        {
            // Distance starts at float.MaxValue and stays there when nothing approaches, which
            // makes the result false.
            distance = float.MaxValue;
            foreach (var p in _projectiles)
            {
                if (p.owner == target) continue;
                float dx = target.transform.position.x - p.pos.x;
                if (dx * p.vx <= 0f) continue;                    // yaklaşmıyor (arkadan geçti / ters)
                distance = Mathf.Min(distance, Mathf.Abs(dx));
            }
            return distance < float.MaxValue;
        }

        public void ClearProjectiles()
        {
            foreach (var p in _projectiles)
                if (p.fx != null) Destroy(p.fx.gameObject);   // round temizliği: solmayı beklemeden yok et
            _projectiles.Clear();
        }

        int TickProjectiles(float dt)
        {
            int stop = 0;
            // The loop runs backwards because entries are removed while iterating. A clash can
            // remove two entries, so pi may end up past the end; the next check skips that. A super
            // that removes an earlier entry moves down with it, so pi follows it.
            for (int pi = _projectiles.Count - 1; pi >= 0; pi--)
            {
                if (pi >= _projectiles.Count) continue;
                Projectile p = _projectiles[pi];
                Vector3 prev = p.pos;
                // prev and the new position are passed as a segment to Overlaps below.
                p.pos.x += p.vx * dt;
                p.life--;
                if (p.fx != null) p.fx.transform.position = p.pos;

                // Mermi vs mermi çarpışması
                bool projCollided = false;
                // A clash compares only x distance against the sum of both radii; y is ignored,
                // and pairs with the same owner never clash.
                for (int qi = 0; qi < _projectiles.Count; qi++)
                {
                    Projectile q = _projectiles[qi];
                    if (q == p || q.owner == p.owner) continue;
                    if (Mathf.Abs(q.pos.x - p.pos.x) >= p.move.projectileRadius + q.move.projectileRadius) continue;
                    Vector3 mid = (p.pos + q.pos) * 0.5f;
                    if (hitEffects) hitEffects.Spawn(mid, true, true);
                    SpecialFxVisual.CreateImpact(p.move.fx, mid);
                    SpecialFxVisual.CreateImpact(q.move.fx, mid);
                    // Süper, normal mermiyi yok edip yoluna devam eder; diğer durumlarda ikisi de yok olur.
                    if (p.move.super && !q.move.super) { RemoveProjectile(q); if (qi < pi) pi--; break; }
                    else if (q.move.super && !p.move.super) { RemoveProjectile(p); projCollided = true; break; }
                    else { RemoveProjectile(q); RemoveProjectile(p); projCollided = true; break; }
                }
                // A projectile removed in a clash skips the hurtbox test; a super that survived a
                // clash goes on to its hit test.
                if (projCollided) continue;

                var defender = p.owner.opponent;
                Vector3 hit;
                HurtZone zone;
                // No projectile contact is possible while the defender is in the Cinematic state.
                if (defender != null && defender.hurtboxes != null && defender.State != FighterState.Cinematic &&
                    defender.hurtboxes.Overlaps(prev, p.pos, p.move.projectileRadius, out hit, out zone))
                {
                    var c = new Contact
                    {
                        happened = true,
                        attacker = p.owner,
                        defender = defender,
                        move = p.move,
                        point = hit,
                        blocked = defender.CanBlock(p.move.level)
                    };
                    // Projectile hitstop merges with melee hitstop through the maximum taken in
                    // CheckHits.
                    stop = Mathf.Max(stop, Apply(c, projectile: true));
                    SpecialFxVisual.CreateImpact(p.move.fx, hit);
                    RemoveProjectile(p);
                    continue;
                }

                // Expires after 240 frames or once more than 2 m past the arena edge; with
                // arenaHalfWidth 7.25, that is |x| > 9.25.
                if (p.life <= 0 || Mathf.Abs(p.pos.x) > arenaHalfWidth + 2f) RemoveProjectile(p);
            }
            return stop;
        }

        void RemoveProjectile(Projectile p)
        {
            // Fade leaves the visual to finish on its own, while the list entry is removed at
            // once.
            if (p.fx != null) p.fx.Fade();
            _projectiles.Remove(p);
        }

    }
}
