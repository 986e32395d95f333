/*
 * Runs one fighter as a frame-counted state machine that an outside simulation steps. Tick samples
 * input, buffers presses, runs the current state's logic, then applies pushback, guard flags and
 * movement, and PostTick turns the fighter toward the opponent. Attacks start from buffered
 * presses, motion specials, a meter-gated super or the simulation's death-blow hook, and each
 * attack clip is re-timed so its startup, active and recovery sections fit the move's frame
 * counts. The simulation reports contact through CanBlock, ApplyBlock, ApplyHit and
 * OnAttackConnected, which move the fighter into blockstun, hitstun or knockdown. LateUpdate lifts
 * only the animated child so the feet clear the floor, leaving the logical position alone.
 */
using System;
using UnityEngine;

namespace YesilcamFighters
{
    public class FighterController : MonoBehaviour
    {
        /// <summary>
        /// Holds the speeds, frame counts and move list; neutral, landing and jump logic read it
        /// without a null check, so a ticking fighter needs one.
        /// </summary>
        public FighterConfig config;
        public FighterInput input;
        public FighterAnimator anim;
        public Hurtboxes hurtboxes;

        /// <summary>
        /// Set from outside; Integrate clamps distance only when both opponent and sim are set, and
        /// PostTick turns only when opponent is set.
        /// </summary>
        [NonSerialized] public FighterController opponent;
        [NonSerialized] public bool isCpu;
        [NonSerialized] public FightSimulation sim;

        /// <summary>
        /// OnAttackStart fires inside StartAttack after the switch to Attack but before advance
        /// velocity and animation are set; OnLanded fires from Integrate when an airborne fall
        /// reaches the floor.
        /// </summary>
        public event Action<FighterController, MoveData> OnAttackStart;
        public event Action<FighterController> OnLanded;

        /// <summary>
        /// When true, Tick replaces the sampled input with a default frame, so buttons and
        /// directions read as empty and neutral logic settles the fighter into Idle.
        /// </summary>
        [NonSerialized] public bool inputLocked;

        public FighterState State { get; private set; }
        /// <summary>
        /// SetState resets this to 0 and Tick increments it before running state logic, so a
        /// state's logic first sees frame 1.
        /// </summary>
        public int StateFrame { get; private set; }
        /// <summary>
        /// Always +1 or -1; every horizontal speed is multiplied by it, so input x, walk speeds and
        /// move advance are relative to facing.
        /// </summary>
        public int Facing { get; private set; } = 1;
        public InputFrame LastInput { get; private set; }
        public float Health { get; private set; }
        /// <summary>
        /// Kept between 0 and MaxMeter by AddMeter; starting the super empties it.
        /// </summary>
        public float Meter { get; private set; }
        public const float MaxMeter = 100f;
        public bool SuperReady => Meter >= MaxMeter && config != null && config.superMove != null;
        public void AddMeter(float v) => Meter = Mathf.Clamp(Meter + v, 0f, MaxMeter);
        public void ResetMeter() => Meter = 0f;
        /// <summary>
        /// A hit landing while already in Hitstun adds one; any other hit restarts the count at 1.
        /// </summary>
        public int ComboTaken { get; private set; }
        public Vector2 Velocity;

        public float MaxHealth => config ? config.maxHealth : 100f;
        public bool IsDefeated => Health <= 0f;
        public MoveData CurrentMove { get; private set; }
        public int StunFrames => _stun;
        public bool IsGuardingHigh { get; private set; }
        public bool IsGuardingLow { get; private set; }
        /// <summary>
        /// Also true when above the floor in another state, such as falling in Knockdown, so
        /// ApplyHit sends such a fighter straight back into knockdown.
        /// </summary>
        public bool IsAirborne => State == FighterState.Airborne || transform.position.y > 0.01f;
        public bool IsLowPosture => State == FighterState.Crouch || (State == FighterState.Blockstun && _blockCrouching);
        public float PushRadius => config ? config.pushRadius : 0.35f;

        // Hamle esnasında gövdenin öne sapması, hamle başlangıcındaki konuma göre.
        public float BodyLead
        {
            get
            {
                // Hip offset along the facing direction minus the offset taken at StartAttack,
                // clamped to zero and scaled; base 0.1 and current 0.35 with scale 0.8 gives (0.35
                // - 0.1) * 0.8 = 0.2.
                if (State != FighterState.Attack || _hips == null) return 0f;
                return Mathf.Max(0f, (_hips.position.x - transform.position.x) * Facing - _bodyLeadBase)
                       * (CurrentMove != null ? CurrentMove.bodyLeadScale : 1f);
            }
        }

