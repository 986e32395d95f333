/*
 * Plays the fight's sound effects, voice lines and background music, using clips assigned in the
 * inspector where present and synthesizing fallbacks where not. Awake resolves every clip through
 * Build, trimming assigned clips or generating procedural ones from a shared seeded random source.
 * It then creates a round-robin pool of ten effect sources plus separate music and voice sources.
 * Start subscribes to fight and match events, and those handlers funnel into Play. Voice clips are
 * loudness-normalized once and cached, and while one plays, Update ducks the music.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace YesilcamFighters
{
    // Inspector'dan atanan ses dosyalarını kullanır; boş olanların yerine prosedürel yedekler sentezlenir.
    [DefaultExecutionOrder(-35)]
    public class FightAudio : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only if it still points at this instance, so other
        /// code can reach PlayVoice and the menu sounds without a reference.
        /// </summary>
        public static FightAudio Instance { get; private set; }
        public FightSimulation sim;
        public MatchManager match;
        public bool music = true;

        /// <summary>
        /// The sample rate of every synthesized clip.
        /// </summary>
        const int Rate = 44100;
        /// <summary>
        /// Resolved clips that Play actually uses: each is either the trimmed inspector clip or a
        /// synthesized fallback, filled in by Build.
        /// </summary>
        AudioClip _whooshL, _whooshH, _hitL, _hitH, _block, _ko, _bell, _fight, _dbHit, _dbFinal;
        AudioClip _land, _menuMove, _menuOk, _music, _fire, _zap, _super;
        [Header("Ses dosyaları (boş olan sentezlenir)")]
        public AudioClip hitLight, hitHeavy, block, whooshLight, whooshHeavy, ko, bell, fightCall, land, deathBlowHit, deathBlowFinal;
        public AudioClip menuMove, menuOk, musicClip;
        [Header("Özel hareket / seyirci sesleri (boş olan sentezlenir ya da çalınmaz)")]
        public AudioClip fireLaunch, zap, fireImpact, superSting, superReady, slap, cartoonFall;
        public AudioClip crowdOoh, crowdLaugh, crowdCheer;

        /// <summary>
        /// Ten effect sources used in rotation; _next is the index of the source the next Play call
        /// takes over.
        /// </summary>
        AudioSource[] _pool; int _next;
        AudioSource _musicSource;
        AudioSource _voiceSource;          // replikler için ayrı kanal
        /// <summary>
        /// Maps each source clip to its loudness-adjusted copy, or to itself when no gain was
        /// needed, so each clip's samples are scanned only once.
        /// </summary>
        readonly Dictionary<AudioClip, AudioClip> _normalized = new Dictionary<AudioClip, AudioClip>();
        const float VoiceTargetRms = 0.16f, VoicePeakLimit = 0.95f;
        /// <summary>
        /// Fixed seed, and Build runs first in Awake, so the synthesized fallback clips come out
        /// identical on every run.
        /// </summary>
        System.Random _rng = new System.Random(7);
        /// <summary>
        /// Music gain factor from 1 down to 0.3, eased by Update and multiplied in by ApplyVolumes.
        /// </summary>
        float _duck = 1f;
        /// <summary>
        /// Unscaled time before which no new crowd reaction may start.
        /// </summary>
        float _crowdUntil;
        void Awake()
        {
            Instance = this;
            GameSettings.Load();
            // Build must run before the music source is created, because that source takes _music
            // as its clip.
            Build();
            _pool = new AudioSource[10];
            for (int i = 0; i < _pool.Length; i++)
            {
                var s = gameObject.AddComponent<AudioSource>();
                s.playOnAwake = false; s.spatialBlend = 0f;
                _pool[i] = s;
            }
            _musicSource = gameObject.AddComponent<AudioSource>();
            _musicSource.clip = _music;
            _musicSource.loop = true; _musicSource.playOnAwake = false;
            // Keeps the music going when the AudioListener is paused; pooled sources only do this
            // for menu sounds.
            _musicSource.ignoreListenerPause = true;
            _voiceSource = gameObject.AddComponent<AudioSource>();
            _voiceSource.playOnAwake = false; _voiceSource.spatialBlend = 0f;
            GameSettings.Changed += ApplyVolumes;
            ApplyVolumes();
        }
        void Start()
        {
            if (sim == null) sim = FindAnyObjectByType<FightSimulation>();
            if (match == null) match = FindAnyObjectByType<MatchManager>();
            if (sim)
            {
                sim.OnContact += OnContact;
                sim.OnSpecial += OnSpecial;
                sim.OnSuper += OnSuper;
                sim.fighter1.OnAttackStart += OnAttackStart;
                sim.fighter2.OnAttackStart += OnAttackStart;
                sim.fighter1.OnLanded += OnLanded;
                sim.fighter2.OnLanded += OnLanded;
                if (sim.deathBlow) sim.deathBlow.OnImpact += OnDeathBlowImpact;
            }
            if (match)
            {
                // This extra handler on OnRoundEnd adds a crowd reaction 0.75 s after the KO
                // sound. A time-up gets only the bell.
                match.OnRoundEnd += (kind, w) => { if (kind != RoundEndKind.TimeUp) { PlayLater(Pick(crowdCheer, crowdLaugh), 0.75f, 0.6f); } };
                match.OnRoundIntro += _ => Play(_bell, 0.8f, 1f);
                match.OnFightCall += () => Play(_fight, 0.9f, 1f);
                match.OnRoundEnd += (kind, w) => { if (kind != RoundEndKind.TimeUp) Play(_ko, 1f, 1f); else Play(_bell, 0.8f, 0.9f); };
            }
            if (music && _musicSource) _musicSource.Play();
        }
        void OnDestroy() { GameSettings.Changed -= ApplyVolumes; if (Instance == this) Instance = null; }

        void ApplyVolumes()
        {
            // Example: MusicVolume 1 gives 0.55 normally and 0.165 while fully ducked.
            if (_musicSource) _musicSource.volume = GameSettings.MusicVolume * 0.55f * _duck;
        }

        void Update()
        {
            CheckSuperReady();
            // Konuşma çalarken müzik kısılır
            float target = (_voiceSource != null && _voiceSource.isPlaying) ? 0.3f : 1f;
            // Once _duck has reached its target, the volume is not rewritten every frame.
            if (Mathf.Abs(_duck - target) < 0.001f) return;
            // At 2.5 per real second, ducking from 1 to 0.3 takes about 0.28 s, and it is
            // unaffected by time scale.
            _duck = Mathf.MoveTowards(_duck, target, Time.unscaledDeltaTime * 2.5f);
            ApplyVolumes();
        }

        // Konuşmalar ayrı kanalda çalınır; önceki konuşma kesilir.
        public float PlayVoice(AudioClip c)
        {
            if (c == null || _voiceSource == null) return 0f;
            _voiceSource.Stop();
            _voiceSource.clip = Normalized(c);
            _voiceSource.volume = GameSettings.SfxVolume;
            _voiceSource.Play();
            // The normalized copy keeps the sample count and frequency, so the original length
            // equals the length actually played; callers can use it to time the line.
            return c.length;
        }

        // Klipleri RMS hedefine göre eşitler, tepe değerini sınırlar.
        AudioClip Normalized(AudioClip c)
        {
            // Clips whose gain stays within 5% of 1, or whose data can't be read, are cached as
            // themselves, so later calls also skip the scan.
            if (_normalized.TryGetValue(c, out var cached)) return cached;
            var result = c;
            if (c.loadState != AudioDataLoadState.Loaded) c.LoadAudioData();
            var samples = new float[c.samples * c.channels];
            if (c.GetData(samples, 0))
            {
                double sum = 0; int n = 0; float peak = 0f;
                foreach (var s in samples)
                {
                    var a = Mathf.Abs(s);
                    if (a > peak) peak = a;
                    // Only samples louder than 0.02 count toward the RMS, so silence and quiet
                    // tails don't lower it and inflate the gain.
                    if (a > 0.02f) { sum += s * s; n++; }
                }
                float rms = n > 0 ? (float)Math.Sqrt(sum / n) : 0f;
                // Gain is the smaller of reaching the target RMS and keeping the peak at 0.95.
                // Example: RMS 0.08 and peak 0.5 give min(2.0, 1.9) = 1.9. A near-silent clip gets
                // gain 1.
                float gain = rms > 0.0001f ? Mathf.Min(VoiceTargetRms / rms, VoicePeakLimit / Mathf.Max(peak, 0.0001f)) : 1f;
                if (Mathf.Abs(gain - 1f) > 0.05f)
                {
                    for (int i = 0; i < samples.Length; i++) samples[i] *= gain;
                    result = AudioClip.Create(c.name + "_norm", c.samples, c.channels, c.frequency, false);
                    result.SetData(samples, 0);
                }
            }
            _normalized[c] = result;
            return result;
        }

        public void StopVoice() { if (_voiceSource) _voiceSource.Stop(); }

        void OnContact(FighterController a, FighterController d, MoveData m, bool blocked)
        {
            // Moves with damage of 14 or more, or that knock down, use the heavy sounds, here and
            // in OnAttackStart.
            bool heavy = m.damage >= 14f || m.knockdown;
            if (blocked)
            {
                // Heavy blocks play louder and at a lower pitch than light ones.
                Play(_block, heavy ? 1f : 0.8f, heavy ? 0.85f : 1f);
                return;
            }
            // Küçük el hareketlerinin bir kısmı otantik, gerçek bir YEŞİLÇAM tokadına oynuyor.
            bool useSlap = slap != null && !heavy && m.fx == SpecialFx.None
                           && (m.displayName.Contains("Tokat") || (IsHand(m) && _rng.NextDouble() < 0.3));
            Play(useSlap ? N(slap) : (heavy ? _hitH : _hitL), 1f, 1f);
            if (m.fx == SpecialFx.Fire) Play(N(fireImpact), m.super ? 1f : 0.85f, 1f);
            else if (m.fx == SpecialFx.Electric) Play(N(zap) ?? _zap, 0.8f, 0.85f);
            if (m.knockdown && cartoonFall != null && _rng.NextDouble() < 0.5)
                PlayLater(N(cartoonFall), 0.25f, 0.7f);
            // The crowd reacts to every super, to 45% of heavy hits, and when the defender's
            // ComboTaken is exactly 3. At most one reaction starts in any 3-second window.
            bool crowdReacts = m.super || ((heavy && _rng.NextDouble() < 0.45) || d.ComboTaken == 3);
            if (crowdReacts && Time.unscaledTime > _crowdUntil)
            {
                _crowdUntil = Time.unscaledTime + 3f;
                Play(N(crowdOoh), 0.6f, 1f);
            }
        }

        static bool IsHand(MoveData m)
            => m.hitboxBone == HumanBodyBones.RightHand || m.hitboxBone == HumanBodyBones.LeftHand
            || m.hitboxBone == HumanBodyBones.RightLowerArm || m.hitboxBone == HumanBodyBones.LeftLowerArm;

        /// <summary>
        /// If one clip is null, the other is used; if both are assigned, each has an even chance;
        /// if both are null, the result is null and Play does nothing.
        /// </summary>
        AudioClip Pick(AudioClip a, AudioClip b) => a == null ? N(b) : (b == null ? N(a) : N(_rng.NextDouble() < 0.5 ? a : b));

        AudioClip N(AudioClip c) => c == null ? null : Normalized(c);

        /// <summary>
        /// The delay uses real time, so slow-motion or pause time scales don't stretch it, and the
        /// sound plays at normal pitch.
        /// </summary>
        void PlayLater(AudioClip c, float delay, float vol)
        { if (c != null) StartCoroutine(PlayLaterCo(c, delay, vol)); }
        System.Collections.IEnumerator PlayLaterCo(AudioClip c, float delay, float vol)
        { yield return new WaitForSecondsRealtime(delay); Play(c, vol); }

        /// <summary>
        /// Each fighter's SuperReady value from the previous frame, used to detect when it turns
        /// true.
        /// </summary>
        bool _ready1, _ready2;
        void CheckSuperReady()
        {
            if (sim == null || superReady == null) return;
            bool r1 = sim.fighter1.SuperReady, r2 = sim.fighter2.SuperReady;
            // Matches count as anything except training; when match is missing, the sound still
            // plays.
            bool inMatch = !(match != null && match.training);
            // Plays once when either fighter becomes ready, not every frame while ready. If both
            // become ready on the same frame, the sound plays only once.
            if (inMatch && ((r1 && !_ready1) || (r2 && !_ready2))) Play(N(superReady), 0.55f, 1f);
            // The flags update even in training, so a meter that filled during training doesn't
            // trigger the sound later.
            _ready1 = r1; _ready2 = r2;
        }

        void OnAttackStart(FighterController f, MoveData m)
        { bool heavy = m.damage >= 14f || m.knockdown; Play(heavy ? _whooshH : _whooshL, 0.45f, 1f); }
        void OnLanded(FighterController f) => Play(_land, 0.5f, 1f);
        void OnSpecial(FighterController f, MoveData m)
        {
            if (m.fx == SpecialFx.Electric) Play(N(zap) ?? _zap, 0.9f, 1f);
            else Play(N(m.projectile ? fireLaunch : fireImpact) ?? _fire, 0.9f, 1f);
        }

        void OnSuper(FighterController f, MoveData m) => Play(N(superSting) ?? _super, 1f, 1f);
        void OnDeathBlowImpact(bool final) => Play(final ? _dbFinal : _dbHit, 1f, 1f);
        /// <summary>
        /// Menu sounds pass ignorePause so they still play while the AudioListener is paused.
        /// </summary>
        public void PlayMenuMove() => Play(_menuMove, 0.5f, 1f, true);
        public void PlayMenuOk() => Play(_menuOk, 0.6f, 1f, true);

        void Play(AudioClip c, float vol, float pitch = 1f, bool ignorePause = false)
        {
            if (c == null || _pool == null) return;
            // With ten sources, an eleventh overlapping sound takes over the oldest source and
            // cuts it off.
            var src = _pool[_next]; _next = (_next + 1) % _pool.Length;
            src.clip = c; src.volume = vol * GameSettings.SfxVolume;
            // Each play gets a random pitch between 0.94 and 1.06 times the requested pitch, so
            // repeated sounds vary slightly.
            src.pitch = pitch * (0.94f + 0.12f * (float)_rng.NextDouble());
            src.ignoreListenerPause = ignorePause;
            src.Play();
        }

        void Build()
        {
            _whooshL = Trim(whooshLight) ?? Whoosh(0.16f, 2600, 0.5f);
            _whooshH = Trim(whooshHeavy) ?? Whoosh(0.28f, 1500, 0.7f);
            _hitL = Trim(hitLight) ?? Hit(0.18f, 150, body: 0.55f, snap: 0.9f);
            _hitH = Trim(hitHeavy) ?? Hit(0.32f, 110, body: 0.85f, snap: 1.0f);
            _block = Trim(block) ?? Block();
            _ko = Trim(ko) ?? Ko();
            _bell = Trim(bell) ?? Bell(1.6f, 1f);
            _fight = Trim(fightCall) ?? Bell(0.9f, 1.5f);
            _dbHit = Trim(deathBlowHit) ?? Hit(0.40f, 90, body: 1f, snap: 1f);
            _dbFinal = Trim(deathBlowFinal) ?? Ko();
            _land = Trim(land) ?? Hit(0.12f, 70, body: 0.2f, snap: 0.5f);
            _menuMove = Trim(menuMove) ?? Tone(0.05f, 880);
            _menuOk = Trim(menuOk) ?? Tone(0.12f, 1320);
            // Music is not trimmed, because cutting its start or fading its end would change the
            // loop.
            _music = musicClip != null ? musicClip : Music();
            // These three are always synthesized, because they serve as fallbacks when the
            // optional special-move clips are missing.
            _fire = Whoosh(0.55f, 650, 1f);
            _zap = Zap(0.5f);
            _super = SuperSting();
            // These public fields are overwritten with their trimmed copies, so later N and
            // Normalized calls work on the trimmed audio.
            fireLaunch = Trim(fireLaunch);
            zap = Trim(zap);
            fireImpact = Trim(fireImpact);
            slap = Trim(slap);
        }

        // Hazır ses dosyalarının baştaki sessizliğini kırpar, tepe değerine göre normalize eder ve sonunu yumuşatır.
        static AudioClip Trim(AudioClip c)
        {
            if (c == null) return null;
            // GetData only works on decompressed sample data, so streamed or compressed-in-memory
            // clips are used unchanged.
            if (c.loadType != AudioClipLoadType.DecompressOnLoad) return c;
            if (c.loadState != AudioDataLoadState.Loaded) c.LoadAudioData();
            int ch = c.channels; int n = c.samples;
            var d = new float[n * ch];
            if (!c.GetData(d, 0)) return c;
            float peak = 0f;
            for (int i = 0; i < d.Length; i++) peak = Mathf.Max(peak, Mathf.Abs(d[i]));
            if (peak <= 0f) return c;
            // The start is the first frame with a sample, on any channel, that reaches 60% of the peak.
            float thr = peak * 0.6f; int s = 0;
            while (s < d.Length && Mathf.Abs(d[s]) < thr) s++;
            s /= ch;
            // Backs off frequency/200 frames, 5 ms, from the first loud sample, so the attack
            // leading into it is kept; at 44100 Hz that is 220 frames.
            s = Mathf.Max(0, s - c.frequency / 200);
            int e = d.Length - 1;
            while (e > s * ch && Mathf.Abs(d[e]) < peak * 0.003f) e--;
            e /= ch;
            int len = Mathf.Max(1, e - s + 1);
            var nd = new float[len * ch];
            Array.Copy(d, s * ch, nd, 0, nd.Length);
            // Scales the kept audio so its peak is 0.9.
            float g = 0.9f / peak;
            for (int i = 0; i < nd.Length; i++) nd[i] *= g;
            // Fades out over frequency/50 frames, 20 ms or 882 frames at 44100 Hz, or the whole
            // clip if it is shorter. The ramp runs from full level down to exactly zero on the
            // last frame.
            int fade = Mathf.Min(len, c.frequency / 50);
            for (int i = 0; i < fade; i++)
                for (int k = 0; k < ch; k++) nd[(len - 1 - i) * ch + k] *= (float)i / fade;
            var r = AudioClip.Create(c.name + "_trim", len, ch, c.frequency, false);
            r.SetData(nd, 0);
            return r;
        }

        // ---- yedek sentezler ----

        AudioClip Make(string name, float[] d)
        {
            // Every synthesized clip is mono at Rate, so sample index i sits at time i / 44100 s.
            var c = AudioClip.Create(name, d.Length, 1, Rate, false);
            c.SetData(d, 0); return c;
        }

        /// <summary>
        /// Uniform noise in [-1, 1) from the shared seeded generator.
        /// </summary>
        float Noise() => (float)_rng.NextDouble() * 2f - 1f;

        AudioClip SuperSting(float dur = 1.1f)
        {
            int n = (int)(dur * Rate); var d = new float[n];
            float p1 = 0f, p2 = 0f, impactPhase = 0f, fz = 0f;
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / Rate;
                float env0 = Mathf.Clamp01(t / 0.45f);
                // The pitch rises quadratically from 180 Hz to 900 Hz over the first 0.45 s. A
                // second oscillator runs a fifth above, at 1.5 times that pitch.
                float F = 180f + 720f * env0 * env0;
                p1 += Mathf.PI * 2f * F / Rate; p2 += Mathf.PI * 2f * F * 1.5f / Rate;
                // The riser swells linearly until 0.45 s, then dies away quickly. Meanwhile, the
                // impact starts at 0.42 s, so the two overlap briefly.
                float sweep = t < 0.45f ? env0 : Mathf.Exp(-(t - 0.45f) * 14f);
                fz += 0.2f * (Noise() - fz);
                float rise = (Mathf.Sin(p1) * 0.5f + Mathf.Sin(p2) * 0.25f + fz * 0.6f)
                             * sweep * (0.75f + 0.25f * Mathf.Sin(t * 70f));
                float impact = 0f;
                if (t >= 0.42f)
                {
                    float u = t - 0.42f;
                    impactPhase += Mathf.PI * 2f * 70f / Rate;
                    // A 70 Hz body with partials at 2.76 and 5.4 times, the same ratios as Bell,
                    // decaying over about a second.
                    impact = (Mathf.Sin(impactPhase) + 0.5f * Mathf.Sin(impactPhase * 2.76f) + 0.25f * Mathf.Sin(impactPhase * 5.4f))
                         * Mathf.Exp(-u * 3.2f) * 0.9f;
                }
                // Tanh soft-clips the sum, so the output never exceeds 0.85 in magnitude.
                d[i] = (float)Math.Tanh((rise + impact) * 1.3f) * 0.85f;
            }
            return Make("super", d);
        }

        // Elektrik: açık ark, nadir çatlaklarla.
        AudioClip Zap(float dur = 0.5f)
        {
            int n = (int)(dur * Rate); var d = new float[n];
            float p = 0f, crack = 0f;
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / Rate;
                // A 10 ms linear attack, then exponential decay.
                float env = Mathf.Min(1f, t / 0.01f) * Mathf.Exp(-t * 4f);
                p += Mathf.PI * 2f * (100f + 30f * Mathf.Sin(t * 47f)) / Rate;
                // The sign of the sine makes a square-like buzz around a carrier that wobbles
                // between 70 and 130 Hz.
                float buzz = Mathf.Sign(Mathf.Sin(p)) * 0.35f + Mathf.Sin(p * 3f) * 0.15f;
                // On average a crack starts on 0.4% of samples, about 176 times a second at 44100
                // Hz. Each one raises the noise level, then decays by 0.5% per sample.
                if (_rng.NextDouble() < 0.004) crack = 1f;
                crack *= 0.995f;
                d[i] = (buzz + Noise() * (0.25f + 0.6f * crack)) * env * 0.8f;
            }
            return Make("zap", d);
        }

        AudioClip Whoosh(float dur, float cutoff, float amp)
        {
            int n = (int)(dur * Rate); var d = new float[n];
            float a = 0f, b = 0f;
            for (int i = 0; i < n; i++)
            {
                // Unlike the other generators, t here runs from 0 to 1 over the clip, so the
                // envelope and sweep scale with duration.
                float t = (float)i / n;
                // The envelope peaks at about 31% of the clip, where t^0.6 reaches 0.5, giving a
                // fast rise and a longer tail.
                float env = Mathf.Sin(Mathf.PI * Mathf.Pow(t, 0.6f));
                // cutoff sweep: gelişen his
                float fc = cutoff * (0.4f + 0.9f * Mathf.Sin(Mathf.PI * t));
                // Standard one-pole low-pass coefficient for cutoff fc. Example: with cutoff 2600,
                // fc peaks at 3380 Hz mid-clip.
                float ai = 1f - Mathf.Exp(-2f * Mathf.PI * fc / Rate);
                a += ai * (Noise() - a);
                b += ai * (a - b);
                // Subtracting half of the second, smoother stage removes some of the low end from
                // the first.
                float hp = a - b * 0.5f;
                d[i] = hp * env * amp * 2.2f;
            }
            return Make("Whoosh", d);
        }

        AudioClip Hit(float dur, float baseHz, float body, float snap)
        {
            int n = (int)(dur * Rate); var d = new float[n];
            float ph = 0f, lp = 0f;
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / Rate;
                // The pitch starts at 3.5 times baseHz and falls quickly toward baseHz.
                float f = baseHz * (1f + 2.5f * Mathf.Exp(-t * 40f));
                ph += Mathf.PI * 2f * f / Rate;
                // The body decays by e^-9 over the clip whatever its duration, while the noise
                // crack fades within a few tens of milliseconds.
                float thump = Mathf.Sin(ph) * Mathf.Exp(-t * (9f / dur)) * body;
                lp += 0.35f * (Noise() - lp);
                float crack = lp * Mathf.Exp(-t * 55f) * snap;
                float s = (thump + crack) * 1.6f;
                d[i] = (float)Math.Tanh(s);
            }
            return Make("Hit", d);
        }

        AudioClip Block()
        {
            int n = (int)(0.14f * Rate); var d = new float[n];
            float bp1 = 0f, bp2 = 0;
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / Rate;
                float nz = Noise();
                // A simple recursive filter on noise gives the scrape its colour, mixed with a 520
                // Hz ring and a 180 Hz knock.
                bp1 = 0.8f * (bp1 + nz - bp2); bp2 = nz;
                float ring = Mathf.Sin(2f * Mathf.PI * 520f * t) * Mathf.Exp(-t * 45f);
                float c1 = Mathf.Sin(2f * Mathf.PI * 180f * t) * Mathf.Exp(-t * 30f);
                d[i] = (bp1 * Mathf.Exp(-t * 70f) * 0.5f + ring * 0.45f + c1 * 0.5f) * 0.8f;
            }
            return Make("Block", d);
        }

        AudioClip Ko()
        {
            int n = (int)(1.3f * Rate); var d = new float[n];
            float ph = 0f, lp = 0f;
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / Rate;
                // The pitch drops from 210 Hz to 70 Hz over the first moments.
                float f = 70f * (1f + 2.0f * Mathf.Exp(-t * 18f));
                ph += Mathf.PI * 2f * f / Rate;
                float thump = Mathf.Sin(ph) * Mathf.Exp(-t * 3.2f);
                lp += 0.08f * (Noise() - lp);
                float grain = lp * Mathf.Exp(-t * 4f) * 2.5f;
                // The clamp applies after grain is computed, so it bounds the filter state for the
                // next sample.
                lp = Mathf.Clamp(lp, -1f, 1f);
                float thud = Noise() * Mathf.Exp(-t * 40f) * 0.8f;
                d[i] = (float)Math.Tanh((thump + grain + thud) * 1.8f) * 0.95f;
            }
            return Make("KO", d);
        }

        AudioClip Bell(float dur, float pitch)
        {
            int n = (int)(dur * Rate); var d = new float[n];
            var parts = new[] { 1f, 2.76f, 5.4f, 8.93f };
            var amps = new[] { 1f, 0.55f, 0.3f, 0.15f };
            // The fight call uses pitch 1.5, so its fundamental is 630 Hz against 420 Hz for the
            // round bell.
            float f0 = 420f * pitch;
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / Rate;
                float s = 0f;
                for (int k = 0; k < parts.Length; k++)
                    s += Mathf.Sin(Mathf.PI * 2f * f0 * parts[k] * t) * amps[k] * Mathf.Exp(-t * (2.2f + 1.6f * k) / dur);
                float strike = Noise() * Mathf.Exp(-t * 120f) * 0.3f;
                // The 2.5 ms attack ramp avoids a click at the start.
                d[i] = (s * 0.38f + strike) * Mathf.Min(1f, t * 400f);
            }
            return Make("Bell", d);
        }

        AudioClip Tone(float dur, float hz)
        {
            int n = (int)(dur * Rate); var d = new float[n];
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / Rate;
                // A 1.25 ms attack, then decay by e^-6 over the tone's duration, at amplitude 0.4.
                d[i] = Mathf.Sin(Mathf.PI * 2f * hz * t) * Mathf.Exp(-t * 6f / dur) * 0.4f * Mathf.Min(1f, t * 800f);
            }
            return Make("Tone", d);
        }

        AudioClip Music()
        {
            float bpm = 98f; float beat = 60f / bpm;
            float step = beat / 4f;                                 // 1/16 nota
            int bars = 8, steps = bars * 16;
            // At 98 BPM a sixteenth step is exactly 6750 samples, so 128 steps come to about
            // 864,000 samples, roughly 19.6 s.
            int len = (int)(steps * step * Rate);
            var d = new float[len];
            var scale = new[] { 0f, 1f, 4f, 5f, 7f, 8f, 10f, 12f };
            float root = 146.83f;                                  // D3
            float Hz(int deg, int oct)
            {
                // Degrees outside 0–6 wrap into the scale and carry into the octave. Example:
                // degree 8 at octave 1 gives index 1 at octave 2, root × 2^(25/12). Negative
                // degrees use the floor, so they move down an octave.
                int idx = ((deg % 7) + 7) % 7; int o = oct + Mathf.FloorToInt(deg / 7f);
                return root * Mathf.Pow(2f, (scale[idx] + 12f * o) / 12f);
            }
            // Ritim
            string beatPattern = "D..kT.k.D.D.T.k.";
            for (int s = 0; s < steps; s++)
            {
                // Each character is one sixteenth and '.' is a rest. D is a low 85 Hz drum, while
                // T and k are higher, noisier hits.
                char c = beatPattern[s % 16];
                int at = (int)(s * step * Rate);
                if (c == 'D') AddDrum(d, at, 85f, 0.22f, 0.9f, 0.05f);
                else if (c == 'T') AddDrum(d, at, 380f, 0.08f, 0.45f, 0.55f);
                else if (c == 'k') AddDrum(d, at, 520f, 0.05f, 0.25f, 0.45f);
            }
            // Bas
            int[] bass = { 0, 0, 3, 0, 4, 3, 1, 0 };
            for (int bb = 0; bb < bars; bb++)
                for (int s = 0; s < 4; s++)
                {
                    // Bass plucks fall on the first and third beat of each bar, using that bar's
                    // entry in bass, one octave below the root's octave.
                    if (s == 1 || s == 3) continue;                // sızlama için boşluk
                    AddPluck(d, (int)((bb * 16 + s * 4) * step * Rate), Hz(bass[bb], -1), beat * 1.6f, 0.32f, 0.996f);
                }
            // Melodi: (derece, uzunluk(1/16)).
            var mel = new[,] {
                {7,2},{6,2},{5,2},{4,6},{5,2},{4,2},{3,2},{2,2},
                {1,4},{2,4},{0,8},{4,2},{5,2},{6,4},{7,4},{8,4},
                {7,2},{6,2},{5,4},{4,4},{2,2},{1,2},{0,12},
            };
            int t16 = 16;                                           // melodi 2. ölçüde başlar
            // The note lengths total 80 sixteenths, so the melody runs from bar 2 to the end of
            // bar 6, and the last two bars carry only drums and bass.
            for (int i = 0; i < mel.GetLength(0) && t16 < steps; i++)
            {
                int deg = mel[i, 0]; int len16 = mel[i, 1];
                float hz = Hz(deg, 1);
                // Each note rings 0.25 s past its length. Notes of four sixteenths or more get a
                // quieter repeat two steps later.
                AddPluck(d, (int)(t16 * step * Rate), hz, len16 * step + 0.25f, 0.22f, 0.9965f);
                if (len16 >= 4)
                    AddPluck(d, (int)((t16 + 2) * step * Rate), hz, len16 * step, 0.12f, 0.996f);
                t16 += len16;
            }
            // Master kompresyon sınırlama
            float peak = 0.001f;
            for (int i = 0; i < len; i++) peak = Mathf.Max(peak, Mathf.Abs(d[i]));
            for (int i = 0; i < len; i++)
            {
                // A 441-sample (10 ms) ramp at both ends brings the looped clip to zero where it
                // wraps.
                float env = Mathf.Min(1f, (Mathf.Min(i, len - 1 - i)) / 441f);
                d[i] = (float)Math.Tanh(d[i] / peak * 1.3f) * 0.8f * env;
            }
            return Make("Music", d);
        }

        void AddDrum(float[] d, int at, float hz, float dur, float amp, float noise)
        {
            int n = (int)(dur * Rate);
            float ph = 0f;
            for (int i = 0; i < n && at + i < d.Length; i++)
            {
                float t = (float)i / Rate;
                // The drum pitch starts 1.6 times higher and settles to hz within a few
                // milliseconds.
                ph += Mathf.PI * 2f * hz * (1f + 0.6f * Mathf.Exp(-t * 60f)) / Rate;
                float env = Mathf.Exp(-t * 4f / dur);
                // Drums are added into the buffer, not written over it, and any part past its end
                // is dropped.
                d[at + i] += (Mathf.Sin(ph) * (1f - noise) + Noise() * noise * Mathf.Exp(-t * 30f / dur)) * env * amp;
            }
        }

        void AddPluck(float[] d, int at, float hz, float dur, float amp, float decay)
        {
            // Karplus–Strong pluck: a noise-filled delay line one period long. Example: 440 Hz
            // gives 100 samples.
            int n = Mathf.Max(2, Mathf.RoundToInt(Rate / hz));
            var ring = new float[n];
            for (int i = 0; i < n; i++) ring[i] = Noise();
            int total = (int)(dur * Rate);
            int ptr = 0;
            for (int i = 0; i < total && at + i < d.Length; i++)
            {
                int nxt = (ptr + 1) % n;
                float s = ring[ptr];
                // Averaging neighbours and multiplying by decay smooths and dampens the loop,
                // making a string-like decay.
                ring[ptr] = (s + ring[nxt]) * 0.5f * decay;
                ptr = nxt;
                // The last 800 samples, about 18 ms, fade linearly so the note ends without a
                // click.
                float env = i > total - 800 ? (total - i) / 800f : 1f;
                d[at + i] += s * amp * env;
            }
        }
    }
}
