// Stand-in for the Unity engine (virtual clock and coroutines), not the engine: written from this game's callers.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A virtual clock: each player-loop frame is 1/60 s of unscaled time.</summary>
    public static class Time
    {
        internal const float FrameSeconds = 1f / 60f;
        internal static double timeD, unscaledTimeD, fixedTimeD;
        internal static bool inFixed;
        static float _delta;

        public static float time => (float)(inFixed ? fixedTimeD : timeD);
        public static float deltaTime => inFixed ? fixedDeltaTime : _delta;
        public static float unscaledTime => (float)unscaledTimeD;
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;
        public static float maximumDeltaTime = 1f / 3f;
        public static int frameCount { get; private set; }

        internal static float Advance()
        {
            // Each player-loop frame here adds a fixed 1/60 s of unscaled time, whatever real time
            // passed; Unity instead reports the measured real time between frames as
            // unscaledDeltaTime.
            unscaledDeltaTime = FrameSeconds;
            unscaledTimeD += FrameSeconds;
            _delta = Mathf.Min(FrameSeconds * timeScale, maximumDeltaTime);
            timeD += _delta;
            frameCount++;
            return _delta;
        }

        internal static void StandInReset()
        {
            timeD = unscaledTimeD = fixedTimeD = 0; _delta = 0f; inFixed = false;
            unscaledDeltaTime = 0f; frameCount = 0;
            fixedDeltaTime = 0.02f; timeScale = 1f; maximumDeltaTime = 1f / 3f;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Realtime, Fixed, Routine }
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Wait kind;
        internal double until;
        internal int setFrame, setFixed;
        internal Coroutine waitOn;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
}
