// Stand-in for Cinemachine (Unity.Cinemachine), not the package: written from this game's callers.
using UnityEngine;
using UnityEngine.Timeline;

namespace Unity.Cinemachine
{
    public struct LensSettings
    {
        public float FieldOfView;
    }

    /// <summary>A pose and a lens; the brain copies the live one to its camera.</summary>
    public class CinemachineCamera : MonoBehaviour
    {
        static int s_enableCount;

        public LensSettings Lens = new LensSettings { FieldOfView = 40f };

        internal int EnableStamp;

        void OnEnable() { EnableStamp = ++s_enableCount; }
    }

    /// <summary>
    /// After LateUpdate, copies the pose and field of view of the live CinemachineCamera (the most
    /// recently enabled active one) to the Camera on its object. No blends.
    /// </summary>
    public class CinemachineBrain : MonoBehaviour
    {
        /// <summary>Nothing to cancel: the stand-in never blends.</summary>
        public void ResetState() { }

        static CinemachineCamera LiveCamera()
        {
            CinemachineCamera live = null;
            foreach (var v in FindObjectsByType<CinemachineCamera>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (v != null && v.enabled && v.gameObject.activeInHierarchy && (live == null || v.EnableStamp > live.EnableStamp))
                    live = v;
            return live;
        }

        /// <summary>Player loop hook, right after the LateUpdate pass.</summary>
        internal static void StandInAfterLateUpdate()
        {
            CinemachineCamera live = null;
            bool looked = false;
            foreach (var b in FindObjectsByType<CinemachineBrain>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (b == null || !b.enabled || !b.gameObject.activeInHierarchy) continue;
                var cam = b.GetComponent<Camera>();
                if (cam == null) continue;
                if (!looked) { live = LiveCamera(); looked = true; }
                if (live == null) return;
                var t = live.transform;
                cam.transform.SetPositionAndRotation(t.position, t.rotation);
                cam.fieldOfView = live.Lens.FieldOfView;
            }
        }
    }

    /// <summary>Records the impulses asked for; nothing shakes.</summary>
    public class CinemachineImpulseSource : MonoBehaviour
    {
        /// <summary>Stand-in only: the force of the last impulse.</summary>
        public float StandInLastForce { get; private set; }
        /// <summary>Stand-in only: how many impulses were generated.</summary>
        public int StandInImpulseCount { get; private set; }

        public void GenerateImpulseWithForce(float force)
        {
            StandInLastForce = force;
            StandInImpulseCount++;
        }
    }

    public class CinemachineTrack : TrackAsset { }
}
