/*
 * Lists each player's recent input log in a side panel while F3 has it toggled on, and flashes a
 * mark when a fighter's input reports a new recognized motion. Update polls MotionCount every
 * frame, even while hidden, so the flash timers stay current. OnGUI draws under a scale matrix
 * laid out for a 1080-pixel-tall screen.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace YesilcamFighters
{
    /// <summary>
    /// F3 ile açılan, iki oyuncunun son girdilerini (kare sayısı, yön oku, tuşlar) köşelerde
    /// listeleyen hata ayıklama katmanı. Tanınan bir hareket girdisi sarı renkle vurgulanır.
    /// </summary>
    public class InputDisplay : MonoBehaviour
    {
        public FightSimulation sim;
        public bool visible;
        [Tooltip("F1 paneli açıkken girdi listesi onun altına kayar.")]
        public FighterDebugOverlay overlay;

        /// <summary>
        /// The table is indexed by numpad direction 1–9, with 5 as neutral. Index 0 is never
        /// reached because the lookup clamps to 1–9.
        /// </summary>
        static readonly string[] Arrows = { "", "↙", "↓", "↘", "←", "•", "→", "↖", "↑", "↗" };
        static readonly string[] ButtonNames = { "HY", "AY", "HT", "AT" };

        GUIStyle _row, _head, _arrow;
        Texture2D _bg;
        /// <summary>
        /// These hold the last MotionCount seen and the remaining flash time in seconds for each
        /// player.
        /// </summary>
        int _seen1, _seen2;
        float _flash1, _flash2;

        void Update()
        {
            if (Keyboard.current != null && Keyboard.current.f3Key.wasPressedThisFrame)
                visible = !visible;
            if (sim == null) return;
            Track(sim.fighter1, ref _seen1, ref _flash1);
            Track(sim.fighter2, ref _seen2, ref _flash2);
        }

        static void Track(FighterController f, ref int seen, ref float flash)
        {
            if (f == null || f.input == null) return;
            // Any change in MotionCount restarts a 1.2-second flash. The flash decays with
            // unscaled time, so a raised Time.timeScale does not shorten it.
            if (f.input.MotionCount != seen) { seen = f.input.MotionCount; flash = 1.2f; }
            flash = Mathf.Max(0, flash - Time.unscaledDeltaTime);
        }

        void OnGUI()
        {
            if (!visible || sim == null || sim.fighter1 == null || sim.fighter2 == null) return;
            if (_row == null) MakeStyles();

            // Arayüz 1080 piksel yüksekliğe göre ölçeklenir.
            float ratio = Screen.height / 1080f;
            var oldMatrix = GUI.matrix;
            GUI.matrix = Matrix4x4.Scale(new Vector3(ratio, ratio, 1f));
            // bw is the screen width in layout units. For example, a 2560×1440 screen gives a
            // ratio of 1.333 and bw 1920, which puts P2's panel at x 1670.
            float bw = Screen.width / ratio;

            float top = overlay != null && overlay.visible ? 380f : 180f;
            Draw(new Rect(20, top, 230, 640), "P1", sim.fighter1.input, _flash1);
            Draw(new Rect(bw - 250, top, 230, 640), "P2", sim.fighter2.input, _flash2);
            GUI.matrix = oldMatrix;
        }

        void Draw(Rect r, string title, FighterInput input, float flash)
        {
            if (input == null) return;
            // The 578-unit background holds 18 rows of 30 starting 34 below the top (34 + 18×30 =
            // 574).
            GUI.DrawTexture(new Rect(r.x, r.y, r.width, 578f), _bg);
            string pad = input.AssignedPad != null ? "  + kol" : "";
            GUI.Label(new Rect(r.x + 10, r.y + 4, r.width, 26), title + " girdi" + pad, _head);
            if (flash > 0)
            {
                var c = GUI.color;
                GUI.color = new Color(1f, 0.85f, 0.3f, Mathf.Clamp01(flash));
                GUI.Label(new Rect(r.x + 110, r.y + 4, r.width, 26), "↓↘→+AY ✓", _head);
                GUI.color = c;
            }

            for (int i = 0; i < input.LogCount; i++)
            {
                FighterInput.LogEntry e = input.GetLog(i);
                float y = r.y + 34 + i * 30;
                var c = GUI.color;
                // Motion rows are tinted yellow. Other rows fade with age, from full alpha at row
                // 0 toward 0.45 at row 18; row 9, for example, has alpha 0.725. GUI.color is
                // restored after each row so the tint does not carry over.
                if (e.motion) GUI.color = new Color(1f, 0.85f, 0.3f);
                else if (i > 0) GUI.color = new Color(1, 1, 1, Mathf.Lerp(1f, 0.45f, i / 18f));

                GUI.Label(new Rect(r.x + 10, y, 50, 30), e.frames > 99 ? "99+" : e.frames.ToString(), _row);
                GUI.Label(new Rect(r.x + 62, y - 2, 40, 30), Arrows[Mathf.Clamp(e.numpad, 1, 9)], _arrow);
                GUI.Label(new Rect(r.x + 104, y, 130, 30), Buttons(e.pressed), _row);
                GUI.color = c;
            }
        }

        static string Buttons(byte pressed)
        {
            // Bit i selects ButtonNames[i], so pressed 5 (bits 0 and 2) gives "HY+HT". Bits above
            // 3 are ignored.
            if (pressed == 0) return "";
            string s = "";
            for (int i = 0; i < ButtonNames.Length; i++)
                if ((pressed & (1 << i)) != 0) s += (s.Length > 0 ? "+" : "") + ButtonNames[i];
            return s;
        }

        void MakeStyles()
        {
            _bg = new Texture2D(1, 1) { hideFlags = HideFlags.DontSave };
            _bg.SetPixel(0, 0, new Color(0, 0, 0, 0.6f));
            _bg.Apply();

            // The header and arrow styles use a dynamic OS font with fallbacks so the arrow and
            // check glyphs can render. A non-null _row is the sign that this method has already
            // run.
            var symbols = Font.CreateDynamicFontFromOSFont(new[] { "Segoe UI Symbol", "Arial Unicode MS", "Arial" }, 22);
            _row = new GUIStyle(GUI.skin.label) { fontSize = 20, fontStyle = FontStyle.Bold };
            _row.normal.textColor = Color.white;
            _head = new GUIStyle(_row) { fontSize = 18, font = symbols };
            _head.normal.textColor = new Color(0.91f, 0.76f, 0.35f);
            _arrow = new GUIStyle(_row) { fontSize = 24, font = symbols };
        }
    }
}