        /// <summary>
        /// True only on frames startup to startup+active-1 and only until the first connect, so a
        /// melee move hits once; startup 5 and active 3 gives frames 5, 6 and 7. Projectile moves
        /// never use this box.
        /// </summary>
        public bool HitboxActive => State == FighterState.Attack && CurrentMove != null && !_moveHasHit &&
                                    !CurrentMove.projectile &&
                                    StateFrame >= CurrentMove.startup && StateFrame < CurrentMove.startup + CurrentMove.active;

        /// <summary>
        /// Falls back to a point one unit above the root when StartAttack could not resolve a bone.
        /// </summary>
        public Vector3 HitboxCenter => _hitboxBone != null ? _hitboxBone.position : transform.position + Vector3.up;
        /// <summary>
        /// Slides from the hitbox bone toward its parent joint by limbCoverage: 0 stays at the
        /// bone, 1 reaches the joint, so the span from start to center can cover the limb.
        /// </summary>
        public Vector3 HitboxStart => _hitboxJoint != null && CurrentMove != null ? Vector3.Lerp(HitboxCenter, _hitboxJoint.position, CurrentMove.limbCoverage) : HitboxCenter;

        /// <summary>
        /// Times in seconds inside the shared jump, hit, block and get-up clips; each state plays
        /// one section, sped up or slowed so it lasts the state's frame count.
        /// </summary>
        private const float JumpClipStart = 0.4f, JumpClipTakeoff = 0.63f, JumpClipLand = 1.07f, JumpClipSettle = 1.3f;
        private const float HitClipStart = 0.05f, HitClipEnd = 0.95f, BlockClipStart = 2.45f, BlockClipEnd = 3.2f;
        private const float GetUpClipEnd = 1.7f;
        /// <summary>
        /// Frame counts in Ticks; elsewhere frames turn into seconds by dividing by 60.
        /// </summary>
        private const int KnockdownFrames = 70;
        private const int GetUpFrames = 55;
        private const int KnockdownSlideFrames = 24;

        // runtime
        int _jumpDir, _stun;
        /// <summary>
        /// Recomputed by TakeOff for every jump from the config's height and air time.
        /// </summary>
        float _gravity, _jumpVelocity;
        /// <summary>
        /// An age of 99 is past BufferFrames and so means an empty buffer; the -99 stamps keep
        /// DeathBlowButtons false until both heavy buttons have been pressed.
        /// </summary>
        int _bufferAge = 99, _tick, _lastHeavyPunch = -99, _lastHeavyKick = -99;
        bool _blockCrouching, _moveHasHit;
        float _pushSpeed;
        int _pushFramesLeft;
        byte _bufferedButtons;
        const int BufferFrames = 6;
        const int ComboWindow = 5;
        /// <summary>
        /// Heavy punch on tick 100 and heavy kick on tick 104 differ by 4, within ComboWindow 5, so
        /// this is true on ticks 104 and 105 and false from tick 106.
        /// </summary>
        bool DeathBlowButtons => Mathf.Abs(_lastHeavyPunch - _lastHeavyKick) <= ComboWindow
                                 && Mathf.Max(_lastHeavyPunch, _lastHeavyKick) >= _tick - 1;
        /// <summary>
        /// Set true by the super, and from bit value 2 of the buttons for a projectile or burst;
        /// passed to SpawnProjectile.
        /// </summary>
        public bool SpecialHeavy { get; private set; }
        /// <summary>
        /// Resolved anew in StartAttack for every attack.
        /// </summary>
        Transform _hitboxBone, _hitboxJoint;

        Transform _hips;
        /// <summary>
        /// Hip offset along facing at the start of the current attack; BodyLead measures lean from
        /// it.
        /// </summary>
        float _bodyLeadBase;
        /// <summary>
        /// Tracks whether the current move turned the hurtboxes invulnerable, so
        /// SetMoveInvulnerable only writes on a change.
        /// </summary>
        bool _invulnFromMove;
        [Header("Zemine oturtma")]
        [Tooltip("Ayak parmağı kemiğinin zeminden en az bu kadar yukarıda kalması (ayakkabı kalınlığı).")]
        public float toeClearance = 0.03f;
        /// <summary>
        /// Current smoothed height of the animated child above the logical root.
        /// </summary>
        float _groundLift;
        Transform _lToes, _rToes, _lFoot, _rFoot;

        /// <summary>
        /// Missing references are filled from the same GameObject, and health starts at MaxHealth,
        /// which is 100 when no config is assigned.
        /// </summary>
        void Awake()
        {
            if (anim == null) anim = GetComponent<FighterAnimator>();
            if (input == null) input = GetComponent<FighterInput>();
            if (hurtboxes == null) hurtboxes = GetComponent<Hurtboxes>();
            Health = MaxHealth;
        }

