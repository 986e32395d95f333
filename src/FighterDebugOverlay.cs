/*
 * Shows a text panel for each fighter and a frame counter at the bottom while F1 has it toggled
 * on. Every OnGUI call reads the simulation and both fighters directly; only the GUI style is kept
 * between calls.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace YesilcamFighters
{
    /// <summary>F1 ile açılan, dövüşçü başına kısa bir teşhis dökümü.</summary>
    public class FighterDebugOverlay : MonoBehaviour
    {
        public FightSimulation sim;
        public bool visible;
        GUIStyle _style;

        void Update()
        {
            if (Keyboard.current != null && Keyboard.current.f1Key.wasPressedThisFrame)
                visible = !visible;
        }

        void OnGUI()
        {
            if (!visible) return;
            if (sim == null || sim.fighter1 == null || sim.fighter2 == null) return;
            // The style is built lazily here because GUI.skin can only be read inside OnGUI.
            if (_style == null)
                _style = new GUIStyle(GUI.skin.box) { alignment = TextAnchor.UpperLeft, fontSize = 14, richText = true };

            Draw(new Rect(10, 170, 320, 170), "P1", sim.fighter1);
            // The P2 panel is right-aligned: its 320 width plus a 10-pixel margin is taken off the
            // screen width.
            Draw(new Rect(Screen.width - 330, 170, 320, 170), "P2", sim.fighter2);

            string hitstop = sim.HitstopRemaining > 0 ? $"  <color=yellow>HITSTOP {sim.HitstopRemaining}</color>" : "";
            GUI.Label(new Rect(Screen.width * 0.5f - 110, Screen.height - 60, 220, 24), $"Kare {sim.Frame}{hitstop}", _style);
            GUI.Label(new Rect(Screen.width * 0.5f - 230, Screen.height - 34, 460, 24),
                "F1 panel · F2 hitbox/hurtbox · F3 girdi · F5 maçı sıfırla", _style);
        }

        void Draw(Rect r, string label, FighterController f)
        {
            string blk = f.IsGuardingHigh ? "<color=cyan>AYAKTA BLOK</color>"
                       : f.IsGuardingLow ? "<color=cyan>EĞİK BLOK</color>" : "-";
            var inp = f.LastInput;
            string move = "-";
            if (f.CurrentMove != null)
            {
                var m = f.CurrentMove;
                // The phase comes from StateFrame. With startup 5 and active 3, frames 0–4 show
                // preparation, 5–7 active, and 8 onward recovery.
                string fr = f.StateFrame < m.startup ? "hazırlık"
                          : f.StateFrame < m.startup + m.active ? "<color=red>AKTİF</color>" : "toparlanma";
                move = $"{m.displayName} [{fr}] i{m.startup} ({m.level})";
            }
            // During hitstun or blockstun, the move text is replaced by elapsed and total stun
            // frames, even if a move is still set.
            if (f.State == FighterState.Hitstun || f.State == FighterState.Blockstun)
                move = $"kilit {f.StateFrame}/{f.StunFrames}";

            // config is tested as a Unity object, so a missing or destroyed config falls back to
            // the GameObject's name.
            GUI.Box(r,
                $"<b>{label} {(f.config ? f.config.displayName : f.name)}</b>   Can: {f.Health:0}/{f.MaxHealth:0}\n" +
                $"Durum: {f.State} ({f.StateFrame})\n" +
                $"Hareket: {move}\n" +
                $"Yön: {(f.Facing > 0 ? "→" : "←")}  Girdi: {inp.Numpad}\n" +
                $"Blok: {blk}\n" +
                $"X: {f.transform.position.x:F2}  Y: {f.transform.position.y:F2}", _style);
        }
    }
}
