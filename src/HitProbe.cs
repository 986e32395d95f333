/*
 * Logs the attack frame, hitbox activity and position, the defender's hurtbox overlap and both
 * fighters' positions every fixed step while the attacker is in its Attack state. When the attack
 * ends, it writes the log as the hitprobe report.
 */
using UnityEngine;
using System.Text;

namespace YesilcamFighters
{
    public class HitProbe : MonoBehaviour
    {
        public FighterController attacker, defender;
        readonly StringBuilder _sb = new StringBuilder();
        bool _wasAttacking;

        void FixedUpdate()
        {
            if (attacker == null || defender == null) return;
            bool attacking = attacker.State == FighterState.Attack;
            if (attacking)
            {
                var hb = defender.GetComponent<Hurtboxes>();
                bool overlaps = hb != null && hb.Overlaps(attacker.HitboxStart, attacker.HitboxCenter,
                    attacker.CurrentMove.hitboxRadius, out _, out _);
                var hips = defender.anim.animator.GetBoneTransform(HumanBodyBones.Hips).position;
                _sb.AppendLine($"f{attacker.StateFrame} act={attacker.HitboxActive} hb={attacker.HitboxCenter:F2} defRoot={defender.transform.position.x:F2} defHips={hips:F2} atkRoot={attacker.transform.position.x:F2} ov={overlaps}");
            }
            // The builder is never cleared, so each later attack appends to the same log and
            // rewrites the full report.
            if (_wasAttacking && !attacking) AutoTestReport.Write("hitprobe", _sb.ToString());
            _wasAttacking = attacking;
        }
    }
}
