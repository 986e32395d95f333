/*
 * Builds the whole fight scene in code and wires every component to the others. Build checks the
 * requested test components, reads the fighter configs and passes Create to StandIn.LoadScene.
 * Create sets a 60 Hz fixed step, then adds the camera and sun, the two fighters, and the
 * simulation and match manager on one object. It then adds the death-blow director and its shots,
 * the HUD, menu, audio, arena and debug components, and any requested test components. Most
 * components reach the one shared FightSimulation and MatchManager through public fields. Fighter
 * builds each bone hierarchy from the left-side Rig table by mirroring it to the right.
 */
using System;
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Playables;

namespace YesilcamFighters.Boot
{
    /// <summary>
    /// The fight scene as the Unity scene held it, built in one scene load with every public reference
    /// wired as the inspector had it. The art is missing: fighters are placeholder humanoid rigs in a
    /// guard pose, textures and the challenge voices are blank.
    /// </summary>
    public sealed class FightScene
    {
        /// <summary>
        /// Assigned only inside Create; the four test-component fields, Soak through CamProbe, stay
        /// null unless Build was given their names.
        /// </summary>
        public FighterController Fighter1, Fighter2;
        public FightSimulation Sim;
        public MatchManager Match;
        public DeathBlowDirector DeathBlow;
        public FightHUD Hud;
        public GameMenu Menu;
        public FightAudio Audio;
        public ArenaAmbience Arena;
        public FightCameraRig CameraRig;
        public Camera MainCamera;
        public InputDisplay InputDisplay;
        public FighterDebugOverlay Overlay;
        public CombatDebugDraw DebugDraw;
        public SoakTester Soak;
        public FrameDataTester FrameData;
        public HitProbe HitProbe;
        public CamProbe CamProbe;

        /// <summary>Test components that --with may add: SoakTester, FrameDataTester, HitProbe, CamProbe.</summary>
        public static readonly string[] TestComponents = { "SoakTester", "FrameDataTester", "HitProbe", "CamProbe" };

        /// <summary>
        /// Every name is checked against TestComponents before anything is created, so an unknown
        /// name throws ArgumentException and no scene load starts. The configs are read before the
        /// load, so a missing or malformed Fighters.json fails here rather than inside Create. The
        /// with array is copied into a list for Create's Contains checks.
        /// </summary>
        public static FightScene Build(params string[] with)
        {
            foreach (var w in with)
                if (Array.IndexOf(TestComponents, w) < 0) throw new ArgumentException($"--with: unknown test component '{w}'");
            var s = new FightScene();
            var configs = FighterData.Load();
            StandIn.LoadScene(() => s.Create(configs, new List<string>(with)));
            return s;
        }