        /// <summary>
        /// Places the fighter on the floor at x, restores full health and clears move, pushback,
        /// buffer, invulnerability and input history; Meter and ComboTaken are left as they are.
        /// The forced Idle resets StateFrame even if already idle.
        /// </summary>
        public void ResetFighter(float x, int facing)
        {
            transform.position = new Vector3(x, 0, 0);
            Facing = facing >= 0 ? 1 : -1;
            Velocity = Vector2.zero;
            Health = MaxHealth;
            CurrentMove = null;
            _pushFramesLeft = 0; _bufferAge = 99; _bufferedButtons = 0; _invulnFromMove = false;
            if (hurtboxes) hurtboxes.invulnerable = false;
            if (input) input.ClearHistory();
            ApplyRotation();
            SetState(FighterState.Idle, force: true);
        }

        /// <summary>
        /// Drops the foot lift at once because LateUpdate stops adjusting it in Cinematic, makes
        /// the hurtboxes invulnerable and turns guard and frozen animation off; health is kept.
        /// </summary>
        public void EnterCinematic(Vector3 position, int facing)
        {
            SetGroundLift(0f);
            transform.position = position;
            Facing = facing >= 0 ? 1 : -1;
            ApplyRotation();
            Velocity = Vector2.zero;
            CurrentMove = null;
            _pushFramesLeft = 0; _bufferAge = 99; _bufferedButtons = 0; _invulnFromMove = false;
            if (hurtboxes) hurtboxes.invulnerable = true;
            IsGuardingHigh = IsGuardingLow = false;
            if (anim) { anim.SetGuard(false); anim.SetFrozen(false); }
            SetState(FighterState.Cinematic, force: true);
        }

        // ---------------------------------------------------------------
        // Zemine oturtma.
        // ---------------------------------------------------------------
        void LateUpdate()
        {
            if (anim == null || anim.animator == null || State == FighterState.Cinematic) return;
            var animator = anim.animator;
            // The lookup runs whenever the left toe reference is null; without both feet the frame
            // is skipped and no lift changes.
            if (_lToes == null)
            {
                _lToes = animator.GetBoneTransform(HumanBodyBones.LeftToes);
                _rToes = animator.GetBoneTransform(HumanBodyBones.RightToes);
                _lFoot = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
                _rFoot = animator.GetBoneTransform(HumanBodyBones.RightFoot);
                if (_lFoot == null || _rFoot == null) return;
            }
            float target = 0f;
            // Lift applies only on the floor in states where feet plant; in the jump, knockdown,
            // get-up and KO states the target is 0 and the lift eases away.
            bool groundLogic = transform.position.y <= 0.001f && State != FighterState.Airborne
                               && State != FighterState.JumpSquat && State != FighterState.Knockdown
                               && State != FighterState.GetUp && State != FighterState.KO;
            if (groundLogic)
            {
                // Mantık zemini, uygulanmış kaydırma dahil.
                float groundY = transform.position.y + _groundLift;
                // The animated bones already carry the applied lift, and groundY includes it too,
                // so the difference is the foot's height without the lift and the target does not
                // feed back on itself.
                float toeY = Mathf.Min(_lFoot.position.y, _rFoot.position.y);
                if (_lToes) toeY = Mathf.Min(toeY, _lToes.position.y);
                if (_rToes) toeY = Mathf.Min(toeY, _rToes.position.y);
                // With clearance 0.03 and the lowest toe 0.01 above ground the target is 0.02; a
                // toe 0.05 up gives a negative value, clamped to 0, and 0.2 caps the lift.
                target = Mathf.Clamp(toeClearance - (toeY - groundY), 0f, 0.2f);
            }
            // Exponansiyel yaklaşım: state geçişlerinde ani sıçrama yok.
            float a = 1f - Mathf.Exp(-14f * Time.deltaTime);
            // At 60 frames per second a is about 0.21, so each frame closes about a fifth of the
            // gap, and the blend rate does not depend on frame rate.
            SetGroundLift(Mathf.Lerp(_groundLift, target, a));
        }

        // ayak-oturtma kaymasını animatör alt-nesnesine yazar (mantık konumu değil).
        void SetGroundLift(float v)
        {
            // Only the child's local y changes; writes under 0.0001 are skipped.
            _groundLift = v;
            if (anim == null || anim.animator == null) return;
            var child = anim.animator.transform;
            var lp = child.localPosition;
            if (Mathf.Abs(lp.y - v) > 0.0001f)
                child.localPosition = new Vector3(lp.x, v, lp.z);
        }

