using Unity.Cinemachine;
using UnityEngine;

namespace YesilcamFighters
{
    // Her iki dövüşçünün de her zaman kadrajda kalmasını sağlayan kamera.
    //
    // Kamera, iki dövüşçünün tam orta noktasına bakar ve ikisinin çizgisine
    // (göreli "sağ/sol" eksenine) DİK bir doğruda konumlanır — böylece dövüş,
    // hangi açıyla oynanırsa oynansın kadrajın ortasından okunur. İki
    // dövüşçü birbirinden uzaklaştıkça kamera da geri çekilir; hiçbir noktada
    // birini kadrajın dışına itmez.
    [ExecuteAlways]
    [RequireComponent(typeof(CinemachineCamera))]
    public class FightCameraRig : MonoBehaviour
    {
        [Header("Kadraj")]
        [Tooltip("Kameranın yerden yüksekliği (m).")]
        public float cameraHeight = 1.45f;
        [Tooltip("Kameranın baktığı noktanın yerden yüksekliği (m).")]
        public float lookHeight = 1.05f;
        [Tooltip("Dövüşçülerin dışında ekranın kenarına kalan pay (m).")]
        public float horizontalMargin = 1.4f;
        public float minDistance = 3.8f;
        public float maxDistance = 9f;
        [Tooltip("Dövüşçüler zıpladığında kameranın dikeyde ne kadar takip edeceği (0 = hiç, 1 = tamamen).")]
        [Range(0f, 1f)] public float verticalFollow = 0.5f;

        [Header("Hedefler")]
        public Transform fighterA;
        public Transform fighterB;

        [Header("Yumuşatma")]
        public float positionDamping = 7f;
        public float distanceDamping = 4f;

        // Kamera her zaman Z- tarafından bakar: iki dövüşçü arasındaki açı ne
        // olursa olsun kare aynalanmaz.
        private Vector3 _side = Vector3.back;
        private Vector3 _mid;
        private float _distance;
        private bool _initialized;
        private CinemachineCamera _cm;

        /// <summary>
        /// Returns the horizontal half-width seen per metre of distance: tan(half vertical FOV)
        /// times aspect. With the 40° and 16:9 fallbacks, tan(20°) = 0.364 and 0.364 × 1.778 ≈
        /// 0.647.
        /// </summary>
        private float HalfHorizontalFovTan()
        {
            float fov = _cm != null ? _cm.Lens.FieldOfView : 40f;
            Camera cam = Camera.main;
            float aspect = cam != null ? cam.aspect : 16f / 9f;
            return Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad) * aspect;
        }

        void OnEnable()
        {
            _cm = GetComponent<CinemachineCamera>();
            _initialized = false;
        }

        /// <summary>
        /// This is the widest gap that still fits at maxDistance with the margin on both sides.
        /// With the defaults, 2 × (9 × 0.647 − 1.4) ≈ 8.85 m. It never goes below 0.5 m.
        /// </summary>
        public float MaxFighterSeparation
        {
            get
            {
                float halfTan = HalfHorizontalFovTan();
                return Mathf.Max(0.5f, 2f * (maxDistance * halfTan - horizontalMargin));
            }
        }

        void LateUpdate()
        {
            if (fighterA == null || fighterB == null) return;

            Vector3 a = fighterA.position;
            Vector3 b = fighterB.position;

            Vector3 axis = b - a;
            axis.y = 0f;
            float span = axis.magnitude;
            // When the fighters overlap, the axis falls back to world right instead of dividing by
            // a near-zero length.
            axis = span > 0.001f ? axis / span : Vector3.right;

            Vector3 side = Vector3.Cross(Vector3.up, axis);
            // The perpendicular is flipped so it always points toward −Z.
            Vector3 toward = Vector3.Dot(side, Vector3.back) < 0f ? -side : side;

            Vector3 mid = (a + b) * 0.5f;
            // Dikeyde tam takip etmek yerine, zıplayan dövüşçüyle birlikte biraz
            // yukarı/aşağı kayar; tam pozisyonda kalsaydı havadaki dövüşçü
            // kadrajın kenarına dayanırdı.
            mid.y = Mathf.Max(0f, mid.y) * verticalFollow;

            // Half the span plus the margin must fit across half the view. For a 4 m span, 3.4 /
            // 0.647 ≈ 5.26 m, which is then clamped to [minDistance, maxDistance].
            float requiredHalfWidth = span * 0.5f + horizontalMargin;
            float requiredDistance = Mathf.Clamp(
                requiredHalfWidth / HalfHorizontalFovTan(), minDistance, maxDistance);

            // On the first frame and in edit mode the camera snaps to the target, so it does not
            // drift in from the origin.
            bool instant = !_initialized || !Application.isPlaying;
            float dt = Time.deltaTime;
            // Using 1 − exp(−k·dt) makes smoothing independent of frame rate. At k = 7 and 60 fps,
            // each frame covers about 11% of the remaining gap.
            _side = instant ? toward : Vector3.Slerp(_side, toward,
                1f - Mathf.Exp(-positionDamping * dt)).normalized;
            _mid = instant ? mid : Vector3.Lerp(_mid, mid,
                1f - Mathf.Exp(-positionDamping * dt));
            _distance = instant ? requiredDistance : Mathf.Lerp(_distance, requiredDistance,
                1f - Mathf.Exp(-distanceDamping * dt));
            _initialized = true;

            Vector3 pos = _mid + _side * _distance + Vector3.up * cameraHeight;
            Vector3 look = _mid + Vector3.up * lookHeight;
            transform.SetPositionAndRotation(pos, Quaternion.LookRotation(look - pos, Vector3.up));
        }
    }
}