        void Create(FighterConfig[] configs, List<string> with)
        {
            // One fixed step is 1/60 s, the same 60-per-second rate KeyScript.Run uses to turn
            // script seconds into frames.
            Time.fixedDeltaTime = 1f / 60f;

            // The MainCamera tag lets Camera.main find this camera, and the CinemachineBrain
            // drives it from the active CinemachineCamera, such as the death-blow shots.
            var camGo = new GameObject("Main Camera") { tag = "MainCamera" };
            camGo.transform.position = new Vector3(0f, 1.45f, -5f);
            MainCamera = camGo.AddComponent<Camera>();
            camGo.AddComponent<CinemachineBrain>();

            var sunGo = new GameObject("Sun");
            sunGo.transform.rotation = Quaternion.Euler(40f, -30f, 0f);
            var sun = sunGo.AddComponent<Light>();
            sun.type = LightType.Directional;

            // configs[0] always becomes P1 and configs[1] becomes P2; further entries are ignored,
            // and a file with fewer than two fighters throws IndexOutOfRangeException here.
            Fighter1 = Fighter("Fighter1", configs[0], PlayerSlot.P1);
            Fighter2 = Fighter("Fighter2", configs[1], PlayerSlot.P2);

            CameraRig = new GameObject("FightCamera").AddComponent<FightCameraRig>();
            CameraRig.fighterA = Fighter1.transform;
            CameraRig.fighterB = Fighter2.transform;

            // One HitEffects and one impulse source are shared by the simulation and the
            // death-blow director.
            var fx = new GameObject("HitEffects").AddComponent<HitEffects>();
            var impulse = new GameObject("Impulse").AddComponent<CinemachineImpulseSource>();

            // Sim and Match share one GameObject. Their links are filled in stages: Sim.deathBlow
            // once the director exists, and Match.sim and Match.hud once the HUD exists.
            var simGo = new GameObject("FightSimulation");
            Sim = simGo.AddComponent<FightSimulation>();
            Match = simGo.AddComponent<MatchManager>();
            Sim.fighter1 = Fighter1; Sim.fighter2 = Fighter2;
            Sim.cameraRig = CameraRig; Sim.hitEffects = fx; Sim.impulse = impulse;

            var dbGo = new GameObject("DeathBlowDirector");
            var director = dbGo.AddComponent<PlayableDirector>();
            DeathBlow = dbGo.AddComponent<DeathBlowDirector>();
            DeathBlow.sim = Sim; DeathBlow.match = Match; DeathBlow.director = director;
            DeathBlow.hitEffects = fx; DeathBlow.impulse = impulse;
            // Each shot pairs an anchor, an offset from it and a look target; Shot gives every one
            // a follow value of 8.
            DeathBlow.shots = new[]
            {
                Shot("Genis", DeathBlowDirector.Anchor.Mid, new Vector3(0f, 1.4f, -4.5f), DeathBlowDirector.Look.Mid),
                Shot("Yakin", DeathBlowDirector.Anchor.Attacker, new Vector3(-0.8f, 1.5f, -1.8f), DeathBlowDirector.Look.AttackerHead),
                Shot("Son", DeathBlowDirector.Anchor.Victim, new Vector3(1.2f, 1.2f, -2.5f), DeathBlowDirector.Look.VictimChest),
            };
            Sim.deathBlow = DeathBlow;

            // The HUD is the last piece Match and DeathBlow need, so their hud fields are only set
            // from here on.
            Hud = new GameObject("FightHUD").AddComponent<FightHUD>();
            Hud.sim = Sim; Hud.match = Match;
            Match.sim = Sim; Match.hud = Hud;
            DeathBlow.hud = Hud;

            Menu = new GameObject("GameMenu").AddComponent<GameMenu>();
            Menu.sim = Sim; Menu.match = Match;

            Audio = new GameObject("FightAudio").AddComponent<FightAudio>();
            Audio.sim = Sim; Audio.match = Match;

            // BuildArena reads Sim, Match and DeathBlow, so it has to run after those are
            // assigned.
            Arena = BuildArena(sun);

            var debugGo = new GameObject("Debug");
            Overlay = debugGo.AddComponent<FighterDebugOverlay>();
            Overlay.sim = Sim;
            InputDisplay = debugGo.AddComponent<InputDisplay>();
            InputDisplay.sim = Sim; InputDisplay.overlay = Overlay;
            DebugDraw = debugGo.AddComponent<CombatDebugDraw>();
            DebugDraw.sim = Sim;

            // The AutoTest object is created even when nothing was requested. CamProbe gets its
            // own object and no references.
            var testGo = new GameObject("AutoTest");
            if (with.Contains("SoakTester")) { Soak = testGo.AddComponent<SoakTester>(); Soak.sim = Sim; Soak.match = Match; }
            if (with.Contains("FrameDataTester")) { FrameData = testGo.AddComponent<FrameDataTester>(); FrameData.sim = Sim; FrameData.match = Match; }
            if (with.Contains("HitProbe")) { HitProbe = testGo.AddComponent<HitProbe>(); HitProbe.attacker = Fighter1; HitProbe.defender = Fighter2; }
            if (with.Contains("CamProbe")) CamProbe = new GameObject("CamProbe").AddComponent<CamProbe>();
        }

        /// <summary>
        /// Makes one named CinemachineCamera object, "Shot_" plus the name, and wraps it in a Shot
        /// with the given placement and a fixed follow of 8.
        /// </summary>
        static DeathBlowDirector.Shot Shot(string name, DeathBlowDirector.Anchor anchor, Vector3 offset, DeathBlowDirector.Look look)
        {
            var cam = new GameObject("Shot_" + name).AddComponent<CinemachineCamera>();
            return new DeathBlowDirector.Shot { name = name, cam = cam, anchor = anchor, offset = offset, look = look, follow = 8f };
        }

        // ------------------------------------------------------------------ fighters

