/*
 * Runs a timeline-driven finishing cinematic between two fighters. TryStart checks whether the
 * move is allowed, then asks the match to begin it. Play pauses the fight simulation, places both
 * fighters, binds the timeline's tracks and camera references, and starts the director. Update
 * reads director time to fire impacts, shift the attacker's root once, end the match and set the
 * time scale. LateUpdate then drags the victim and places the shot cameras. ResetCinematic undoes
 * the pause, the animator changes and the camera state, and the _active flag gates all per-frame
 * work.
 */
using System;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace YesilcamFighters
{
    /// <summary>
    /// Ölüm vuruşu sinematiği — TIMELINE GÜDÜMLÜ. Süre akışı Timeline'dadır; vuruşların ne yapacağı
    /// (darbe, sarsma, öldürme, geri savurma) DeathBlowData'dan okunur; bu sınıf rakibin sürüklenmesini,
    /// donma/ağır çekimi ve kameraların yerleşimini yürütür.
    /// </summary>
    [DefaultExecutionOrder(-200)]
    public class DeathBlowDirector : MonoBehaviour
    {
        public FightSimulation sim;
        public MatchManager match;
        public FightHUD hud;
        public PlayableDirector director;
        public HitEffects hitEffects;
        public CinemachineImpulseSource impulse;

        [Header("Koşullar")]
        [Range(0f, 1f)] public float healthThreshold = 0.2f;
        [Tooltip("Rakip en fazla bu kadar uzaktaysa ölüm vuruşu çıkar; uzaksa normal ağır yumruk çıkar.")]
        public float maxRange = 3f;

        /// <summary>
        /// This starts at -10 so the first blocked attempt shows its warning at once; after that
        /// the warning is throttled to once per 1.2 unscaled seconds.
        /// </summary>
        private float _lastGuardedMsg = -10f;

        /// <summary>
        /// This stays true after the end is reached (_ended) until ResetCinematic clears it.
        /// </summary>
        public bool IsPlaying => _active;

        /// <summary>Timeline'daki bir Cinemachine anının exposed adı, kamerası ve kameranın
        /// nereye konup nereye bakacağı.</summary>
        [Serializable]
        public class Shot
        {
            [Tooltip("Timeline'daki CinemachineShot'ın exposed adı.")]
            public string name;
            public CinemachineCamera cam;
            public Anchor anchor;
            [Tooltip("x: saldıranın baktığı yöne doğru, y: yukarı, z: kamera tarafı (negatif).")]
            public Vector3 offset;
            public Look look;
            [Tooltip("0 = anında, büyük = hızlı takip.")]
            public float follow = 8f;
        }

        /// <summary>
        /// AttackerStart is the fixed _attStart. Attacker and Victim use that fighter's hips X with
        /// y and z set to 0. Mid uses the X of _mid.
        /// </summary>
        public enum Anchor
        {
            AttackerStart,
            Attacker,
            Victim,
            Mid,
        }

        /// <summary>
        /// Any value not matched in PlaceCameras looks at _mid, which sits at height 1.
        /// </summary>
        public enum Look
        {
            AttackerHead,
            AttackerChest,
            VictimChest,
            Mid,
        }

        /// <summary>
        /// Each shot with a camera gets bound by its name on Play and is switched on and off with
        /// the cinematic.
        /// </summary>
        public Shot[] shots;

        private FighterController _att, _vic;
        private DeathBlowData _data;
        /// <summary>
        /// _ended keeps EndByDeathBlow to one call, _shifted keeps the root shift to one move, and
        /// _finalDone switches LateUpdate from following to knockback.
        /// </summary>
        private bool _active, _ended, _shifted;
        private bool _finalDone;
        /// <summary>
        /// This is the index of the next unfired impact. Update stops at the first impact whose
        /// time is still ahead, so impacts are fired in array order.
        /// </summary>
        private int _impactIndex;

        private Vector3 _attStart;      // Timeline boyunca sabit kök — sahnedeki değer değil

        /// <summary>
        /// These hold the victim's X and the director time at the final hit; knockback is measured
        /// from them.
        /// </summary>
        private float _kbStartX, _kbT0;
        /// <summary>
        /// These are deadlines in unscaled time, so they keep running while the time scale is
        /// lowered.
        /// </summary>
        private float _freezeUntil, _slowUntil;
        private Vector3 _mid;

        /// <summary>Rakibin takibini her karede çıktıya yazar (hata ayıklama için).</summary>
        [NonSerialized] public bool logFollow;

        private void Awake()
        {
            if (director == null) director = GetComponent<PlayableDirector>();
            if (director != null)
            {
                // The timeline only starts from Play, and holds its last frame at the end, so a long
                // frame past the end still reaches the end check in Update.
                director.playOnAwake = false;
                director.extrapolationMode = DirectorWrapMode.Hold;
            }
            // Shot cameras stay off outside the cinematic, so they do not compete with the
            // gameplay camera.
            SetCamsActive(false);
        }

        /// <summary>Projeksiyon denetçisi (salt okuma) — oynatmayı tetiklemez.</summary>
        public bool IsAvailableFor(FighterController f)
        {
            if (_active || f == null || f.opponent == null || match == null) return false;
            if (match.Phase != MatchPhase.Fighting || !match.IsMatchPoint(f)) return false;
            FighterConfig cfg = f.config;
            if (cfg == null || cfg.deathBlow == null || cfg.deathBlow.timeline == null) return false;
            FighterController v = f.opponent;
            return v.Health > 0f && v.Health / v.MaxHealth < healthThreshold && !f.IsDefeated;
        }

        /// <summary>
        /// The checks run in order: availability, X distance, victim state, blocking, and then the
        /// match's consent. Only the blocked case has a side effect, the throttled warning.
        /// </summary>
        public bool TryStart(FighterController attacker)
        {
            if (!IsAvailableFor(attacker)) return false;

            FighterController v = attacker.opponent;
            if (Mathf.Abs(v.transform.position.x - attacker.transform.position.x) > maxRange) return false;

            // Yerdeki, kalkan, nakavt olmuş ya da havadaki rakibe çıkmaz.
            if (v.State == FighterState.Knockdown || v.State == FighterState.GetUp || v.State == FighterState.KO || v.IsAirborne) return false;
            // Bloklayabilen rakibe çıkmaz; oyuncuya bir uyarı gösterilir.
            if (v.CanBlock(HitLevel.Mid) || v.CanBlock(HitLevel.Low))
            {
                // Unscaled time keeps the throttle working whatever the current time scale is.
                if (Time.unscaledTime - _lastGuardedMsg > 1.2f && match.hud != null)
                {
                    match.hud.Announce("KORUNDU!", "Ölüm vuruşu bloklandı", 1f, false, false);
                    _lastGuardedMsg = Time.unscaledTime;
                }
                return false;
            }
            // The match can still refuse, and Play runs only when it accepts.
            if (!match.BeginDeathBlow()) return false;
            Play(attacker);
            return true;
        }

        private void Play(FighterController attacker)
        {
            _att = attacker; _vic = attacker.opponent; _data = attacker.config.deathBlow;
            _active = true; _ended = false; _shifted = false; _finalDone = false; _impactIndex = 0;

            // With the simulation paused, fight logic does not move the fighters while the
            // timeline animates them.
            sim.paused = true;
            _freezeUntil = 0; _slowUntil = 0;
            Time.timeScale = 1f;

            int f = _att.Facing;

            // Saldıran, önünde gereken alan kalacak şekilde arena sınırları içine çekilir.
            float half = sim.arenaHalfWidth - 0.4f;
            float x = _att.transform.position.x;
            if (f * x + _data.requiredSpace > half) x = f * (half - _data.requiredSpace);
            if (f * x < -half) x = -f * half;
            _attStart = new Vector3(x, 0, 0);

            _att.EnterCinematic(_attStart, f);
            // The victim is placed victimDistance ahead of the attacker, facing back toward it.
            _vic.EnterCinematic(new Vector3(x + f * _data.victimDistance, 0, 0), -f);

            // Slot 0 is the attacker and slot 1 the victim. Normal update mode makes the animators
            // advance with scaled time, so the freeze and slow motion set in Update affect them.
            Save(0, _att); Save(1, _vic);

            director.playableAsset = _data.timeline;
            CinemachineBrain brain = Camera.main ? Camera.main.GetComponent<CinemachineBrain>() : null;
            // Cinemachine tracks are bound to the main camera's brain, which is null if there is
            // none. Tracks named "Attacker" or "Victim" are bound to those animators, and other
            // tracks keep their bindings.
            foreach (var pb in _data.timeline.outputs)
            {
                var track = pb.sourceObject as TrackAsset;
                if (track == null) continue;
                if (track is CinemachineTrack) director.SetGenericBinding(track, brain);
                else if (track.name == "Attacker") director.SetGenericBinding(track, _att.anim.animator);
                else if (track.name == "Victim") director.SetGenericBinding(track, _vic.anim.animator);
            }
            // Exposed camera references in the timeline are resolved by Shot.name; shots without a
            // camera are skipped.
            foreach (var s in shots) if (s.cam) director.SetReferenceValue(s.name, s.cam);

            SetCamsActive(true);
            UpdateMid();
            // Snapping here puts each camera straight at its target, so the first frame does not
            // blend from a stale position.
            PlaceCameras(true);
            if (hud) { hud.SetCinematic(true); hud.ClearAnnouncement(); }

            director.time = 0;
            // Rebuilding the graph after the time is reset makes the new asset and bindings take
            // effect before playback starts.
            director.RebuildGraph();
            director.Play();
        }

        // ---- Animator snapshot/restore ------------------------------------

        private struct AnimatorState
        {
            public Animator animator;
            public AnimatorUpdateMode mode;
            public Vector3 localPos;
            public Quaternion localRot;
        }

        /// <summary>
        /// This array is filled by Save and read back by ResetCinematic.
        /// </summary>
        private readonly AnimatorState[] _saved = new AnimatorState[2];

        private void Save(int i, FighterController f)
        {
            Animator a = f.anim.animator;
            _saved[i] = new AnimatorState { animator = a, mode = a.updateMode, localPos = a.transform.localPosition, localRot = a.transform.localRotation };
            a.updateMode = AnimatorUpdateMode.Normal;
            a.speed = 1f;
        }

        // ---- Cleanup -------------------------------------------------------

        /// <summary>Timeline'ı durdurur, animatörleri geri yükler, kameraları kapatır,
        /// zaman ölçeğini ve simülasyonu eski hâline döndürür.</summary>
        public void ResetCinematic()
        {
            // The guard makes repeat calls do nothing.
            if (!_active) return;
            _active = false;
            director.Stop();
            director.playableAsset = null;

            // The timeline may have moved the animator transforms, so the saved local pose and
            // update mode are restored before Rebind resets the animator.
            foreach (var s in _saved)
            {
                if (s.animator == null) continue;
                s.animator.updateMode = s.mode;
                s.animator.transform.localPosition = s.localPos;
                s.animator.transform.localRotation = s.localRot;
                s.animator.Rebind();
            }
            SetCamsActive(false);
            CinemachineBrain brain = Camera.main ? Camera.main.GetComponent<CinemachineBrain>() : null;
            // ResetState clears the brain's blend state, so the gameplay camera does not blend in
            // from a cinematic shot.
            if (brain) brain.ResetState();
            Time.timeScale = 1f;
            sim.paused = false;
            if (hud) hud.SetCinematic(false);
        }

        /// <summary>
        /// Disabling the component only restores the time scale; the rest is left to
        /// ResetCinematic.
        /// </summary>
        private void OnDisable() { if (_active) Time.timeScale = 1f; }

        /// <summary>
        /// The argument is the impact's final flag. It is raised after the effects and before
        /// health is changed.
        /// </summary>
        public event System.Action<bool> OnImpact;

        private void Update()
        {
            if (!_active) return;
            double t = director.time;

            // A long frame can pass several impact times at once, and this loop fires all of them
            // in the same Update.
            while (_impactIndex < _data.impacts.Length && t >= _data.impacts[_impactIndex].time)
                DoImpact(_data.impacts[_impactIndex++]);

            // Saldıranın kökü, kalça kemiğinin ulaştığı X konumuna bir kez taşınır.
            if (!_shifted && _data.rootShiftTime >= 0 && t >= _data.rootShiftTime)
            {
                _shifted = true;
                var a = _att.anim.animator;
                var root = a.GetBoneTransform(HumanBodyBones.Hips);
                Vector3 p = _att.transform.position;
                p.x = root.position.x;
                _att.transform.position = p;
            }

            // With Hold extrapolation the time rests at the duration, and the 0.02 tolerance makes
            // sure the end is caught. The cinematic stays active until ResetCinematic is called.
            if (!_ended && t >= director.duration - 0.02)
            {
                _ended = true;
                match.EndByDeathBlow(_att, _data);
            }

            float rt = Time.unscaledTime;
            // For example, after a final hit at unscaled time 10.0 the scale is 0.05 until 10.1,
            // then slowMoScale until 10.1 + slowMoSeconds, then 1.
            Time.timeScale = rt < _freezeUntil ? 0.05f : rt < _slowUntil ? _data.slowMoScale : 1f;
        }

        private void DoImpact(DeathBlowData.Impact imp)
        {
            var ta = _att.anim.animator.GetBoneTransform(imp.bone);
            var tv = _vic.anim.animator.GetBoneTransform(HumanBodyBones.Chest);
            Vector3 hitPos = ta ? ta.position : _att.transform.position + Vector3.up;
            // The spark moves 35% of the way from the striking bone toward the victim's chest. For
            // example, a fist at x 1 and a chest at x 2 put the spark at x 1.35.
            if (tv) hitPos = Vector3.Lerp(hitPos, tv.position, 0.35f);
            if (hitEffects) hitEffects.Spawn(hitPos, false, true);
            if (impulse && imp.shake > 0) impulse.GenerateImpulseWithForce(imp.shake);
            OnImpact?.Invoke(imp.final);
            if (imp.final)
            {
                _vic.SetHealth(0f);
                _finalDone = true;
                // Geri savrulma, son darbe anındaki konumdan başlar.
                _kbStartX = _vic.transform.position.x;
                _kbT0 = (float)director.time;
                _freezeUntil = Time.unscaledTime + 0.1f;
                _slowUntil = _freezeUntil + _data.slowMoSeconds;
                if (hud) hud.Announce("ÖLÜM VURUŞU!", _data.displayName, 2.2f, false, true);
            }
            else
            {
                // Kalan can, kalan darbelere eşit paylaştırılır.
                int remaining = 0;
                for (int k = _impactIndex; k < _data.impacts.Length; k++) remaining++;
                _vic.SetHealth(_vic.Health - _vic.Health / Mathf.Max(1, remaining + 1));
                _freezeUntil = Time.unscaledTime + 0.06f;
            }
        }


        /// <summary>
        /// This runs after the animators have been evaluated, so the bone positions read here
        /// belong to the current frame.
        /// </summary>
        private void LateUpdate()
        {
            if (!_active) return;
            float t = (float)director.time;

            int f = _att.Facing;
            // Subtracting PushRadius keeps the victim's body, not just its root, inside the arena.
            float limit = sim.arenaHalfWidth - _vic.PushRadius;
            Vector3 p = _vic.transform.position;
            if (_finalDone)
            {
                // Max avoids dividing by zero, and Clamp01 keeps the victim at the full distance
                // once the duration has passed.
                float progress = Mathf.Clamp01((t - _kbT0) / Mathf.Max(0.01f, _data.knockbackDuration));
                // Quadratic ease-out from the final-hit position. Example: halfway through
                // knockbackDuration (progress = 0.5), the victim has covered 0.75 of knockbackDistance.
                p.x = _kbStartX + f * _data.knockbackDistance * (1f - (1f - progress) * (1f - progress));
            }
            else if (_data.followStart >= 0 && t >= _data.followStart && t <= _data.followEnd)
            {
                // Rakip, saldıranın kalçasının ve sıradaki vuran kemiğin önünde tutulur.
                Vector3 target = _att.anim.animator.GetBoneTransform(HumanBodyBones.Hips).position;
                target.x += f * _data.followOffset;
                if (_impactIndex < _data.impacts.Length)
                {
                    var tip = _att.anim.animator.GetBoneTransform(_data.impacts[_impactIndex].bone);
                    if (tip != null)
                    {
                        // Multiplying by f makes "further ahead" a positive value for either
                        // facing, so the target becomes the farther of hips plus offset and the
                        // striking bone plus tipClearance.
                        float req = tip.position.x + f * _data.tipClearance; 
                     if ((req - target.x) * f > 0) target.x = req;
                    }
                }
                if ((target.x - p.x) * f > 0) p.x = target.x;   // Tek yönlü çekme: rakip yalnızca ileri itilir.
            }
            // The clamp applies in every branch, including frames with no follow or knockback.
            p.x = Mathf.Clamp(p.x, -limit, limit);
            _vic.transform.position = p;

            if (logFollow)
            {
                var tip = _att.anim.animator.GetBoneTransform(
                    _impactIndex < _data.impacts.Length ? _data.impacts[_impactIndex].bone : HumanBodyBones.Hips);
                var victimChest = _vic.anim.animator.GetBoneTransform(HumanBodyBones.Chest);
                // The last value is the signed distance from the striking bone to the victim's
                // chest along the facing direction.
                Debug.Log($"[DBFollow] t={t:F2} uç={(tip ? tip.position.x : 0f):F2} rakipKök={p.x:F2} rakipGöğüs={(victimChest ? victimChest.position.x : 0f):F2} fark={((victimChest ? victimChest.position.x : 0f) - (tip ? tip.position.x : 0f)) * f:F2}");
            }

            UpdateMid();
            PlaceCameras(false);
        }

        /// <summary>
        /// The cameras use this point between both hips, placed at height 1 on the z = 0 plane.
        /// </summary>
        private void UpdateMid()
        {
            var ra = _att.anim.animator.GetBoneTransform(HumanBodyBones.Hips);
            var rv = _vic.anim.animator.GetBoneTransform(HumanBodyBones.Hips);
            Vector3 a = ra ? ra.position : _att.transform.position;
            Vector3 v = rv ? rv.position : _vic.transform.position;
            _mid = (a + v) * 0.5f;
            _mid.y = 1f;
            _mid.z = 0;
        }

        // ---- Kameralar ----

        private void PlaceCameras(bool snap)
        {
            if (shots == null) return;
            int f = _att.Facing;
            float dt = Time.deltaTime;

            foreach (var s in shots)
            {
                if (s.cam == null) continue;
                Vector3 a;
                switch (s.anchor)
                {
                    default:                      // Başlangıç
                    case Anchor.AttackerStart: a = _attStart; break;
                    case Anchor.Attacker: a = Flat(_att.anim.animator.GetBoneTransform(HumanBodyBones.Hips), _att.transform); break;
                    case Anchor.Victim: a = Flat(_vic.anim.animator.GetBoneTransform(HumanBodyBones.Hips), _vic.transform); break;
                    case Anchor.Mid: a = new Vector3(_mid.x, 0, 0); break;
                }
                Vector3 wantPos = a + new Vector3(s.offset.x * f, s.offset.y, s.offset.z);

                Vector3 lookAt;
                switch (s.look)
                {
                    case Look.AttackerHead: lookAt = Bone(_att, HumanBodyBones.Head); break;
                    case Look.AttackerChest: lookAt = Bone(_att, HumanBodyBones.Chest); break;
                    case Look.VictimChest: lookAt = Bone(_vic, HumanBodyBones.Chest); break;
                    default: lookAt = _mid; break;
                }

                var tr = s.cam.transform;
                Vector3 pos = snap || s.follow <= 0 ? wantPos : Vector3.Lerp(tr.position, wantPos, 1f - Mathf.Exp(-s.follow * dt));
                Vector3 dir = lookAt - pos;
                // When the camera sits almost on its look target, it keeps its current rotation
                // instead of computing LookRotation from a near-zero vector.
                Quaternion rot = dir.sqrMagnitude > 1e-4f ? Quaternion.LookRotation(dir) : tr.rotation;
                if (!snap && s.follow > 0)
                    rot = Quaternion.Slerp(tr.rotation, rot, 1f - Mathf.Exp(-s.follow * 1.5f * dt));
                tr.SetPositionAndRotation(pos, rot);
            }
        }

        /// <summary>
        /// This keeps only X, so anchors follow a fighter along the arena without its height or
        /// depth.
        /// </summary>
        private static Vector3 Flat(Transform bone, Transform fallback)
        {
            Vector3 p = bone ? bone.position : fallback.position;
            return new Vector3(p.x, 0, 0);
        }

        /// <summary>
        /// Without that bone, this falls back to one unit above the fighter's root.
        /// </summary>
        private static Vector3 Bone(FighterController f, HumanBodyBones b)
        {
            var t = f.anim.animator.GetBoneTransform(b);
            return t ? t.position : f.transform.position + Vector3.up;
        }

        private void SetCamsActive(bool on)
        {
            if (shots == null) return;
            foreach (var s in shots) if (s.cam) s.cam.gameObject.SetActive(on);
        }
    }
}