        public void SetHealth(float value)
        {
            Health = Mathf.Clamp(value, 0f, MaxHealth);
        }

        public void Tick(float dt)
        {
            // Input is sampled relative to Facing, so x > 0 means toward the direction the fighter
            // faces.
            var inp = input != null ? input.Sample(Facing) : default;
            if (inputLocked) inp = default;
            LastInput = inp;

            // Each fresh press overwrites the stored buttons and restarts the age; frames without
            // a press age it.
            if (inp.pressed != 0) { _bufferedButtons = inp.pressed; _bufferAge = 0; }
            else _bufferAge++;

            _tick++;
            if (inp.Pressed(FButton.HeavyPunch)) _lastHeavyPunch = _tick;
            if (inp.Pressed(FButton.HeavyKick)) _lastHeavyKick = _tick;

            // Incremented before the switch, so the thresholds below compare against this Tick's
            // frame number.
            StateFrame++;

            switch (State)
            {
                case FighterState.Idle:
                case FighterState.WalkForward:
                case FighterState.WalkBack:
                case FighterState.Crouch:
                    if (!TryStartAttack(inp)) TickNeutral(inp);
                    break;

                case FighterState.Landing:
                    Velocity = Vector2.zero;
                    // Landing stays still until landingFrames have passed, then acts like neutral
                    // with attacks first.
                    if (StateFrame >= config.landingFrames && !TryStartAttack(inp)) TickNeutral(inp);
                    break;

                case FighterState.JumpSquat:
                    Velocity = Vector2.zero;
                    if (StateFrame >= config.jumpSquatFrames) TakeOff();
                    break;

                case FighterState.Airborne:
                    Velocity.y -= _gravity * dt;
                    break;

                case FighterState.Attack:
                    TickAttack(inp);
                    break;

                case FighterState.Hitstun:
                case FighterState.Blockstun:
                    Velocity = Vector2.zero;
                    // The release test is strictly greater, so a stun of 12 blocks frames 1 to 12
                    // and the fighter can act on frame 13.
                    if (StateFrame > _stun && !TryStartAttack(inp)) TickNeutral(inp);
                    break;

                case FighterState.Knockdown:
                    // Fall with gravity, then on the floor either KO (0 HP) or get up.
                    if (transform.position.y > 0f) Velocity.y -= 25f * dt;
                    // Both conditions must hold: 70 frames in the state and being back on the
                    // floor.
                    if (StateFrame >= KnockdownFrames && transform.position.y <= 0f)
                    {
                        if (IsDefeated) SetState(FighterState.KO, force: false);
                        else SetState(FighterState.GetUp, force: false);
                    }
                    break;

                case FighterState.GetUp:
                    // Until frame 55 the fighter does nothing and stays invulnerable from the
                    // knockdown; SetState lifts that when leaving GetUp.
                    if (StateFrame >= GetUpFrames) TickNeutral(inp);
                    break;

                case FighterState.KO:
                case FighterState.Cinematic:
                    Velocity = Vector2.zero;
                    break;
            }

            // Pushback runs after state logic so its horizontal speed overrides walking or
            // advance, guard flags then use the settled state, and Integrate moves with the final
            // velocity.
            ApplyPushback();
            UpdateGuard(inp);
            Integrate(dt);
        }

        void TickNeutral(InputFrame inp)
        {
            // Directions are checked in the order up, down, forward, back; the jump keeps the
            // horizontal input for TakeOff. Repeating the current state is a no-op in SetState, so
            // walking does not restart its animation.
            if (inp.Up) { _jumpDir = inp.x; SetState(FighterState.JumpSquat); Velocity = Vector2.zero; return; }
            if (inp.Down) { SetState(FighterState.Crouch); Velocity = Vector2.zero; return; }
            if (inp.Forward) { SetState(FighterState.WalkForward); Velocity = new Vector2(config.walkForwardSpeed * Facing, 0); return; }
            if (inp.Back) { SetState(FighterState.WalkBack); Velocity = new Vector2(-config.walkBackSpeed * Facing, 0); return; }
            SetState(FighterState.Idle);
            Velocity = Vector2.zero;
        }

        void TakeOff()
        {
            // With 60 air frames and jump height 2, tAir is 0.5 s, gravity 2*2/0.25 = 16 and
            // launch speed 8, whose apex 8*8/(2*16) is exactly 2.
            float tAir = config.jumpAirFrames / 60f * 0.5f; // rise phase, apex at ~50% of the air frames
            _gravity = 2f * config.jumpHeight / (tAir * tAir);
            _jumpVelocity = _gravity * tAir;
            Velocity = new Vector2(_jumpDir * config.jumpHorizontalSpeed * Facing, _jumpVelocity);
            SetState(FighterState.Airborne);
        }