        /// <summary>
        /// Placeholder humanoid in a guard pose, in the model's space (x right, y up, z forward):
        /// each bone's parent and position. Left and right mirror each other.
        /// </summary>
        static readonly (HumanBodyBones bone, HumanBodyBones parent, Vector3 pos)[] Rig =
        {
            (HumanBodyBones.Hips, HumanBodyBones.LastBone, new Vector3(0f, 0.95f, 0f)),
            (HumanBodyBones.Spine, HumanBodyBones.Hips, new Vector3(0f, 1.05f, 0f)),
            (HumanBodyBones.Chest, HumanBodyBones.Spine, new Vector3(0f, 1.18f, 0.01f)),
            (HumanBodyBones.UpperChest, HumanBodyBones.Chest, new Vector3(0f, 1.32f, 0.02f)),
            (HumanBodyBones.Neck, HumanBodyBones.UpperChest, new Vector3(0f, 1.48f, 0.03f)),
            (HumanBodyBones.Head, HumanBodyBones.Neck, new Vector3(0f, 1.6f, 0.04f)),
            (HumanBodyBones.LeftShoulder, HumanBodyBones.UpperChest, new Vector3(-0.07f, 1.42f, 0.02f)),
            (HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftShoulder, new Vector3(-0.19f, 1.4f, 0.02f)),
            (HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftUpperArm, new Vector3(-0.22f, 1.18f, 0.2f)),
            (HumanBodyBones.LeftHand, HumanBodyBones.LeftLowerArm, new Vector3(-0.12f, 1.34f, 0.36f)),
            (HumanBodyBones.LeftUpperLeg, HumanBodyBones.Hips, new Vector3(-0.1f, 0.9f, 0f)),
            (HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftUpperLeg, new Vector3(-0.12f, 0.5f, 0.1f)),
            (HumanBodyBones.LeftFoot, HumanBodyBones.LeftLowerLeg, new Vector3(-0.13f, 0.09f, 0.02f)),
            (HumanBodyBones.LeftToes, HumanBodyBones.LeftFoot, new Vector3(-0.13f, 0.04f, 0.14f)),
        };

        /// <summary>
        /// Makes a root object with a child "Model" that holds the Animator, builds the bone
        /// transforms under the model, and adds input, animator and hurtbox components that point
        /// at that Animator. The config passed in is changed in place, so the entry in the configs
        /// array gets the new voice clip and a victory pose set to true.
        /// </summary>
        static FighterController Fighter(string name, FighterConfig config, PlayerSlot slot)
        {
            var go = new GameObject(name);
            var model = new GameObject("Model");
            model.transform.SetParent(go.transform, false);
            var animator = model.AddComponent<Animator>();
            var bones = new Dictionary<HumanBodyBones, (Transform t, Vector3 pos)>();
            // Each Rig row is built as listed (side 1) and again mirrored (side -1), except rows
            // on the centre line. For example, LeftUpperArm at (-0.19, 1.4, 0.02) also gives
            // RightUpperArm at (0.19, 1.4, 0.02), parented to RightShoulder.
            foreach (var (bone, parent, pos) in Rig)
                foreach (int side in new[] { 1, -1 })
                {
                    if (side < 0 && pos.x == 0f) continue;
                    var b = side < 0 ? Mirror(bone) : bone;
                    var p = side < 0 ? Mirror(parent) : parent;
                    var at = new Vector3(pos.x * side, pos.y, pos.z);
                    var t = new GameObject(b.ToString()).transform;
                    // A parent must come earlier in Rig to be found. Hips names LastBone, which is
                    // never added, so it becomes the root under Model. Table positions are in
                    // model space, so each local position is the bone's position minus its
                    // parent's: Spine (0, 1.05, 0) under Hips (0, 0.95, 0) gets (0, 0.1, 0).
                    bool root = !bones.TryGetValue(p, out var pp);
                    t.SetParent(root ? model.transform : pp.t, false);
                    t.localPosition = root ? at : at - pp.pos;
                    // The model-space position is kept so later children can subtract it.
                    bones[b] = (t, at);
                }

            var f = go.AddComponent<FighterController>();
            f.input = go.AddComponent<FighterInput>();
            f.input.slot = slot;
            f.anim = go.AddComponent<FighterAnimator>();
            f.anim.animator = animator;
            f.hurtboxes = go.AddComponent<Hurtboxes>();
            f.hurtboxes.animator = animator;
            // 66150 samples at 44100 Hz on one channel make a 1.5 s clip named after displayName.
            config.challengeVoice = AudioClip.Create("Meydan_" + config.displayName, 66150, 1, 44100, false);
            config.victoryPose = true;
            f.config = config;
            return f;
        }

