/*
 * Keeps a list of capsules spanned between humanoid bones, each tagged with a hurt zone, and tests
 * spheres or swept segments against them. Bone transforms are looked up in Cache and stored in two
 * arrays parallel to the list. GetCapsule reads live bone positions, so the capsules follow the
 * animation each query. Overlaps and Distance both reduce a capsule and the query segment to their
 * closest pair of points, optionally ignoring Z, and subtract both radii to get a signed gap.
 * Overlaps keeps the deepest overlapping capsule for its zone and contact point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace YesilcamFighters
{
    // Vurulabilir bölge haritası: kemikler arasına yerleştirilen kapsüller,
    // her biri kendi bölgesiyle (kafa, gövde, bacaklar).
    public class Hurtboxes : MonoBehaviour
    {
        [Serializable]
        public struct Capsule
        {
            public HumanBodyBones from;
            public HumanBodyBones to;
            public float radius;
            public HurtZone zone;
            [Tooltip("'to' kemiğinin ötesine uzatma (m), ör. kafanın tepesi için.")]
            public float extend;
        }

        public Animator animator;
        [Tooltip("Tüm yarıçapların çarpanı (iri karakterler için büyütün).")]
        public float radiusScale = 1f;
        public bool invulnerable;
        [Tooltip("Vuruş testinde derinlik (Z) farkını yok say. Dövüş tek çizgide geçtiği için duruşun yan dönüklüğü ıskalamaya yol açmasın.")]
        public bool flattenDepth = true;

        public List<Capsule> capsules = new List<Capsule>
        {
            new Capsule { from = HumanBodyBones.Neck, to = HumanBodyBones.Head, radius = 0.12f, zone = HurtZone.Head, extend = 0.12f },
            new Capsule { from = HumanBodyBones.Hips, to = HumanBodyBones.UpperChest, radius = 0.17f, zone = HurtZone.Body },
            new Capsule { from = HumanBodyBones.LeftUpperArm, to = HumanBodyBones.LeftLowerArm, radius = 0.06f, zone = HurtZone.Body },
            new Capsule { from = HumanBodyBones.RightUpperArm, to = HumanBodyBones.RightLowerArm, radius = 0.06f, zone = HurtZone.Body },
            new Capsule { from = HumanBodyBones.LeftUpperLeg, to = HumanBodyBones.LeftFoot, radius = 0.09f, zone = HurtZone.Legs },
            new Capsule { from = HumanBodyBones.RightUpperLeg, to = HumanBodyBones.RightFoot, radius = 0.09f, zone = HurtZone.Legs },
        };

        private Transform[] _from;
        private Transform[] _to;

        void Awake()
        {
            Cache();
        }

        void Cache()
        {
            // Falls back to the first Animator found in children when none is assigned.
            if (animator == null) animator = GetComponentInChildren<Animator>();
            _from = new Transform[capsules.Count];
            _to = new Transform[capsules.Count];
            for (int i = 0; i < capsules.Count; i++)
            {
                // A bone the rig lacks is stored as null, and GetCapsule then reports that capsule
                // as unavailable.
                _from[i] = animator.GetBoneTransform(capsules[i].from);
                _to[i] = animator.GetBoneTransform(capsules[i].to);
                // UpperChest kemiği olmayan modellerde Chest kullanılır.
                if (capsules[i].to == HumanBodyBones.UpperChest && _to[i] == null)
                    _to[i] = animator.GetBoneTransform(HumanBodyBones.Chest);
            }
        }

        public int Count => capsules.Count;

        public bool GetCapsule(int i, out Vector3 a, out Vector3 b, out float r)
        {
            a = b = Vector3.zero;
            r = 0f;
            // The cache is rebuilt when the capsule list has grown or shrunk, which keeps index i
            // valid for both arrays. Changing a capsule's bones without changing the count does
            // not trigger a rebuild.
            if (_from == null || _from.Length != capsules.Count) Cache();
            if (_from[i] == null || _to[i] == null) return false;
            a = _from[i].position;
            b = _to[i].position;
            var c = capsules[i];
            if (c.extend > 0f)
                b += (b - a).normalized * c.extend;
            r = c.radius * radiusScale;
            return true;
        }

        public bool Overlaps(Vector3 center, float radius, out Vector3 contact, out HurtZone zone)
            => Overlaps(center, center, radius, out contact, out zone);

        public float Distance(Vector3 center, float radius) => Distance(center, center, radius);

        public bool Overlaps(Vector3 s0, Vector3 s1, float radius, out Vector3 contact, out HurtZone zone)
        {
            // These are the results when nothing overlaps or the fighter is invulnerable: contact
            // at the segment end s1 and zone Body.
            contact = s1;
            zone = HurtZone.Body;
            if (invulnerable) return false;
            float best = float.MaxValue;
            bool any = false;
            Vector3 f0 = Flat(s0), f1 = Flat(s1);
            for (int i = 0; i < capsules.Count; i++)
            {
                if (!GetCapsule(i, out var a, out var b, out float r)) continue;
                ClosestPointsSegments(f0, f1, Flat(a), Flat(b), out var p, out var q);
                // This is a signed gap, where negative means the surfaces interpenetrate. For
                // example, points 0.2 m apart with capsule radius 0.17 and query radius 0.13 give
                // 0.2 − 0.17 − 0.13 = −0.1.
                float d = Vector3.Distance(q, p) - r - radius;
                // Only overlapping capsules count. A later capsule replaces the current pick only
                // if it is strictly deeper, so ties keep the earlier list entry.
                if (d > 0f || d >= best) continue;
                best = d;
                any = true;
                zone = capsules[i].zone;
                // The contact lies halfway between the two closest points in the flattened plane.
                // Its Z is then set halfway between s1 and the capsule's start bone, restoring the
                // depth that Flat removed.
                contact = Vector3.Lerp(q, p, 0.5f);
                contact.z = Mathf.Lerp(s1.z, a.z, 0.5f);
            }
            return any;
        }

        public float Distance(Vector3 s0, Vector3 s1, float radius)
        {
            float best = float.MaxValue;
            Vector3 f0 = Flat(s0), f1 = Flat(s1);
            for (int i = 0; i < capsules.Count; i++)
            {
                if (!GetCapsule(i, out var a, out var b, out float r)) continue;
                ClosestPointsSegments(f0, f1, Flat(a), Flat(b), out var p, out var q);
                best = Mathf.Min(best, Vector3.Distance(q, p) - r - radius);
            }
            // Returns float.MaxValue when no capsule could be resolved. Unlike Overlaps, it
            // ignores the invulnerable flag.
            return best;
        }

        private static void ClosestPointsSegments(Vector3 p0, Vector3 p1, Vector3 q0, Vector3 q1,
            out Vector3 c, out Vector3 d)
        {
            Vector3 u = p1 - p0, v = q1 - q0, w = p0 - q0;
            float a = Vector3.Dot(u, u), b = Vector3.Dot(u, v), cc = Vector3.Dot(v, v);
            float dd = Vector3.Dot(u, w), e = Vector3.Dot(v, w);
            // Finds the closest points as parameters s on the first segment and t on the second.
            // When both segments are degenerate, the result is simply their start points.
            if (a < 1e-8f && cc < 1e-8f) { c = p0; d = q0; return; }
            float s, t;
            if (a < 1e-8f) { s = 0f; t = Mathf.Clamp01(e / cc); }
            else if (cc < 1e-8f) { t = 0f; s = Mathf.Clamp01(-dd / a); }
            else
            {
                float den = a * cc - b * b;
                // For near-parallel segments den is close to zero, so s is fixed at 0 and t is
                // solved from it. If t leaves [0,1], it is clamped to that end and s is recomputed
                // against it.
                s = den > 1e-8f ? Mathf.Clamp01((b * e - dd * cc) / den) : 0f;
                t = (b * s + e) / cc;
                if (t < 0f) { t = 0f; s = Mathf.Clamp01(-dd / a); }
                else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - dd) / a); }
            }
            c = p0 + u * s;
            d = q0 + v * t;
        }

        private Vector3 Flat(Vector3 v)
        {
            // Zeroing Z projects everything onto the world XY plane, so a hit depends only on
            // horizontal and vertical separation.
            if (flattenDepth) v.z = 0f;
            return v;
        }

        private static Vector3 ClosestPointOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            // The squared length is floored at 1e-6, so a zero-length segment returns a without
            // dividing by zero.
            float t = Vector3.Dot(p - a, ab) / Mathf.Max(ab.sqrMagnitude, 1e-6f);
            return a + ab * Mathf.Clamp01(t);
        }

        void OnDrawGizmosSelected()
        {
            if (animator == null) return;
            Gizmos.color = new Color(0.2f, 1f, 0.3f, 0.8f);
            for (int i = 0; i < capsules.Count; i++)
            {
                var c = capsules[i];
                var a = animator.GetBoneTransform(c.from);
                var b = animator.GetBoneTransform(c.to);
                // Uses the raw bone lookup without the UpperChest-to-Chest fallback, so on rigs
                // lacking UpperChest that capsule is not drawn.
                if (a == null || b == null) continue;
                Vector3 p = a.position, q = b.position;
                if (c.extend > 0f) q += (q - p).normalized * c.extend;
                float r = c.radius * radiusScale;
                Gizmos.DrawWireSphere(p, r);
                Gizmos.DrawWireSphere(q, r);
                Gizmos.DrawLine(p, q);
            }
        }
    }
}
