/*
 * Builds a screen-space overlay canvas entirely in code during Awake, then refreshes it every
 * LateUpdate from the fighters and the optional match. The display covers health bars with a
 * lagging red trail, super meters, win marks, combo pop-ups, the timer, the round label and a
 * centred announcement. The first time both fighters exist, LateUpdate subscribes to the
 * simulation's contact and super events, which feed the combo text and the super announcement.
 * Other code drives the display through Announce, ClearAnnouncement, SetCinematic, SetVisible,
 * SetMoveList and SnapBars. All animation runs on unscaled time, so it keeps its pace during slow
 * motion.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace YesilcamFighters
{
    /// <summary>
    /// Dövüş ekranı. Tüm öğeler çalışma anında üretilir — sahneye bir adet
    /// boş GameObject sürükleyip FightHUD bileşenini eklemek yeterlidir.
    /// Tasarımın kendisi kod olarak durur, dilediğinizce biçimleştirebilirsiniz.
    /// </summary>
    /// <remarks>
    /// Öğeler, 1920x1080 referanslı bir ekranda çalışma anından belirir.
    /// Sahneye elle eklenecek bir şey yoktur.
    /// </remarks>
    public class FightHUD : MonoBehaviour
    {
        #region Components

        /// <summary>
        /// Both fighters must be assigned before anything updates. Until then LateUpdate returns
        /// early and hooks no events.
        /// </summary>
        public FightSimulation sim;
        /// <summary>
        /// Optional. When null, win counts fall back to zero, the timer and round label are left
        /// untouched, and two win marks are shown.
        /// </summary>
        public MatchManager match;

        #endregion
        #region Visual configuration

        [Header("Görünüm")]
        public Color frameColor = new Color(0.91f, 0.76f, 0.35f);  // pirinç
        public Color backColor = new Color(0.1f, 0.07f, 0.06f, 1f);
        public Color healthColor = new Color(1.0f, 0.83f, 0.25f);
        public Color lowHealthColor = new Color(1.0f, 0.32f, 0.18f);
        public Color chipColor = new Color(0.85f, 0.1f, 0.08f); // kırmızı izi
        /// <summary>
        /// Fraction of max health at or below which the fill switches to lowHealthColor. While
        /// health is above zero it also flickers toward white.
        /// </summary>
        [Range(0, 1)] public float lowHealthThreshold = 0.3f;
        [Tooltip("Hasar izinin beklemeye başlamadan önceki süresi (sn).")] public float chipDelay = 0.5f;
        /// <summary>
        /// Example: with a 0.5 s delay and a speed of 0.7, a drop from 1.0 to 0.3 holds the trail
        /// for 0.5 s and then melts it away in 1 s.
        /// </summary>
        [Tooltip("Hasar izinin erime hızı (bar/sn).")] public float chipSpeed = 0.7f;

        #endregion
        #region Scene/lifecycle state

        /// <summary>
        /// View state for one side: references to that fighter's widgets, plus cached values that
        /// drive the animations and stop text from being rewritten every frame.
        /// </summary>
        class Bar
        {
            public RectTransform fill, chip;
            public Image fillImage;
            public Text name;
            public Text ready;
            public RectTransform meterFill;
            public Image meterImage;
            public Text meterLabel;

            // Vuruş zincirinin büyüyen yazısı: sayı + alay cümlesi, bir an belirip silinir.
            public Text combo;
            public Text comboQuote;
            public CanvasGroup comboGroup;
            public float meterShown;

            public Image[] marks;
            public bool rightSide;
            /// <summary>
            /// The config and CPU flag the name label was last built from. The label text is
            /// regenerated only when either of them changes.
            /// </summary>
            public FighterConfig nameOf;
            public bool nameCpu;
            /// <summary>
            /// Seconds left before the trail starts shrinking. It is reset to chipDelay on every
            /// frame in which health drops, so a fast chain of hits keeps extending the hold.
            /// </summary>
            public float chipHold;
            public float comboT = 99f; // geçmiş olsun ki ilk karede görünmesin
            /// <summary>
            /// shown is last frame's health fraction and is used to detect a drop. chipValue is the
            /// width of the trail, which after each UpdateBar is never narrower than the fill.
            /// </summary>
            public float shown = 1f, chipValue = 1f;
        }

        /// <summary>
        /// Reference resolution for the CanvasScaler. Every position and size in this class is in
        /// these units.
        /// </summary>
        private const float RefW = 1920f;
        private const float RefH = 1080f;
        private const float BarW = 760f;
        private const float BarH = 36f;
        private const float BarTop = 46f;
        /// <summary>
        /// BarTop and BarSide offset each health bar from its top corner. The frame adds 8 units
        /// around the BarW by BarH interior.
        /// </summary>
        private const float BarSide = 70f;

        private Bar _b1, _b2;
        private Text _timer, _roundLabel, _announce, _announceSub;
        private CanvasGroup _announceGroup, _hudGroup;
        private RectTransform _announceRect, _barTop, _barBottom;
        private Font _font;
        private Font _symbolFont;
        private bool _cinematic;
        /// <summary>
        /// _cinematic is the requested state. _cinematicK eases toward it at 3 per second, so a
        /// full transition takes about a third of a second.
        /// </summary>
        private float _cinematicK;
        /// <summary>
        /// Height each letterbox strip reaches once the cinematic blend is complete.
        /// </summary>
        private const float LetterboxH = 130f;

        private float _announceT, _announceDur;
        private bool _announcing;
        /// <summary>
        /// Ensures the simulation events are subscribed exactly once.
        /// </summary>
        private bool _hooked;

        private const float MeterW = 420f;

        /// <summary>
        /// MinValue sentinels force the first LateUpdate to write the timer and round text. After
        /// that, the text changes only when the value changes.
        /// </summary>
        private int _shownSeconds = int.MinValue;
        private int _shownRound = int.MinValue;
        #endregion

        private Text _moveList;
        private RectTransform _moveListBg;
        private GameObject _canvasGo;

        void Awake()
        {
            // Tries the listed OS fonts in order and falls back to Unity's built-in legacy font.
            // The second font is used for labels that show arrows and similar glyphs, and it falls
            // back to the main font.
            _font = Font.CreateDynamicFontFromOSFont(new[] { "Impact", "Arial Black", "Arial", "Segoe UI Symbol" }, 64);
            if (_font == null) _font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            _symbolFont = Font.CreateDynamicFontFromOSFont(new[] { "Segoe UI Symbol", "Segoe UI", "Arial" }, 32);
            if (_symbolFont == null) _symbolFont = _font;
            // Every update and public method dereferences the widgets created here, so Build has
            // to run first.
            Build();
        }

        #region Building the UI

        /// <summary>
        /// The letterboxes and the announcement hang off the root rather than the HUD node. Fading
        /// the HUD in cinematic mode therefore leaves them visible.
        /// </summary>
        void Build()
        {
            var canvasGo = new GameObject("FightHUD_Canvas", typeof(RectTransform));
            _canvasGo = canvasGo;
            canvasGo.transform.SetParent(transform, false);
            // Layer 5 is Unity's built-in UI layer.
            canvasGo.layer = 5;

            var canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Draws above overlay canvases that have a lower sorting order.
            canvas.sortingOrder = 10;

            var scaler = canvasGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(RefW, RefH);
            // Blends width and height matching equally. At 2560x1080, for example, the scale is
            // sqrt(2560/1920 × 1080/1080) ≈ 1.155.
            scaler.matchWidthOrHeight = 0.5f;

            var root = (RectTransform)canvasGo.transform;

            // Sinema şeritleri
            _barTop = Rect(root, "LetterboxTop", new Vector2(0, 1), new Vector2(1, 1), Vector2.zero, Vector2.zero);
            // The strips start at zero height with the pivot on the screen edge, so growing
            // sizeDelta.y in LateUpdate extends them inward.
            _barTop.pivot = new Vector2(0.5f, 1f);
            Img(_barTop, Color.black);
            _barBottom = Rect(root, "LetterboxBottom", new Vector2(0, 0), new Vector2(1, 0), Vector2.zero, Vector2.zero);
            _barBottom.pivot = new Vector2(0.5f, 0f);
            Img(_barBottom, Color.black);

            var hud = Rect(root, "Hud", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            _hudGroup = hud.gameObject.AddComponent<CanvasGroup>();

            _b1 = BuildBar(hud, false);
            _b2 = BuildBar(hud, true);

            // Süre kutusu
            var timerBox = Rect(hud, "TimerBox", new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -28), new Vector2(136, 96));
            Img(timerBox, frameColor);
            // With stretch anchors, a negative sizeDelta insets the child by 4 units on each side,
            // leaving the frame colour visible as a border.
            var inner = Rect(timerBox, "Inner", Vector2.zero, Vector2.one, Vector2.zero, new Vector2(-8, -8));
            Img(inner, backColor);
            _timer = Label(inner, "Timer", 76, TextAnchor.MiddleCenter, Color.white, 2.5f);
            Stretch(_timer.rectTransform);

            _roundLabel = Label(hud, "RoundLabel", 24, TextAnchor.UpperCenter, frameColor, 2.5f);
            Place(_roundLabel.rectTransform, new Vector2(0.5f, 1), new Vector2(0, -130), new Vector2(300, 34));

            // Duyuru
            var announce = Rect(root, "Announce", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 90), new Vector2(1600, 320));
            _announceRect = announce;
            _announceGroup = announce.gameObject.AddComponent<CanvasGroup>();
            // Stays invisible until Announce starts an animation.
            _announceGroup.alpha = 0f;
            _announce = Label(announce, "Main", 160, TextAnchor.MiddleCenter, Color.white, 6f);
            Place(_announce.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0, 40), new Vector2(1600, 200));
            _announceSub = Label(announce, "Sub", 46, TextAnchor.MiddleCenter, frameColor, 3f);
            Place(_announceSub.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0, -90), new Vector2(1600, 64));
        }

        /// <summary>
        /// Builds one side's widgets, mirrored by right: P2 anchors to the top-right corner with
        /// negative x offsets, P1 to the top-left with positive ones. Chip is created before fill
        /// under the same parent, so the fill draws on top and only the part of the red trail
        /// beyond it shows.
        /// </summary>
        Bar BuildBar(RectTransform root, bool right)
        {
            var b = new Bar { rightSide = right };
            var corner = right ? new Vector2(1, 1) : new Vector2(0, 1);
            float x = right ? -BarSide : BarSide;

            // Can barı
            var frame = Rect(root, right ? "P2_Bar" : "P1_Bar", corner, corner, new Vector2(x, -BarTop), new Vector2(BarW + 8, BarH + 8));
            Img(frame, new Color(0, 0, 0, 0.9f));
            Img(Rect(frame, "Edge", Vector2.zero, Vector2.one, Vector2.zero, new Vector2(-4, -4)), frameColor);
            var back = Rect(frame, "Back", Vector2.zero, Vector2.one, Vector2.zero, new Vector2(-8, -8));
            Img(back, backColor);
            b.chip = Rect(back, "Chip", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            Img(b.chip, chipColor);
            b.fill = Rect(back, "Fill", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            b.fillImage = Img(b.fill, healthColor);
            // A child of the fill, so the highlight shrinks together with the health.
            Img(Rect(b.fill, "Shine", new Vector2(0, 0.62f), new Vector2(1, 0.85f), Vector2.zero, Vector2.zero), new Color(1, 1, 1, 0.28f));

            // Ad
            var side = right ? TextAnchor.UpperRight : TextAnchor.UpperLeft;
            b.name = Label(root, right ? "P2_Name" : "P1_Name", 34, side, Color.white, 2.5f);
            Place(b.name.rectTransform, corner, new Vector2(x, -96), new Vector2(BarW * 0.6f, 44));

            // Ölüm vuruşu yazısı
            b.ready = Label(root, right ? "P2_DeathBlowReady" : "P1_DeathBlowReady", 30, side, new Color(1f, 0.25f, 0.15f), 3f);
            b.ready.font = _symbolFont;
            b.ready.fontStyle = FontStyle.Bold;
            // Initial text. UpdateBar rewrites it with the slot's keys once the blow is available
            // and the fighter has input.
            b.ready.text = "ÖLÜM VURUŞU HAZIR!  AĞIR YUMRUK + AĞIR TEKME";
            b.ready.enabled = false;
            Place(b.ready.rectTransform, corner, new Vector2(x, -144), new Vector2(BarW, 40));

            // Zafer işaretleri
            b.marks = new Image[3];
            // Always creates three marks. UpdateBar hides those at indices at or beyond
            // winsToMatch, so a requirement above three still shows only three.
            for (int i = 0; i < b.marks.Length; i++)
            {
                // Marks run inward from 810 units off the corner. P1 gets x = 810, 770 and 730; P2
                // gets the same values negated.
                float mx = 810f - i * 40f;
                if (right) mx = -mx;
                var mark = Rect(root, $"{(right ? "P2" : "P1")}_Win{i + 1}", corner, corner, new Vector2(mx, -112), new Vector2(22, 22));
                // The 45-degree rotation draws each mark as a diamond. UpdateBar recolours only
                // the inner dot.
                mark.localRotation = Quaternion.Euler(0, 0, 45);
                Img(mark, frameColor);
                var dot = Rect(mark, "Dot", Vector2.zero, Vector2.one, Vector2.zero, new Vector2(-6, -6));
                b.marks[i] = Img(dot, backColor);
            }

            // Süper barı
            var bottom = right ? new Vector2(1, 0) : new Vector2(0, 0);
            var meter = Rect(root, right ? "P2_Meter" : "P1_Meter", bottom, bottom, new Vector2(x, 70), new Vector2(MeterW + 8, 30));
            meter.pivot = new Vector2(right ? 1 : 0, 0);
            Img(meter, new Color(0, 0, 0, 0.85f));
            Img(Rect(meter, "Edge", Vector2.zero, Vector2.one, Vector2.zero, new Vector2(-4, -4)), new Color(0.3f, 0.55f, 1f));
            var meterBack = Rect(meter, "Back", Vector2.zero, Vector2.one, Vector2.zero, new Vector2(-8, -8));
            Img(meterBack, backColor);
            b.meterFill = Rect(meterBack, "Fill", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            b.meterImage = Img(b.meterFill, new Color(0.3f, 0.6f, 1f));

            b.meterLabel = Label(root, right ? "P2_MeterLabel" : "P1_MeterLabel", 28, right ? TextAnchor.LowerRight : TextAnchor.LowerLeft, Color.white, 3f);
            b.meterLabel.font = _symbolFont;
            b.meterLabel.fontStyle = FontStyle.Bold;
            var ml = b.meterLabel.rectTransform;
            ml.anchorMin = ml.anchorMax = bottom;
            ml.pivot = new Vector2(right ? 1 : 0, 0);
            ml.anchoredPosition = new Vector2(x, 104);
            ml.sizeDelta = new Vector2(620, 40);

            // Kombo
            var comboAnchor = new Vector2(right ? 1 : 0, 0.5f);
            // The combo panel sits 60 units in from its side edge and 140 above the vertical
            // centre.
            var combo = Rect(root, right ? "P2_Combo" : "P1_Combo", comboAnchor, comboAnchor, new Vector2(right ? -60 : 60, 140), new Vector2(560, 200));
            combo.pivot = new Vector2(right ? 1 : 0, 0.5f);
            b.comboGroup = combo.gameObject.AddComponent<CanvasGroup>();
            // Hidden until OnContact restarts comboT.
            b.comboGroup.alpha = 0f;
            var comboAlign = right ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;
            b.combo = Label(combo, "Count", 84, comboAlign, frameColor, 5f);
            Place(b.combo.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0, 30), new Vector2(560, 110));
            b.comboQuote = Label(combo, "Quote", 40, comboAlign, Color.white, 3f);
            Place(b.comboQuote.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0, -50), new Vector2(560, 56));

            return b;
        }
        #endregion

        #region Combo messages

        // Vuruş zinciri ilerledikçe, onu karşılayan alaycı bir laf da heceler.
        static readonly string[] ComboQuotes = new[]
        {
            "Ayvayı yedin!", "Hapı yuttun!", "Pestilin çıktı!", "Tokadı yedin!",
            "Al sana!", "Paketlendin!", "Dayak cennetten çıkma!", "Bu ne biçim iş!",
            "Afiyet olsun!", "Şamar oğlanı!"
        };
        /// <summary>
        /// Ignores blocked hits and a missing defender. The text goes on the attacker's side: _b1
        /// if the attacker is LeftFighter, otherwise _b2. The defender's ComboTaken includes this
        /// hit, so two hits show only the count, and three or more add a random quote, as in "3
        /// VURUŞ!" followed by a line from the list.
        /// </summary>
        void OnContact(FighterController a, FighterController d, MoveData m, bool blocked)
        {
            if (blocked || d == null) return;
            int n = d.ComboTaken;                        // bu darbeyle birlikte
            var bar = a == sim.LeftFighter ? _b1 : _b2;
            if (n < 2) return;                            // tek vuruş zincir değil
            bar.combo.text = n + " VURUŞ!";
            bar.comboQuote.text = n >= 3 ? ComboQuotes[Random.Range(0, ComboQuotes.Length)] : "";
            // Resetting comboT restarts the pop and fade that UpdateBar plays.
            bar.comboT = 0f;                              // yaşat: bir an belirip silinir
        }
        #endregion
        #region Super announcement

        /// <summary>
        /// Upper-cases with Turkish culture, so a dotted i becomes İ. Shows a gold announcement for
        /// 1.1 s with the fighter's name underneath.
        /// </summary>
        void OnSuper(FighterController f, MoveData m)
        {
            Announce(m.displayName.ToUpper(new CultureInfo("tr-TR")) + "!",
                     MatchManager.NameOf(f), 1.1f, gold: true);
        }
        #endregion


        /// <summary>
        /// Ekranın sol üst köşesinde, oyuncunun elindeki hareketlerin listesi.
        /// </summary>
        public void SetMoveList(string text)
        {
            // Created lazily on the first call, under the HUD group, so the list fades with
            // cinematic mode. Null or empty text hides both the label and its background.
            if (_moveList == null)
            {
                _moveListBg = Rect(_hudGroup.transform, "MoveListBg", new Vector2(0, 1), new Vector2(0, 1), new Vector2(56, -220), new Vector2(560, 0));
                _moveListBg.pivot = new Vector2(0, 1);
                Img(_moveListBg, new Color(0, 0, 0, 0.55f));
                _moveList = Label(_hudGroup.transform, "MoveList", 26, TextAnchor.UpperLeft, new Color(0.95f, 0.92f, 0.85f), 2.5f);
                _moveList.font = _symbolFont;
                _moveList.supportRichText = true;
                var r = _moveList.rectTransform;
                r.anchorMin = r.anchorMax = new Vector2(0, 1);
                r.pivot = new Vector2(0, 1);
                r.anchoredPosition = new Vector2(BarSide, -230);
                r.sizeDelta = new Vector2(700, 700);
            }
            _moveList.text = text ?? "";
            _moveList.enabled = !string.IsNullOrEmpty(text);
            // The background height is lines × 30 + 24. Three lines, for example, give 114 units,
            // while the text box stays a fixed 700 by 700.
            int lines = string.IsNullOrEmpty(text) ? 0 : text.Split('\n').Length;
            _moveListBg.sizeDelta = new Vector2(560, lines * 30f + 24f);
            _moveListBg.gameObject.SetActive(_moveList.enabled);
        }

        /// <summary>
        /// Bars follow screen sides (LeftFighter and RightFighter) rather than fighter1 and
        /// fighter2, so each bar tracks whoever currently stands on its side.
        /// </summary>
        void LateUpdate()
        {
            if (sim == null || sim.fighter1 == null || sim.fighter2 == null) return;

            if (!_hooked) { _hooked = true; sim.OnContact += OnContact; sim.OnSuper += OnSuper; }

            float dt = Time.unscaledDeltaTime;   // oyun, bazen yavaş çekime girer
            var left = sim.LeftFighter;
            var right = sim.RightFighter;
            // Wins are looked up by slot. If fighter2 stands on the left, the left bar shows
            // Wins2.
            int w1 = match ? (left == sim.fighter1 ? match.Wins1 : match.Wins2) : 0;
            int w2 = match ? (right == sim.fighter1 ? match.Wins1 : match.Wins2) : 0;

            UpdateBar(_b1, left, w1, dt);
            UpdateBar(_b2, right, w2, dt);

            if (match)
            {
                int s = match.TimerSeconds;
                // Training forces -1, which displays as ∞ and is never tinted.
                if (match.training) s = -1;
                if (s != _shownSeconds)
                {
                    _shownSeconds = s;
                    _timer.text = s < 0 ? "∞" : s.ToString();
                }
                // Turns red during the last ten seconds of active fighting.
                _timer.color = match.Phase == MatchPhase.Fighting && s >= 0 && s <= 10
                    ? lowHealthColor : Color.white;

                // -1 marks the final round, so its label is written once on entering it.
                int r = match.IsFinalRound ? -1 : match.Round;
                if (r != _shownRound)
                {
                    _shownRound = r;
                    _roundLabel.text = r < 0 ? "SON RAUNT" : $"RAUNT {r}";
                }
            }

            UpdateAnnouncement(dt);

            // Sinema modu: üst-alt şeritler iner, HUD solar, duyuru aşağı kayar.
            _cinematicK = Mathf.MoveTowards(_cinematicK, _cinematic ? 1f : 0f, dt * 3f);
            // Smoothstep, 3t² − 2t³. For example, t = 0.25 gives k ≈ 0.156 and t = 0.5 gives 0.5.
            float k = _cinematicK * _cinematicK * (3f - 2f * _cinematicK);
            _barTop.sizeDelta = _barBottom.sizeDelta = new Vector2(0, LetterboxH * k);
            _hudGroup.alpha = 1f - k;
            // As the letterbox closes in, the announcement slides from 90 units above centre to
            // 250 below.
            _announceRect.anchoredPosition = new Vector2(0, Mathf.Lerp(90f, -250f, k));
        }

        #region Cinematic bars and display command

        /// <summary>
        /// Only sets the target. LateUpdate eases the letterbox, the HUD fade and the announcement
        /// position toward it.
        /// </summary>
        public void SetCinematic(bool on) => _cinematic = on;

        /// <summary>HUD'u komple gizler; baş menüsünde ekran boş kalsın diye.</summary>
        public void SetVisible(bool on)
        {
            // Deactivates only the child canvas, so this component's LateUpdate keeps running and
            // the state stays current.
            if (_canvasGo) _canvasGo.SetActive(on);
        }
        #endregion

        #region Major health bars

        /// <summary>
        /// The fill jumps straight to current health, and only the red trail lags behind it.
        /// Example with the default settings: a drop from 1.0 to 0.6 holds the trail at 1.0 for 0.5
        /// s, then closes the 0.4 gap in about 0.57 s.
        /// </summary>
        void UpdateBar(Bar b, FighterController f, int wins, float dt)
        {
            float target = Mathf.Clamp01(f.Health / f.MaxHealth);

            if (target < b.shown) b.chipHold = chipDelay;
            // Healing raises the trail immediately, so it never sits below the fill.
            if (target > b.chipValue) b.chipValue = target;   // iyileşince iz de artar
            b.shown = target;

            if (b.chipHold > 0f) b.chipHold -= dt;
            else b.chipValue = Mathf.MoveTowards(b.chipValue, target, chipSpeed * dt);

            SetFraction(b.fill, b.rightSide, target);
            SetFraction(b.chip, b.rightSide, b.chipValue);

            var c = target <= lowHealthThreshold ? lowHealthColor : healthColor;
            // Flickers only while the fighter is still alive. The white blend swings between 0 and
            // 0.25 at 10 rad/s, roughly 1.6 cycles per second.
            if (target <= lowHealthThreshold && target > 0f)
                c = Color.Lerp(c, Color.white, 0.25f * (0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 10f)));
            b.fillImage.color = c;

            if (b.nameOf != f.config || b.nameCpu != f.isCpu)
            {
                b.nameOf = f.config;
                b.nameCpu = f.isCpu;
                b.name.text = MatchManager.NameOf(f) + (f.isCpu ? "  <size=26>(BİLGİSAYAR)</size>" : "");
            }

            // The death blow system is optional. Without it, the ready label stays hidden.
            bool deathBlowReady = sim.deathBlow != null && sim.deathBlow.IsAvailableFor(f);
            b.ready.enabled = deathBlowReady;
            if (deathBlowReady && f.input != null)
            {
                // Keys depend on the input slot, and a gamepad adds its own combination after a
                // slash.
                string keys = f.input.slot == PlayerSlot.P1 ? "Y + H" : "NUM5 + NUM2";
                if (f.input.AssignedPad != null) keys += " / KOL Y + B";
                string want = "ÖLÜM VURUŞU HAZIR!  " + keys;
                // Assigned only when the string differs, so the text is not rewritten every frame.
                if (b.ready.text != want) b.ready.text = want;
            }

            if (deathBlowReady)
            {
                float blink = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 8f);
                b.ready.color = Color.Lerp(new Color(1f, 0.2f, 0.1f), frameColor, blink);
            }

            // Süper barı
            b.meterShown = Mathf.MoveTowards(b.meterShown, f.Meter / FighterController.MaxMeter, dt * 2f);
            SetFraction(b.meterFill, b.rightSide, b.meterShown);
            if (f.SuperReady)
            {
                float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 9f);
                b.meterImage.color = Color.Lerp(new Color(0.3f, 0.6f, 1f), Color.white, pulse);
                // The P2 slot shows numpad keys. Any other case, including a fighter with no
                // input, shows G/H.
                string kickKeys = f.input != null && f.input.slot == PlayerSlot.P2 ? "NUM1/NUM2" : "G/H";
                string want = "SÜPER HAZIR!  ↓↘→ + TEKME (" + kickKeys + ")";
                if (b.meterLabel.text != want) b.meterLabel.text = want;
                b.meterLabel.color = Color.Lerp(frameColor, Color.white, pulse);
            }
            else
            {
                b.meterImage.color = new Color(0.3f, 0.6f, 1f);
                if (b.meterLabel.text != "SÜPER") b.meterLabel.text = "SÜPER";
                b.meterLabel.color = new Color(0.75f, 0.85f, 1f);
            }

            // Kombo
            b.comboT += dt;
            // Fully visible for 1.3 s, then fades over 0.3 s; at comboT = 1.45 the alpha is 0.5.
            // The scale pops from 1.35 down to 1 within the first 0.12 s.
            b.comboGroup.alpha = b.comboT < 1.3f ? 1f : Mathf.Clamp01(1f - (b.comboT - 1.3f) / 0.3f);
            b.comboGroup.transform.localScale = Vector3.one * Mathf.Lerp(1.35f, 1f, Mathf.Clamp01(b.comboT / 0.12f));
            // Zafer işaretleri
            int toWin = match ? match.winsToMatch : 2;
            for (int i = 0; i < b.marks.Length; i++)
            {
                var go = b.marks[i].transform.parent.gameObject;
                // Toggled only when the active state actually differs.
                if (go.activeSelf != i < toWin) go.SetActive(i < toWin);
                b.marks[i].color = i < wins ? healthColor : backColor;
            }
        }
        #endregion

        /// <summary>
        /// Sizes the rect to cover fraction v of its parent's width from the outer edge. The left
        /// side grows from the left; the right side grows from the right, so v = 0.25 gives
        /// anchorMin.x = 0.75. Offsets are zeroed so the anchors alone set the size.
        /// </summary>
        static void SetFraction(RectTransform r, bool right, float v)
        {
            if (right) { r.anchorMin = new Vector2(1 - v, 0); r.anchorMax = Vector2.one; }
            else { r.anchorMin = Vector2.zero; r.anchorMax = new Vector2(v, 1); }
            r.offsetMin = r.offsetMax = Vector2.zero;
        }

        /// <summary>Savaş sahnesi yeniden kurulduğunda barları doldurur.</summary>
        public void SnapBars()
        {
            // Resets both trails to full with no hold. The fill itself follows health on the next
            // LateUpdate.
            foreach (var b in new[]{ _b1, _b2}) { b.shown = b.chipValue = 1f; b.chipHold = 0f; }
        }

        #region Duyuru

        /// <param name="main">Büyük yazı: "KNOCKOUT!", "BERABERE", "MUCİZE!".</param>
        /// <param name="sub">Küçük açıklama; oyuncu adı ya da neden.</param>
        /// <param name="duration">≤0 ise ekranda kalır, oyun bunu kendisi siler.</param>
        public void Announce(string main, string sub, float duration, bool gold = false, bool red = false)
        {
            _announce.text = main;
            // Red takes priority over gold, and white is the default.
            _announce.color = red ? new Color(1f, 0.20f, 0.12f) : gold ? frameColor : Color.white;
            _announceSub.text = sub ?? "";
            // Restarting the timer lets a new call replace the current announcement and replay its
            // entrance.
            _announceT = 0f;
            _announceDur = duration;
            _announcing = true;
        }

        public void ClearAnnouncement()
        {
            _announcing = false;
            _announceGroup.alpha = 0f;
        }

        /// <summary>
        /// For the first 0.16 s, a goes from 0 to 1, and the scale eases out from 1.7 to 1; at 0.08
        /// s, a = 0.5 and the scale is 1.175. A 1.1 s announcement is fully visible from 0.16 s,
        /// fades over its last 0.22 s, and is cleared at 1.1 s.
        /// </summary>
        void UpdateAnnouncement(float dt)
        {
            if (!_announcing) return;
            _announceT += dt;

            // Önce büyükten iner, sonra durur; süresi bitmeden solar.
            float a = Mathf.Clamp01(_announceT / 0.16f);
            float scale = Mathf.Lerp(1.7f, 1.0f, 1 - (1 - a) * (1 - a));
            float alpha = a;

            if (_announceDur > 0)
            {
                float left = _announceDur - _announceT;
                // A timed announcement hides itself once its duration has passed.
                if (left <= 0) { ClearAnnouncement(); return; }
                if (left < 0.22f) alpha = left / 0.22f;
            }

            _announceRect.localScale = Vector3.one * scale;
            _announceGroup.alpha = alpha;
        }
        #endregion

        #region UI helpers

        /// <summary>
        /// With a point anchor, the pivot is placed on the anchor, so pos offsets from that corner
        /// and the rect extends inward. With stretched anchors, the pivot is centred and size is a
        /// delta from the parent.
        /// </summary>
        static RectTransform Rect(Transform parent, string name, Vector2 anchorMin, Vector2 anchorMax, Vector2 pos, Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform)) { layer = 5 };
            var r = (RectTransform)go.transform;
            r.SetParent(parent, false);
            r.anchorMin = anchorMin;
            r.anchorMax = anchorMax;
            bool point = anchorMin == anchorMax;
            r.pivot = new Vector2(point ? anchorMin.x : 0.5f, point ? anchorMin.y : 0.5f);
            r.anchoredPosition = pos;
            r.sizeDelta = size;
            return r;
        }

        static void Place(RectTransform r, Vector2 anchor, Vector2 pos, Vector2 size)
        {
            // Anchor and pivot coincide, so pos is measured from the chosen point of the parent.
            r.anchorMin = r.anchorMax = r.pivot = anchor;
            r.anchoredPosition = pos;
            r.sizeDelta = size;
        }

        static void Stretch(RectTransform r)
        {
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
            r.offsetMin = r.offsetMax = Vector2.zero;
        }

        static Image Img(RectTransform r, Color c)
        {
            var img = r.gameObject.AddComponent<Image>();
            img.color = c;
            // Not a raycast target, so the HUD never intercepts clicks.
            img.raycastTarget = false;
            return img;
        }

        Text Label(Transform parent, string name, int size, TextAnchor align, Color color, float outline = 2.5f)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.layer = 5;
            go.transform.SetParent(parent, false);
            var t = go.AddComponent<Text>();
            t.font = _font;
            t.fontSize = size;
            t.alignment = align;
            t.color = color;
            // Overflow in both directions means text never wraps or clips to its rect. The outline
            // offset of (outline, -outline) throws the shadow down and to the right.
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            t.raycastTarget = false;
            var o = go.AddComponent<Outline>();
            o.effectColor = new Color(0, 0, 0, 0.9f);
            o.effectDistance = new Vector2(outline, -outline);
            return t;
        }
        #endregion
    }
}
