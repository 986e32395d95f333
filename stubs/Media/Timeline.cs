// Stand-in for the Unity engine (UnityEngine.Playables) and the Timeline package (UnityEngine.Timeline), not the engine: written from this game's callers.
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }

    public class PlayableAsset : ScriptableObject { }

    public struct PlayableBinding
    {
        public Object sourceObject { get; internal set; }
    }

    /// <summary>
    /// A clock over a TimelineAsset: while playing, time advances by the scaled frame time once per
    /// frame after Update. Bindings and reference values are only recorded; no track is evaluated.
    /// </summary>
    public class PlayableDirector : Behaviour
    {
        static readonly List<PlayableDirector> Playing = new List<PlayableDirector>();

        readonly Dictionary<Object, Object> _bindings = new Dictionary<Object, Object>();
        readonly Dictionary<string, Object> _references = new Dictionary<string, Object>();
        bool _playing;

        public PlayableAsset playableAsset { get; set; }
        public bool playOnAwake { get; set; } = true;
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;
        public double time { get; set; }
        public double duration => playableAsset is TimelineAsset t ? t.duration : 0.0;

        void Awake() { if (playOnAwake && playableAsset != null) Play(); }

        public void Play()
        {
            if (playableAsset == null) return;
            _playing = true;
            if (!Playing.Contains(this)) Playing.Add(this);
        }

        public void Stop()
        {
            _playing = false;
            time = 0;
            Playing.Remove(this);
        }

        /// <summary>Nothing to rebuild: bindings are read where they are recorded.</summary>
        public void RebuildGraph() { }

        public void SetGenericBinding(Object key, Object value) { if (key != null) _bindings[key] = value; }

        public void SetReferenceValue(string id, Object value) { _references[id ?? ""] = value; }

        /// <summary>Player loop hook, after Update and coroutines: advances every playing director.</summary>
        internal static void StandInAdvanceAll()
        {
            float dt = Time.deltaTime;
            for (int i = Playing.Count - 1; i >= 0; i--)
            {
                var d = Playing[i];
                if (d == null || !d._playing) { Playing.RemoveAt(i); continue; }
                if (!d.enabled || !d.gameObject.activeInHierarchy) continue;
                double dur = d.duration;
                double t = d.time + dt;
                if (t >= dur)
                {
                    if (d.extrapolationMode == DirectorWrapMode.Loop && dur > 0) t %= dur;
                    else
                    {
                        t = dur;
                        if (d.extrapolationMode == DirectorWrapMode.None) { d._playing = false; Playing.RemoveAt(i); }
                    }
                }
                d.time = t;
            }
        }

        /// <summary>Forgets every playing director.</summary>
        internal static void StandInReset() { Playing.Clear(); }
    }
}

namespace UnityEngine.Timeline
{
    public class TrackAsset : Playables.PlayableAsset { }

    /// <summary>Tracks and a length; no clips.</summary>
    public class TimelineAsset : Playables.PlayableAsset
    {
        readonly List<TrackAsset> _tracks = new List<TrackAsset>();

        /// <summary>Length in seconds (stand-in: set directly, there are no clips to measure).</summary>
        public double duration { get; set; }

        /// <summary>One binding per track, in creation order; sourceObject is the track.</summary>
        public IEnumerable<Playables.PlayableBinding> outputs
        {
            get
            {
                foreach (var t in _tracks) yield return new Playables.PlayableBinding { sourceObject = t };
            }
        }

        public T CreateTrack<T>(string trackName) where T : TrackAsset, new()
        {
            var t = new T { name = trackName };
            _tracks.Add(t);
            return t;
        }
    }
}
