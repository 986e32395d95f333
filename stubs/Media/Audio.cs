// Stand-in for the Unity engine (UnityEngine audio), not the engine: written from this game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }

    /// <summary>Holds real interleaved sample data; nothing is decoded or heard.</summary>
    public class AudioClip : Object
    {
        float[] _data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public AudioClipLoadType loadType => AudioClipLoadType.DecompressOnLoad;

        private AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            var c = new AudioClip { samples = Mathf.Max(0, lengthSamples), channels = Mathf.Max(1, channels), frequency = frequency };
            c.name = name;
            c._data = new float[c.samples * c.channels];
            return c;
        }

        public bool LoadAudioData() => true;

        /// <summary>Writes from sample frame offsetSamples on, wrapping to the start of the clip.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || _data.Length == 0) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) _data[Wrap(start + i)] = data[i];
            return true;
        }

        /// <summary>Reads from sample frame offsetSamples on, wrapping to the start of the clip.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || _data.Length == 0) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) data[i] = _data[Wrap(start + i)];
            return true;
        }

        int Wrap(int i) { int n = _data.Length; i %= n; return i < 0 ? i + n : i; }
    }

    /// <summary>Only the global volume and pause; nothing is heard.</summary>
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    /// <summary>
    /// A playback timer: Play runs for clip.length / |pitch| unscaled seconds (until Stop when
    /// looping); the timer stands still while AudioListener.pause unless ignoreListenerPause.
    /// </summary>
    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> Playing = new List<AudioSource>();

        /// <summary>Stand-in only: raised on every Play that starts a clip (the start prints it with --sound).</summary>
        public static event System.Action<AudioSource> StandInPlayed;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool isPlaying { get; private set; }

        double _position; // clip seconds played (frame time times |pitch|)

        public void Play()
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (clip == null) { Stop(); return; }
            _position = 0f;
            isPlaying = true;
            if (!Playing.Contains(this)) Playing.Add(this);
            StandInPlayed?.Invoke(this);
        }

        public void Stop()
        {
            isPlaying = false;
            _position = 0f;
            Playing.Remove(this);
        }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() { Stop(); }

        /// <summary>Player loop hook: advances every playing source by the unscaled frame time.</summary>
        internal static void StandInTick()
        {
            float dt = Time.unscaledDeltaTime;
            for (int i = Playing.Count - 1; i >= 0; i--)
            {
                var s = Playing[i];
                if (s == null) { Playing.RemoveAt(i); continue; }
                if (AudioListener.pause && !s.ignoreListenerPause) continue;
                if (s.clip == null) { s.Stop(); continue; }
                s._position += (double)dt * Mathf.Abs(s.pitch);
                double len = s.clip.length;
                if (s._position < len) continue;
                if (s.loop && len > 0) s._position %= len;
                else s.Stop();
            }
        }

        /// <summary>Clears the playing list and the listener's volume and pause.</summary>
        internal static void StandInReset()
        {
            Playing.Clear();
            AudioListener.volume = 1f;
            AudioListener.pause = false;
        }
    }
}