        bool TryStartAttack(InputFrame inp)
        {
            byte pressed = inp.pressed;
            // Without a fresh press, buttons pressed up to BufferFrames Ticks ago still start an
            // attack.
            if (pressed == 0 && _bufferAge <= BufferFrames) pressed = _bufferedButtons;
            if (pressed == 0 || config == null) return false;

            // alternate death-blow input: quarter-circle forward plus button
            bool deathBlowMotion = (pressed & 2) != 0 && input != null
                              && input.MotionMatches(FighterInput.QuarterCircleForward, 20);
            // Priority runs death blow, then specials and super, then normals; any success clears
            // the buffer so one press starts one move.
            if ((DeathBlowButtons || deathBlowMotion) && sim != null && sim.deathBlow != null && sim.deathBlow.TryStart(this))
            {
                _bufferedButtons = 0; _bufferAge = 99; return true;
            }

            if (TryStartSpecial(pressed)) return true;

            // Buttons are tried in this fixed order, so when several are pressed at once the first
            // with a defined move wins.
            foreach (var b in new[] { FButton.HeavyKick, FButton.HeavyPunch, FButton.LightKick, FButton.LightPunch })
            {
                if ((pressed & (1 << (int)b)) != 0)
                {
                    // Holding down asks for the crouching version and ignores horizontal input; a
                    // null result lets the next pressed button try.
                    var move = config.GetMove(b, inp.Down, inp.Down ? 0 : inp.x);
                    if (move == null) continue;
                    StartAttack(move);
                    _bufferedButtons = 0; _bufferAge = 99;
                    return true;
                }
            }
            return false;
        }

        // Meter-gated super and motion specials.
        bool TryStartSpecial(byte buttons)
        {
            if (input == null || config == null) return false;
            // The super needs a button in mask 12, a full meter, a defined super move and a
            // quarter-circle forward within 20 frames.
            if ((buttons & 12) != 0
                && SuperReady && input.MotionMatches(FighterInput.QuarterCircleForward, 20))
            {
                Meter = 0f;
                SpecialHeavy = true;
                input.ClearHistory(); // prevent retrigger during the super
                StartAttack(config.superMove);
                if (sim != null) sim.SuperFlash(this, config.superMove);
                _bufferedButtons = 0; _bufferAge = 99;
                return true;
            }
            // Projectile and burst use mask 3; the projectile also needs the simulation's consent,
            // and if it refuses the quarter-circle back burst is still tried.
            if ((buttons & 3) != 0)
            {
                MoveData special = null;
                // QCF projectile / QCB burst have no meter cost.
                if (config.specialProjectile != null && input.MotionMatches(FighterInput.QuarterCircleForward, 20)
                    && (sim == null || sim.CanFireProjectile(this)))
                    special = config.specialProjectile;
                else if (config.specialBurst != null && input.MotionMatches(FighterInput.QuarterCircleBack, 20))
                    special = config.specialBurst;
                if (special != null)
                {
                    SpecialHeavy = (buttons & 2) != 0;
                    input.ClearHistory();
                    StartAttack(special);
                    _bufferedButtons = 0; _bufferAge = 99;
                    return true;
                }
            }
            return false;
        }

        void StartAttack(MoveData move)
        {
            CurrentMove = move;
            _moveHasHit = false;
            // The move's bone passes through anim.Side first; with no animator no bone is found
            // and the hitbox falls back to HitboxCenter.
            var bone = anim ? anim.Side(move.hitboxBone) : move.hitboxBone;
            _hitboxBone = anim && anim.animator ? anim.animator.GetBoneTransform(bone) : null;
            int parent = HumanTrait.GetParentBone((int)bone);
            _hitboxJoint = _hitboxBone != null && parent >= 0 ? anim.animator.GetBoneTransform((HumanBodyBones)parent) : null;
            // öne sapma referansı: hamle başlangıcında alınır
            if (_hips == null && anim && anim.animator) _hips = anim.animator.GetBoneTransform(HumanBodyBones.Hips);
            _bodyLeadBase = _hips != null ? (_hips.position.x - transform.position.x) * Facing : 0f;
            // Forced so that chaining from one attack into another resets StateFrame and restarts
            // the move's timing.
            SetState(FighterState.Attack, force: true);
            // Hurtboxes start invulnerable when the move has invulnerable frames; TickAttack
            // clears it once StateFrame reaches that count.
            SetMoveInvulnerable(move.invulnerableFrames > 0);
            OnAttackStart?.Invoke(this, move);
            // Spread the move's advance over startup + active.
            float windowFrames = Mathf.Max(1, move.startup + move.active);
            // advance 0.6 over startup 5 plus active 4 gives 9 frames, 0.15 s, so 4 units per
            // second along facing; TickAttack stops it when the active window ends.
            Velocity = new Vector2(move.advance / (windowFrames / 60f) * Facing, 0f);
            if (anim)
            {
                // Time-remap: speed the clip up/slow it down so the contact frames land when the sim hits.
                float startupSpeed = ClipSpeed(move.clipActiveStart - move.clipStart, move.startup);
                anim.SetAttackSpeed(startupSpeed);
                anim.Play(move.AnimHash, 0.05f, move.clipStart, fullRestart: true, speed: startupSpeed);
            }
        }

