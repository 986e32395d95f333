// Stand-in for the Unity engine (UnityEngine.Camera and UnityEngine.Rendering), not the engine: written from this game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    [System.Flags]
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }

    /// <summary>A perspective camera that renders nothing; its rays come from its pose and lens.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public CameraType cameraType { get; set; } = CameraType.Game;
        public float aspect => Screen.height > 0 ? Screen.width / (float)Screen.height : 1f;

        /// <summary>The first enabled camera (creation order) on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in Enabled())
                    if (c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>Enabled cameras on active objects, in creation order.</summary>
        internal static List<Camera> Enabled()
        {
            var list = new List<Camera>();
            foreach (var c in FindObjectsByType<Camera>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (c != null && c.enabled && c.gameObject.activeInHierarchy) list.Add(c);
            return list;
        }

        /// <summary>
        /// Viewport (0,0) bottom-left to (1,1) top-right. The ray starts on the near plane and
        /// points away from the camera through that viewport point (vertical field of view, aspect).
        /// </summary>
        public Ray ViewportPointToRay(Vector3 pos)
        {
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((2f * pos.x - 1f) * tanHalf * aspect, (2f * pos.y - 1f) * tanHalf, 1f);
            Quaternion rot = transform.rotation;
            Vector3 dir = rot * local;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }
    }
}

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        public static event System.Action<ScriptableRenderContext, Camera> beginCameraRendering;

        /// <summary>Player loop hook: raises beginCameraRendering for each enabled game camera on an active object.</summary>
        internal static void StandInRender()
        {
            if (beginCameraRendering == null) return;
            foreach (var c in Camera.Enabled())
                if (c.cameraType == CameraType.Game) beginCameraRendering?.Invoke(default, c);
        }

        /// <summary>Drops every subscriber left over from an earlier scene.</summary>
        internal static void StandInReset() { beginCameraRendering = null; }
    }
}
