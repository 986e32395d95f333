/*
 * Parses the command line, reads the optional key script, plugs the requested pads, optionally
 * logs every sound played, builds the scene and plays the script frame by frame. Bad options,
 * unreadable files and malformed script lines end with a one-line message on stderr and exit code
 * 2. KeyScript parses a script into lines sorted by time, and Run applies each line just before
 * the first frame whose time reaches it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;

namespace YesilcamFighters.Boot
{
    /// <summary>
    /// The start: what the Unity player did. Builds the scene and runs the player loop, fed by a key script.
    ///   dotnet run --project boot -- [--keys FILE] [--seconds N] [--pads N] [--with A,B] [--sound]
    /// A key script line is "SECONDS VERB ARG": press KEY, down KEY, up KEY, click X Y, point X Y, screen.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The invariant culture makes parsed and printed numbers use '.', e.g. "1.50".
            Console.OutputEncoding = Encoding.UTF8;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string keys = null; float seconds = -1f; int pads = 0; bool sound = false;
            var with = new string[0];
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--keys": keys = args[++i]; break;
                        case "--seconds": seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                        case "--pads": pads = int.Parse(args[++i]); break;
                        // Empty pieces are dropped, so "HitProbe,,CamProbe" gives two names. The
                        // names are checked later by FightScene.Build.
                        case "--with": with = args[++i].Split(',', StringSplitOptions.RemoveEmptyEntries); break;
                        case "--sound": sound = true; break;
                        default: throw new ArgumentException($"unknown option '{args[i]}'");
                    }
                }
                var script = keys != null ? KeyScript.Parse(File.ReadAllLines(keys)) : new List<KeyScript.Line>();
                // The script is already sorted, so the default length is the last line's time plus
                // one second: a last line at 4.5 gives 5.5 s, and no script gives 1 s.
                if (seconds < 0f) seconds = (script.Count > 0 ? script[script.Count - 1].time : 0f) + 1f;
                InputStandIn.PlugPads(pads);
                if (sound)
                    AudioSource.StandInPlayed += s =>
                        Console.WriteLine($"[{Time.unscaledTime:F2}] ses: {s.clip.name} ({s.clip.length:F2} sn, ses {s.volume:F2})");
                FightScene.Build(with);
                KeyScript.Run(script, seconds, Console.Out);
                return 0;
            }
            catch (Exception e) when (e is ArgumentException || e is IOException || e is FormatException)
            {
                // Only ArgumentException, IOException and FormatException are turned into this
                // message and exit code 2. FormatException covers bad numbers and every key-script
                // error.
                Console.Error.WriteLine("boot: " + e.Message);
                return 2;
            }
        }
    }

    /// <summary>Plays a key script against the running scene, one player-loop frame at a time.</summary>
    public static class KeyScript
    {
        /// <summary>
        /// time is in seconds of game frames; args holds the words after the verb.
        /// </summary>
        public struct Line { public float time; public string verb; public string[] args; }

        /// <summary>
        /// Text after '#' is dropped and blank lines are skipped. n counts every raw line, so error
        /// messages give the line's place in the file. screen takes no argument, click and point
        /// take two, and the other verbs one. OrderBy is stable, so lines with the same time keep
        /// their file order.
        /// </summary>
        public static List<Line> Parse(IEnumerable<string> lines)
        {
            var list = new List<Line>();
            int n = 0;
            foreach (var raw in lines)
            {
                n++;
                var text = raw.Split('#')[0].Trim();
                if (text.Length == 0) continue;
                // A null separator array splits on any whitespace.
                var parts = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2 || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float t))
                    throw new FormatException($"key script line {n}: expected 'SECONDS VERB ARG'");
                var l = new Line { time = t, verb = parts[1], args = parts.Skip(2).ToArray() };
                int need = l.verb == "screen" ? 0 : l.verb == "click" || l.verb == "point" ? 2 : 1;
                if (!new[] { "press", "down", "up", "click", "point", "screen" }.Contains(l.verb) || l.args.Length != need)
                    throw new FormatException($"key script line {n}: unknown verb or wrong arguments '{text}'");
                list.Add(l);
            }
            return list.OrderBy(l => l.time).ToList();
        }

        /// <summary>Runs frames until `seconds` of game frames have passed or the game quits.</summary>
        public static void Run(List<Line> script, float seconds, TextWriter output)
        {
            int next = 0;
            // The length is rounded to whole 60 Hz frames: 5.5 s gives 330 frames, and frame f
            // stands for time f/60.
            int frames = Mathf.RoundToInt(seconds * 60f);
            for (int f = 0; f < frames && !StandIn.QuitRequested; f++)
            {
                // A line is applied before the frame that reaches its time. The 1e-4 slack lets
                // float rounding still match, so a line at 0.5 runs before frame 30.
                float now = f / 60f;
                while (next < script.Count && script[next].time <= now + 1e-4f) Apply(script[next++], output);
                StandIn.Frame();
            }
            while (next < script.Count && !StandIn.QuitRequested) Apply(script[next++], output);
            // Lines timed after the last frame were applied just above without another frame
            // following. The quit note is printed only when the game asked to quit.
            if (StandIn.QuitRequested) output.WriteLine($"[{Time.unscaledTime:F2}] çıkış");
        }

        /// <summary>
        /// Argument counts were checked by Parse, so x() and y() only parse the numbers, and only
        /// for click and point; a non-number throws FormatException, which Main reports. screen
        /// prints the screen text between marker lines, stamped with unscaled time.
        /// </summary>
        static void Apply(Line l, TextWriter output)
        {
            float x() => float.Parse(l.args[0], CultureInfo.InvariantCulture);
            float y() => float.Parse(l.args[1], CultureInfo.InvariantCulture);
            switch (l.verb)
            {
                case "press": InputStandIn.Press(l.args[0]); break;
                case "down": InputStandIn.Down(l.args[0]); break;
                case "up": InputStandIn.Up(l.args[0]); break;
                case "click": InputStandIn.Click(x(), y()); break;
                case "point": InputStandIn.Point(x(), y()); break;
                case "screen":
                    output.WriteLine($"---- ekran t={Time.unscaledTime:F2}");
                    output.WriteLine(StandInScreen.Text());
                    output.WriteLine("----");
                    break;
            }
        }
    }
}