        void TickAttack(InputFrame inp)
        {
            var m = CurrentMove;

            // death blow may replace a heavy normal during its first frames
            if (StateFrame <= BufferFrames && DeathBlowButtons && sim != null && sim.deathBlow != null
                && (m == config.GetMove(FButton.HeavyPunch, crouching: false) || m == config.GetMove(FButton.HeavyKick, crouching: false)
                    || m == config.GetMove(FButton.HeavyPunch, crouching: true) || m == config.GetMove(FButton.HeavyKick, crouching: true)))
            {
                if (sim.deathBlow.TryStart(this)) { _bufferedButtons = 0; _bufferAge = 99; return; }
            }

            if (_invulnFromMove && StateFrame >= m.invulnerableFrames) SetMoveInvulnerable(false);

            // cancel: after a hit, specials may cancel plain normals until early recovery.
            if (_moveHasHit && !m.knockdown && m.fx == SpecialFx.None && !m.super
                && StateFrame <= m.startup + m.active + 10)
            {
                byte pressedNow = inp.pressed != 0 ? inp.pressed : (_bufferAge <= BufferFrames ? _bufferedButtons : (byte)0);
                if (pressedNow != 0 && TryStartSpecial(pressedNow)) return;
            }

            // Each phase boundary re-times the clip: the active section here, then recovery;
            // projectiles or bursts appear on the first active frame.
            if (StateFrame == m.startup)
            {
                if (anim)
                {
                    // Remap the active window to its clip section.
                    anim.SetAttackSpeed(ClipSpeed(m.clipActiveEnd - m.clipActiveStart, m.active));
                }
                if (sim != null && m.projectile) sim.SpawnProjectile(this, m, SpecialHeavy);
                else if (sim != null && m.fx != SpecialFx.None) sim.SpawnBurst(this, m);
            }
            if (StateFrame == m.startup + m.active)
            {
                Velocity = Vector2.zero;
                if (anim) anim.SetAttackSpeed(ClipSpeed(m.clipEnd - m.clipActiveEnd, m.recovery));
            }
            // At the move's end, a buffered attack chains directly; otherwise neutral input
            // chooses the next state.
            if (StateFrame >= m.TotalFrames)
            {
                CurrentMove = null;
                SetMoveInvulnerable(false);
                if (!TryStartAttack(inp)) TickNeutral(inp);
            }
        }

        void SetMoveInvulnerable(bool on)
        {
            if (on == _invulnFromMove) return;
            _invulnFromMove = on;
            if (hurtboxes) hurtboxes.invulnerable = on;
        }

        // Scale an animation clip speed so `clipSeconds` plays within `frames` sim frames.
        static float ClipSpeed(float clipSeconds, int frames) => Mathf.Max(0.01f, clipSeconds) / (Mathf.Max(1, frames) / 60f);

        /// <summary>
        /// Stops HitboxActive for the rest of the move and opens the special cancel window.
        /// </summary>
        public void OnAttackConnected() => _moveHasHit = true;

        // ---------------------------------------------------------------
        // Blocking
        // ---------------------------------------------------------------
        public bool CanBlock(HitLevel level)
        {
            // Reads LastInput from this fighter's most recent Tick, so blocking depends on holding
            // back on that frame.
            bool posture = State == FighterState.Idle || State == FighterState.WalkForward || State == FighterState.WalkBack
                        || State == FighterState.Crouch || State == FighterState.Blockstun
                        || (State == FighterState.Landing && StateFrame >= config.landingFrames);
            if (!posture || !LastInput.Back) return false;
            bool crouching = LastInput.Down;
            // Low attacks need a crouch block; every other level needs standing.
            return level == HitLevel.Low ? crouching : !crouching;
        }

