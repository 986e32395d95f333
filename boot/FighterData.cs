/*
 * Loads the fighter definitions from JSON by reflection. Load parses the file and turns each entry
 * of "fighters" into a FighterConfig through Read. Read recurses on the target field's type: plain
 * values directly, enums by name, arrays element by element, and TimelineAsset through Timeline.
 * Any other type becomes an object whose JSON keys must each name one of its public instance
 * fields.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Timeline;
using Unity.Cinemachine;

namespace YesilcamFighters.Boot
{
    /// <summary>
    /// Reads src/Fighters.json (copied next to the program) into FighterConfig, MoveData and
    /// DeathBlowData instances, as the Unity assets held them: each JSON key is a public field.
    /// A timeline is {"duration": s, "tracks": [{"name": n, "cinemachine": bool}]}.
    /// </summary>
    public static class FighterData
    {
        /// <summary>
        /// Without a path, Fighters.json is read from the program's base directory. Entries are
        /// returned in file order, and FightScene uses the first two.
        /// </summary>
        public static FighterConfig[] Load(string path = null)
        {
            path ??= Path.Combine(AppContext.BaseDirectory, "Fighters.json");
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            var list = doc.RootElement.GetProperty("fighters");
            var result = new FighterConfig[list.GetArrayLength()];
            int i = 0;
            foreach (var e in list.EnumerateArray()) result[i++] = (FighterConfig)Read(e, typeof(FighterConfig));
            return result;
        }

        static object Read(JsonElement e, Type t)
        {
            // Enum values are parsed by name, and case-sensitively. A JSON value of the wrong kind
            // makes the matching Get call throw.
            if (t == typeof(float)) return e.GetSingle();
            if (t == typeof(int)) return e.GetInt32();
            if (t == typeof(bool)) return e.GetBoolean();
            if (t == typeof(string)) return e.GetString();
            if (t.IsEnum) return Enum.Parse(t, e.GetString());
            if (t == typeof(TimelineAsset)) return Timeline(e);
            if (t.IsArray)
            {
                var a = Array.CreateInstance(t.GetElementType(), e.GetArrayLength());
                int i = 0;
                foreach (var x in e.EnumerateArray()) a.SetValue(Read(x, t.GetElementType()), i++);
                return a;
            }
            // The true argument allows a non-public parameterless constructor. Fields missing from
            // the JSON keep whatever the constructor set. An unknown key throws
            // InvalidDataException, so the JSON and the classes must stay in step.
            object o = Activator.CreateInstance(t, true);
            foreach (var p in e.EnumerateObject())
            {
                var f = t.GetField(p.Name, BindingFlags.Public | BindingFlags.Instance)
                        ?? throw new InvalidDataException($"{t.Name} has no field '{p.Name}'");
                f.SetValue(o, Read(p.Value, f.FieldType));
            }
            // A UnityEngine.Object that has a displayName key is given that text as its object
            // name as well.
            if (o is UnityEngine.Object u && e.TryGetProperty("displayName", out var n)) u.name = n.GetString();
            return o;
        }

        /// <summary>
        /// Tracks are created in JSON order. "cinemachine": true gives a CinemachineTrack, and a
        /// missing or false value gives a plain TrackAsset. "duration" and "tracks" are both
        /// required.
        /// </summary>
        static TimelineAsset Timeline(JsonElement e)
        {
            var tl = ScriptableObject.CreateInstance<TimelineAsset>();
            tl.duration = e.GetProperty("duration").GetDouble();
            foreach (var tr in e.GetProperty("tracks").EnumerateArray())
            {
                string name = tr.GetProperty("name").GetString();
                if (tr.TryGetProperty("cinemachine", out var c) && c.GetBoolean()) tl.CreateTrack<CinemachineTrack>(name);
                else tl.CreateTrack<TrackAsset>(name);
            }
            return tl;
        }
    }
}
