/*
 * Drives an NPC fighter by installing Next as the fighter's scripted input source, so the fighter
 * pulls one InputFrame per call. Next keeps the current intent until its frame counter runs out.
 * Choose then picks a new intent from three things: the distance to the opponent, a random roll,
 * and whether the death blow director allows a special. Set or SetAttack stores the chosen intent
 * and its length. Attach must run before the bot has any effect, and Detach undoes it.
 */
using System;
using UnityEngine;

namespace YesilcamFighters
{
    /// <summary>
    /// NPC savaşçıyı süren basit karar tablosu. Kendi tohumlu RNG'siyle çalışır;
    /// aynı tohumla aynı kararları verir. Her seferinde bir niyet ve onun kaç kare
    /// süreceği seçilir, süre dolunca yeni niyet seçilir.
    /// </summary>
    public class BotInput
    {
        /// <summary>
        /// Next maps each intent to one fixed stick and button pattern; Motion and Attack also use
        /// the step and button fields below.
        /// </summary>
        enum Intent { Idle, Approach, Retreat, BlockHigh, BlockLow, Crouch, Jump, JumpForward, Attack, Motion }

        private readonly FighterController _self;
        private readonly DeathBlowDirector _deathBlow;
        private readonly System.Random _rng;

        private Intent _intent;
        /// <summary>
        /// Frames left in the current intent; zero or less makes the next call choose again.
        /// </summary>
        private int _frames;
        /// <summary>
        /// Button bitmask for a pending attack. Next sends it once and zeroes it, so the later
        /// frames of the same Attack intent return an empty frame.
        /// </summary>
        private byte _button;
        private bool _attackDown;
        /// <summary>
        /// Counts frames into a Motion intent and is reset to 0 each time Motion is chosen.
        /// </summary>
        private int _motionStep;

        public BotInput(FighterController self, DeathBlowDirector deathBlow, int seed)
        {
            _self = self;
            _deathBlow = deathBlow;
            _rng = new System.Random(seed);
        }

        public void Attach()
        {
            _self.input.scripted = Next;
        }

        public void Detach()
        {
            // Delegates compare equal when target and method match, so this clears the slot only
            // while it still holds this bot's Next and leaves any other script's delegate in
            // place.
            if (_self.input.scripted == new Func<int, InputFrame>(Next)) _self.input.scripted = null;
        }

        private float R() => (float)_rng.NextDouble();

        private InputFrame Next(int facing)
        {
            if (_frames <= 0) Choose();
            // Decrementing after the choice means an intent set for 9 frames is returned on
            // exactly 9 calls.
            _frames--;

            var f = new InputFrame();
            switch (_intent)
            {
                case Intent.Approach:
                    f.x = 1;
                    break;
                case Intent.Retreat:
                    f.x = -1;
                    break;
                case Intent.BlockHigh:
                    f.x = -1;
                    break;
                case Intent.BlockLow:
                    f.x = -1;
                    f.y = -1;
                    break;
                case Intent.Crouch:
                    f.y = -1;
                    break;
                case Intent.Jump:
                    f.y = 1;
                    break;
                case Intent.JumpForward:
                    f.y = 1;
                    f.x = 1;
                    break;
                case Intent.Attack:
                    if (_button != 0)
                    {
                        f.pressed = _button;
                        // Saldırıların bir kısmı eğilerek atılır.
                        if (_attackDown) f.y = -1;
                        _button = 0;
                    }
                    break;
                case Intent.Motion:
                {
                    // Aşağı → aşağı+ileri → ileri+tuş (QCF), her adım üç kare.
                    if (_motionStep < 3)
                    {
                        f.y = -1;
                    }
                    else if (_motionStep < 6)
                    {
                        f.y = -1;
                        f.x = 1;
                    }
                    else
                    {
                        f.x = 1;
                        // Across the 9-frame Motion intent, steps 0–2 send down, 3–5 send down
                        // plus x = 1, and 6–8 send x = 1 alone; the button value 2 is pressed only
                        // on step 6.
                        if (_motionStep == 6) f.pressed = 2;
                    }
                    _motionStep++;
                    break;
                }
            }
            return f;
        }

        private void Choose()
        {
            var opp = _self.opponent;
            // With no opponent the distance defaults to 2, which falls in the close branch below.
            float dist = opp ? Mathf.Abs(opp.transform.position.x - _self.transform.position.x) : 2f;
            float r = R();
            bool canMotion = _deathBlow != null && _deathBlow.IsAvailableFor(_self);

            // Yakındayken ve mümkünse yarı olasılıkla özel hareketi dener.
            if (canMotion && dist < 2.8f && r < 0.50f)
            {
                Set(Intent.Motion, 9);
                _motionStep = 0;
                return;
            }
            // r is reused after the early Motion test. So when canMotion holds and dist < 2.8, the
            // tables below only ever see r ≥ 0.5: between 2.3 and 2.8 that leaves Approach only
            // for 0.50–0.55, and close by it rules out the attack band below 0.42.
            if (dist > 2.3f)
            {
                // Far bands are Approach 55%, JumpForward 10%, BlockHigh 15%, attack 10% and Idle
                // 10%. Next(n) returns 0 to n−1, so Approach lasts 10–39 frames.
                if (r < 0.55f) Set(Intent.Approach, 10 + _rng.Next(30));
                else if (r < 0.65f) Set(Intent.JumpForward, 50);
                else if (r < 0.80f) Set(Intent.BlockHigh, 10 + _rng.Next(20));
                else if (r < 0.90f) SetAttack();
                else Set(Intent.Idle, 5 + _rng.Next(15));                       // durup bakınır
            }
            else
            {
                // Close bands are attack 42%, BlockHigh 13%, BlockLow 10%, Retreat 7%, Crouch 6%,
                // Jump 4%, Motion 6%, Approach 7% and Idle 5%; the Motion band here does not check
                // canMotion.
                if (r < 0.42f) SetAttack();
                else if (r < 0.55f) Set(Intent.BlockHigh, 10 + _rng.Next(30));
                else if (r < 0.65f) Set(Intent.BlockLow, 10 + _rng.Next(25));
                else if (r < 0.72f) Set(Intent.Retreat, 5 + _rng.Next(20));
                else if (r < 0.78f) Set(Intent.Crouch, 5 + _rng.Next(20));
                else if (r < 0.82f) Set(Intent.Jump, 50);
                else if (r < 0.88f) { Set(Intent.Motion, 9); _motionStep = 0; } // yakınken de özel hareketi dener
                else if (r < 0.95f) Set(Intent.Approach, 5 + _rng.Next(10));
                else Set(Intent.Idle, 3 + _rng.Next(10));
            }
        }

        private void Set(Intent i, int frames)
        {
            _intent = i;
            _frames = frames;
        }

        private void SetAttack()
        {
            _intent = Intent.Attack;
            // Shifting 1 by 0–3 yields exactly one of the bits 1, 2, 4 or 8.
            _button = (byte)(1 << _rng.Next(4));
            // About 30% of attacks also hold down on the press frame.
            _attackDown = R() < 0.3f;
            _frames = 4 + _rng.Next(20);      // tuşu basılı tutma süresi
        }
    }
}