        /// <summary>
        /// Swaps a leading "Left" for "Right" and parses the result back into the enum, e.g.
        /// LeftLowerArm to RightLowerArm. Other bones are returned unchanged.
        /// </summary>
        static HumanBodyBones Mirror(HumanBodyBones b)
        {
            string n = b.ToString();
            return n.StartsWith("Left") ? (HumanBodyBones)Enum.Parse(typeof(HumanBodyBones), "Right" + n.Substring(4)) : b;
        }

        // ------------------------------------------------------------------ arena

        static Texture2D Blank() => new Texture2D(4, 4);

        /// <summary>A blank spectator sheet: one plain block for the normal pose, one for the reaction.</summary>
        static Texture2D SpectatorSheet()
        {
            var t = new Texture2D(32, 32);
            // Rows 2 to 29 get white in columns 3 to 12 and 19 to 28: two 10-pixel-wide blocks,
            // one in each half of the sheet. The other pixels are left as created.
            for (int y = 2; y < 30; y++)
                for (int x = 0; x < 32; x++)
                    if ((x > 2 && x < 13) || (x > 18 && x < 29)) t.SetPixel(x, y, Color.white);
            t.Apply();
            return t;
        }

        /// <summary>
        /// Every call makes its own Material and blank texture, so no two surfaces share a
        /// material.
        /// </summary>
        static Renderer Plane(string name, PrimitiveType type, Vector3 pos, Vector3 scale, Color color)
        {
            var go = GameObject.CreatePrimitive(type);
            go.name = name;
            go.transform.position = pos;
            go.transform.localScale = scale;
            var r = go.GetComponent<Renderer>();
            r.sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { mainTexture = Blank(), color = color };
            return r;
        }

        /// <summary>
        /// Sim, Match, DeathBlow and the sun are copied into ArenaAmbience, so those fields must
        /// already be set. Both the backdrop and the arena entries get blank textures.
        /// </summary>
        ArenaAmbience BuildArena(Light sun)
        {
            var a = new GameObject("ArenaAmbience").AddComponent<ArenaAmbience>();
            a.sim = Sim; a.match = Match; a.deathBlow = DeathBlow; a.sun = sun;
            a.spriteShader = Shader.Find("Yesilcam/Sprite");
            a.backdrop = Plane("IstanbulView", PrimitiveType.Quad, new Vector3(0f, 5f, 30f), new Vector3(60f, 30f, 1f), Color.white);
            a.dayTexture = Blank(); a.sunsetTexture = Blank(); a.nightTexture = Blank();
            a.floor = Plane("Floor", PrimitiveType.Cube, new Vector3(0f, -0.05f, 0f), new Vector3(16f, 0.1f, 6f), Color.white);
            a.parapet = new[] { Plane("Parapet", PrimitiveType.Cube, new Vector3(0f, 0.5f, 3f), new Vector3(16f, 1f, 0.3f), new Color(.8f, .75f, .68f)) };
            var kinds = (ArenaAmbience.SpectatorKind[])Enum.GetValues(typeof(ArenaAmbience.SpectatorKind));
            a.spectators = new ArenaAmbience.SpectatorDef[kinds.Length];
            // One spectator per SpectatorKind value, 2 units apart from x = -5: index 0 at -5,
            // index 3 at 1. Kedi is 0.4 high and every other kind 1.6.
            for (int i = 0; i < kinds.Length; i++)
                a.spectators[i] = new ArenaAmbience.SpectatorDef
                {
                    kind = kinds[i], texture = SpectatorSheet(),
                    position = new Vector3(-5f + i * 2f, 0f, 3.6f), height = kinds[i] == ArenaAmbience.SpectatorKind.Kedi ? 0.4f : 1.6f,
                };
            // Two arenas; only the second sets sea.
            a.arenas = new[]
            {
                new ArenaAmbience.ArenaDef { name = "ESKİ HAMAM", day = Blank(), sunset = Blank(), night = Blank(), floor = Blank() },
                new ArenaAmbience.ArenaDef { name = "LİMAN", day = Blank(), sunset = Blank(), night = Blank(), floor = Blank(), sea = true },
            };
            return a;
        }
    }
}