        public void ApplyBlock(MoveData m, FighterController attacker)
        {
            // Remembered for IsLowPosture and the guard animation for the whole blockstun.
            _blockCrouching = LastInput.Down;
            _stun = m.blockstun;
            CurrentMove = null;
            SetState(FighterState.Blockstun, force: true);
            // The push uses the attacker's facing, so it moves the defender away from the
            // attacker.
            StartPushback(m.pushbackOnBlock, attacker.Facing, frames: 10);
            if (anim)
            {
                if (_blockCrouching) anim.Play(FighterAnimator.Crouch, 0.05f);
                else
                {
                    float reactSpeed = ClipSpeed(BlockClipEnd - BlockClipStart, m.blockstun);
                    anim.SetReactSpeed(reactSpeed);
                    anim.Play(FighterAnimator.BlockStand, 0.04f, BlockClipStart, fullRestart: true, speed: reactSpeed);
                }
            }
        }

        public void ApplyHit(MoveData m, FighterController attacker)
        {
            ComboTaken = State == FighterState.Hitstun ? ComboTaken + 1 : 1;
            Health = Mathf.Max(0f, Health - m.damage);
            CurrentMove = null;
            // Running out of health, a knockdown move or any hit while airborne sends the fighter
            // into knockdown instead of hitstun.
            if (IsDefeated || m.knockdown || IsAirborne)
            {
                // Defeat, knockdown move or hit in the air: go into the knockdown state.
                EnterKnockdown(attacker.Facing, m.pushbackOnHit + 1f);
                return;
            }
            _stun = m.hitstun;
            SetState(FighterState.Hitstun, force: true);
            StartPushback(m.pushbackOnHit, attacker.Facing, frames: 10);
            if (anim)
            {
                float reactSpeed = ClipSpeed(HitClipEnd - HitClipStart, m.hitstun);
                anim.SetReactSpeed(reactSpeed);
                anim.Play(FighterAnimator.HitStand, 0.03f, HitClipStart, fullRestart: true, speed: reactSpeed);
            }
        }

        void EnterKnockdown(int pushDir, float slideDistance)
        {
            SetState(FighterState.Knockdown, force: true);
            if (hurtboxes) hurtboxes.invulnerable = true; // no hits on the floor
            // Rising speed is dropped and falling speed kept, so an airborne victim starts falling
            // at once.
            Velocity = new Vector2(0f, Mathf.Min(Velocity.y, 0f));
            StartPushback(slideDistance, pushDir, frames: KnockdownSlideFrames);
            if (anim)
            {
                anim.SetReactSpeed(1.2f);
                anim.Play(FighterAnimator.Knockdown, 0.05f, 0f, fullRestart: true);
            }
        }

        public void StartPushback(float distance, int dir, int frames)
        {
            _pushFramesLeft = Mathf.Max(1, frames);
            // Distance 0.5 over 10 frames gives 0.5 / (10/60) = 3 units per second; at dt 1/60
            // each moving frame covers 0.05, 0.5 in all.
            _pushSpeed = distance / (_pushFramesLeft / 60f) * dir;
            // One frame more, on which the motion stops, so all the pushback frames move.
            _pushFramesLeft++;
        }

        void ApplyPushback()
        {
            // Counting down from frames+1 gives frames Ticks of motion and one final Tick that
            // zeroes horizontal speed.
            if (_pushFramesLeft <= 0) return;
            _pushFramesLeft--;
            Velocity.x = _pushSpeed;
            // On the frame after the pushback horizontal motion stops, except in the air, where
            // jump drift continues.
            if (_pushFramesLeft == 0 && State != FighterState.Airborne) Velocity.x = 0f;
        }

        void UpdateGuard(InputFrame inp)
        {
            // Unlike CanBlock this includes every Landing frame and excludes Blockstun; a
            // crouching block keeps the guard pose through _blockCrouching.
            bool posture = State == FighterState.Idle || State == FighterState.WalkBack || State == FighterState.WalkForward
                        || State == FighterState.Crouch || State == FighterState.Landing;
            IsGuardingHigh = posture && inp.Back && !inp.Down;
            IsGuardingLow = posture && inp.Back && inp.Down;
            bool reactGuard = IsGuardingHigh || IsGuardingLow || (State == FighterState.Blockstun && _blockCrouching);
            if (anim) anim.SetGuard(reactGuard);
        }

