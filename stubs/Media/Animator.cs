// Stand-in for the Unity engine (UnityEngine animation), not the engine: written from this game's callers.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, Fixed = 1, UnscaledTime = 2 }

    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot,
        Spine, Chest, Neck, Head, LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm,
        LeftLowerArm, RightLowerArm, LeftHand, RightHand, LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal,
        LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal,
        LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal,
        RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal,
        RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        UpperChest = 54,
        LastBone = 55,
    }

    public static class HumanTrait
    {
        /// <summary>The parent in the plain humanoid chain (every optional bone present); -1 for Hips or an unknown bone.</summary>
        public static int GetParentBone(int i)
        {
            var b = (HumanBodyBones)i;
            switch (b)
            {
                case HumanBodyBones.LeftUpperLeg: case HumanBodyBones.RightUpperLeg: case HumanBodyBones.Spine:
                    return (int)HumanBodyBones.Hips;
                case HumanBodyBones.LeftLowerLeg: return (int)HumanBodyBones.LeftUpperLeg;
                case HumanBodyBones.RightLowerLeg: return (int)HumanBodyBones.RightUpperLeg;
                case HumanBodyBones.LeftFoot: return (int)HumanBodyBones.LeftLowerLeg;
                case HumanBodyBones.RightFoot: return (int)HumanBodyBones.RightLowerLeg;
                case HumanBodyBones.LeftToes: return (int)HumanBodyBones.LeftFoot;
                case HumanBodyBones.RightToes: return (int)HumanBodyBones.RightFoot;
                case HumanBodyBones.Chest: return (int)HumanBodyBones.Spine;
                case HumanBodyBones.UpperChest: return (int)HumanBodyBones.Chest;
                case HumanBodyBones.Neck: case HumanBodyBones.LeftShoulder: case HumanBodyBones.RightShoulder:
                    return (int)HumanBodyBones.UpperChest;
                case HumanBodyBones.Head: return (int)HumanBodyBones.Neck;
                case HumanBodyBones.LeftEye: case HumanBodyBones.RightEye: case HumanBodyBones.Jaw:
                    return (int)HumanBodyBones.Head;
                case HumanBodyBones.LeftUpperArm: return (int)HumanBodyBones.LeftShoulder;
                case HumanBodyBones.RightUpperArm: return (int)HumanBodyBones.RightShoulder;
                case HumanBodyBones.LeftLowerArm: return (int)HumanBodyBones.LeftUpperArm;
                case HumanBodyBones.RightLowerArm: return (int)HumanBodyBones.RightUpperArm;
                case HumanBodyBones.LeftHand: return (int)HumanBodyBones.LeftLowerArm;
                case HumanBodyBones.RightHand: return (int)HumanBodyBones.RightLowerArm;
            }
            // Fingers: 24..38 left, 39..53 right, three bones per finger (proximal, intermediate, distal).
            if (i >= (int)HumanBodyBones.LeftThumbProximal && i <= (int)HumanBodyBones.RightLittleDistal)
            {
                int k = (i - (int)HumanBodyBones.LeftThumbProximal) % 3;
                if (k > 0) return i - 1;
                return i < (int)HumanBodyBones.RightThumbProximal ? (int)HumanBodyBones.LeftHand : (int)HumanBodyBones.RightHand;
            }
            return -1;
        }
    }

    /// <summary>
    /// Keeps what the game sets (state, parameters, speed, update mode, layer weights); no clip
    /// plays, so the rig stays in its pose. The placeholder controller has two layers: base and Guard.
    /// </summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, Transform> _bones = new Dictionary<int, Transform>();
        readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        readonly float[] _layerWeights = { 1f, 0f };

        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; } = AnimatorUpdateMode.Normal;
        public int layerCount => _layerWeights.Length;

        /// <summary>Stand-in only: the state hash last passed to CrossFadeInFixedTime (0 after Rebind).</summary>
        public int StandInState { get; private set; }

        /// <summary>FNV-1a (32 bit) over the UTF-8 bytes: the same number in every run.</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                h ^= b;
                h *= 16777619;
            }
            return unchecked((int)h);
        }

        /// <summary>The descendant Transform named exactly like the bone (cached once found).</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            int id = (int)humanBoneId;
            if (id < 0 || id >= (int)HumanBodyBones.LastBone) return null;
            if (_bones.TryGetValue(id, out var t) && t != null) return t;
            // The bone is found by matching a child's name to the enum name, depth first; Unity
            // maps bones through the humanoid Avatar instead, so here a rig whose bones are named
            // otherwise gives null.
            t = FindDescendant(transform, humanBoneId.ToString());
            if (t != null) _bones[id] = t; else _bones.Remove(id);
            return t;
        }

        static Transform FindDescendant(Transform parent, string name)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                var c = parent.GetChild(i);
                if (c.name == name) return c;
                var d = FindDescendant(c, name);
                if (d != null) return d;
            }
            return null;
        }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            // Duration, layer and offset are ignored and no transition runs, unlike Unity, which
            // blends into the state over fixedTransitionDuration seconds.
            StandInState = stateHashName;
        }

        /// <summary>
        /// Any id is accepted and stored, and GetFloat gives 0 for one never set; Unity keeps only
        /// the parameters its controller defines and logs a warning for any other.
        /// </summary>
        public void SetFloat(int id, float value) => _floats[id] = value;
        public float GetFloat(int id) => _floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetBool(int id, bool value) => _bools[id] = value;

        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex > 0 && layerIndex < _layerWeights.Length) _layerWeights[layerIndex] = weight;
        }

        /// <summary>Back to the controller's defaults: bones looked up again, no state, parameters and layer weights reset.</summary>
        public void Rebind()
        {
            _bones.Clear();
            _floats.Clear(); _bools.Clear();
            _layerWeights[0] = 1f; _layerWeights[1] = 0f;
            StandInState = 0;
        }
    }
}
