/*
 * Measures how far the main camera's view reaches past a backdrop renderer found by name, then
 * writes a summary file and destroys its own object. Start locates the backdrop and records the
 * start time. Each LateUpdate casts six viewport rays against a vertical cylinder around the
 * backdrop, turns each hit into an angle and a height overshoot, and keeps per-frame and worst
 * values. Write dumps these once the time limit passes or a death-blow phase has come and gone.
 */
using UnityEngine;
using System.Text;
using System.IO;

namespace YesilcamFighters
{
    /// <summary>
    /// Geçici teşhis: kamera dekorun dışına taşıyor mu? Ekranın köşelerinden ışın
    /// gönderip dekorun kaç derece ya da metre dışına çıkıldığını ölçer ve süre
    /// dolunca bulguları dosyaya yazar.
    /// </summary>
    public class CamProbe : MonoBehaviour
    {
        public float seconds = 12f;
        readonly StringBuilder _sb = new StringBuilder();
        Renderer _backdrop;
        float _t0, _worstL, _worstR, _worstT, _worstB;
        int _frames, _bad;
        /// <summary>
        /// Set once the match enters the DeathBlow phase, so the first later frame in any other
        /// phase ends the measurement.
        /// </summary>
        bool _sawDeathBlow;

        void Start()
        {
            var v = GameObject.Find("IstanbulView");
            _backdrop = v ? v.GetComponent<Renderer>() : null;
            _t0 = Time.time;
        }

        void LateUpdate()
        {
            var cam = Camera.main;
            // Without a main camera or backdrop nothing is measured, and Write is never reached
            // either.
            if (cam == null || _backdrop == null) return;
            var match = Object.FindAnyObjectByType<MatchManager>();
            if (match != null && match.Phase == MatchPhase.DeathBlow) _sawDeathBlow = true;
            // Ölüm darbesi sahnesi bitince ölçümü sonlandır.
            if (_sawDeathBlow && match != null && match.Phase != MatchPhase.DeathBlow) { Write(); return; }
            if (Time.time - _t0 > seconds) { Write(); return; }
            var b = _backdrop.bounds;
            // Işınlar, dekorun merkezinde duran 30 birim yarıçaplı dikey bir silindirle
            // kesiştirilir.
            var c3 = _backdrop.transform.position;
            const float R = 30f;
            float overL = 0, overR = 0, overT = 0, overB = 0; bool parallel = false;
            // The six points are the four viewport corners plus the middle of the left and right
            // edges.
            foreach (var vp in new[] { new Vector3(0, 0), new Vector3(1, 0), new Vector3(0, 1), new Vector3(1, 1), new Vector3(0, .5f), new Vector3(1, .5f) })
            {
                var ray = cam.ViewportPointToRay(vp);
                // Yatay (XZ) düzlemde daire denklemi:
                // |P + t·d - c|² = R²  →  t²(d·d) + 2t(p·d) + (|p|² - R²) = 0
                var vrel = new Vector2(ray.origin.x - c3.x, ray.origin.z - c3.z);
                var vd = new Vector2(ray.direction.x, ray.direction.z);
                float a = Vector2.Dot(vd, vd), bq = 2f * Vector2.Dot(vrel, vd), cq = Vector2.Dot(vrel, vrel) - R * R;
                float dq = bq * bq - 4 * a * cq;
                // An a near zero means the ray is close to vertical; a negative discriminant means
                // the ray's line misses the circle.
                if (a < 1e-6f || dq < 0) { parallel = true; continue; }  // hiç değmiyor
                // The larger root is taken. When the camera stands inside the circle cq is
                // negative, so this root is the positive one where the ray leaves the cylinder
                // ahead of the camera.
                var p = ray.GetPoint((-bq + Mathf.Sqrt(dq)) / (2 * a));
                // Kesişim noktasının silindir etrafındaki açısı.
                float angle = Mathf.Atan2(p.x - c3.x, p.z - c3.z) * Mathf.Rad2Deg;
                // Angles are measured from +Z around the centre, and any beyond ±150° count as
                // overshoot; for example, −160° gives overL = 10.
                if (angle < -150) overL = Mathf.Max(overL, -150 - angle);
                if (angle > 150) overR = Mathf.Max(overR, angle - 150);
                // Height overshoot is measured against the backdrop's world bounds. overB only
                // feeds the worst values, not the bad-frame test.
                overT = Mathf.Max(overT, p.y - b.max.y);
                overB = Mathf.Max(overB, b.min.y - p.y);
            }
            _frames++;
            if (parallel || overL > 0 || overR > 0 || overT > 0)
            {
                _bad++;
                // _bad is incremented first, so only the first 39 offending frames are logged in
                // detail.
                if (_bad < 40) _sb.AppendLine($"t={Time.time - _t0:F2} phase={match?.Phase} cam={cam.transform.position} rot={cam.transform.eulerAngles} fov={cam.fieldOfView:F1} solTaşma={overL:F1}° sağTaşma={overR:F1}° üstTaşma={overT:F1}m paralelIşın={parallel}");
            }
            _worstL = Mathf.Max(_worstL, overL);
            _worstR = Mathf.Max(_worstR, overR);
            _worstT = Mathf.Max(_worstT, overT);
            _worstB = Mathf.Max(_worstB, overB);
        }

        void Write()
        {
            Directory.CreateDirectory("Temp/AutoTest");
            File.WriteAllText("Temp/AutoTest/camprobe.txt",
                $"kare={_frames} taşan={_bad} enKötü sol={_worstL:F1} sağ={_worstR:F1} üst={_worstT:F1} alt={_worstB:F1} bd={_backdrop.bounds.min}..{_backdrop.bounds.max}\n" + _sb);
            // Destroying the object stops further LateUpdate calls, so the file is written once.
            Destroy(gameObject);
        }
    }
}