        void Integrate(float dt)
        {
            var p = transform.position;
            p.x += Velocity.x * dt;
            if (opponent != null && sim != null)
            {
                float maxSep = sim.MaxSeparation;
                float oppX = opponent.transform.position.x;
                // Keeps this fighter within MaxSeparation of the opponent's current x.
                p.x = Mathf.Clamp(p.x, oppX - maxSep, oppX + maxSep);
            }
            // Vertical motion runs only in the air or while a knocked-down fighter is above the
            // floor; otherwise y is pinned to 0.
            if (State == FighterState.Airborne || (State == FighterState.Knockdown && (p.y > 0f || Velocity.y > 0f)))
            {
                p.y += Velocity.y * dt;
                if (p.y <= 0f && Velocity.y <= 0f)
                {
                    p.y = 0f; Velocity.y = 0f;
                    // Landing from a jump also clears horizontal drift before entering Landing.
                    if (State == FighterState.Airborne) { Velocity.x = 0f; SetState(FighterState.Landing); OnLanded?.Invoke(this); }
                }
            }
            else p.y = 0f;
            transform.position = p;
        }

        public void PostTick()
        {
            // Turning happens only in grounded neutral states, so attacks, stun and jumps keep
            // their facing.
            if ((State == FighterState.Idle || State == FighterState.WalkForward || State == FighterState.WalkBack
                 || State == FighterState.Crouch || State == FighterState.Landing) && opponent != null)
            {
                float side = opponent.transform.position.x - transform.position.x;
                // The 0.05 dead zone stops rapid flipping when the fighters overlap.
                if (Mathf.Abs(side) > 0.05f)
                {
                    int f = side > 0 ? 1 : -1;
                    if (f != Facing) { Facing = f; ApplyRotation(); }
                }
            }
        }

        void ApplyRotation()
        {
            // The model turns ±90° about y, and the animator is mirrored when facing left.
            transform.rotation = Quaternion.Euler(0f, Facing > 0 ? 90f : -90f, 0f);
            if (anim) anim.SetMirror(Facing < 0);
        }

        void SetState(FighterState s, bool force = false)
        {
            // Without force, re-entering the current state leaves StateFrame and animation
            // untouched.
            if (!force && State == s) return;
            var old = State;
            State = s;
            StateFrame = 0;
            // Knockdown invulnerability ends only when GetUp gives way to a state other than
            // Knockdown.
            if (hurtboxes && old == FighterState.GetUp && s != FighterState.Knockdown) hurtboxes.invulnerable = false;
            if (anim == null) return;

            switch (s)
            {
                case FighterState.Idle:
                    // Hold last attack pose briefly so the stance resumes without a T-pose pop.
                    anim.Play(FighterAnimator.Idle, old == FighterState.Attack ? 0.2f : 0.15f);
                    break;
                case FighterState.WalkForward:
                    anim.SetWalkSpeed(config.walkForwardAnimSpeed);
                    anim.Play(FighterAnimator.WalkForward, 0.12f);
                    break;
                case FighterState.WalkBack:
                    anim.SetWalkSpeed(config.walkBackAnimSpeed);
                    anim.Play(FighterAnimator.WalkBack, 0.12f);
                    break;
                case FighterState.Crouch: anim.Play(FighterAnimator.Crouch, 0.1f); break;
                case FighterState.JumpSquat:
                {
                    // With JumpSquat of 4 frames, 0.23 s of clip over 4/60 s plays at about 3.45
                    // times speed.
                    float jumpSpeed = (JumpClipTakeoff - JumpClipStart) / (config.jumpSquatFrames / 60f);
                    anim.SetJumpSpeed(jumpSpeed);
                    anim.Play(FighterAnimator.Jump, 0.05f, JumpClipStart, fullRestart: true, speed: jumpSpeed);
                    break;
                }
                case FighterState.Airborne:
                    anim.SetJumpSpeed((JumpClipLand - JumpClipTakeoff) / (config.jumpAirFrames / 60f));
                    break;
                case FighterState.Landing: anim.SetJumpSpeed((JumpClipSettle - JumpClipLand) / (Mathf.Max(1, config.landingFrames) / 60f)); break;
                case FighterState.GetUp:
                    anim.SetReactSpeed(ClipSpeed(GetUpClipEnd, GetUpFrames));
                    anim.Play(FighterAnimator.GetUp, 0.15f, 0f, fullRestart: true);
                    break;
            }
        }
    }

    public struct InputFrame
    {
        /// <summary>
        /// Numpad maps directions 1 to 9 with forward as right: back-down is 1, neutral 5,
        /// forward-up 9.
        /// </summary>
        public int x, y;       // -1,0,+1 (+x = forward)
        public byte pressed;   // this frame only
        public byte held;
        public bool Forward => x > 0;
        public bool Back => x < 0;
        public bool Up => y > 0;
        public bool Down => y < 0;
        public bool Pressed(FButton b) => (pressed & (1 << (int)b)) != 0;
        public bool Held(FButton b) => (held & (1 << (int)b)) != 0;
        public bool AnyPressed => pressed != 0;
        public int Numpad => (y + 1) * 3 + (x + 1) + 1;
    }
}
