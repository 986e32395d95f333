/*
 * Builds and runs the game's full-screen menus in code: main menu, single-player, two-player,
 * training, pause, settings and controls. Awake creates all of them on one overlay canvas. Show
 * clears the row list, fills it with Button and Option for the chosen screen, then calls Layout to
 * place the rows, body text and panel. A stack of earlier screens lets Back return one step at a
 * time. StartGame and ToMainMenu set up and tear down the fighters' input slots, CPU control,
 * training dummy and side swap before handing over to the match manager. While any screen is
 * shown, the static IsOpen flag blocks fight input, and a pause also freezes time and audio until
 * Resume.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace YesilcamFighters
{
    /// <summary>
    /// Oyunun öncesi ve sonrası: ana menü, tek oyunculu (karakter + zorluk),
    /// iki oyunculu, antrenman, duraklat, ayarlar, kontroller.
    /// Bütün ekranlar kodla üretilir; düzenleyicide bir şey kurmak gerekmez.
    /// </summary>
    [DefaultExecutionOrder(-45)]
    public class GameMenu : MonoBehaviour
    {
        /// <summary>
        /// Scene references; when they are left empty, Awake looks them up in the scene.
        /// </summary>
        public FightSimulation sim;
        public MatchManager match;

        /// <summary>Menü/duraklatma açılınca dövüş girdisi durur.</summary>
        public static bool IsOpen { get; private set; }

        /// <summary>
        /// Names indexed by _dummy, so their order must match the cases in ApplyDummy. The array
        /// length sets the wrap-around of both RAKİP rows.
        /// </summary>
        static readonly string[] DummyNames = { "DURUR", "BLOK YAPAR", "EĞİLİR", "ZIPLAR", "BİLGİSAYAR" };
        /// <summary>0 durur · 1 blok · 2 eğilir · 3 zıplar · 4 bilgisayar (seçili zorlukla).</summary>
        int _dummy;

        /// <summary>
        /// None means every menu is closed and the fight owns input; Update and Show both treat it
        /// as the closed state.
        /// </summary>
        enum Screen { None, Main, Solo, Training, Pause, Settings, Controls }
        Screen _screen;
        /// <summary>
        /// Screens to return to with Back. Show pushes the screen it leaves, and Back pops with
        /// push off so the return is not pushed again. StartGame, Rematch and ToMainMenu empty the
        /// stack.
        /// </summary>
        readonly Stack<Screen> _back = new Stack<Screen>();
        /// <summary>
        /// Rows of the current screen in display order; the row at index 0 is the one that gets
        /// focus.
        /// </summary>
        readonly List<MenuRow> _items = new List<MenuRow>();

        /// <summary>
        /// _symbolFont is used for text with arrows and other symbols. Where it is null, _font is
        /// used instead.
        /// </summary>
        Font _font, _symbolFont;
        RectTransform _root, _panel, _list;
        Text _title, _subtitle, _hint, _body;
        Image _dim;
        GameObject _table;

                /// <summary>
                /// Set only when a MenuPoster texture exists in Resources; while it is null the
                /// poster look is never used.
                /// </summary>
                RawImage _poster;
        /// <summary>
        /// The poster replaces the title, subtitle and dim only on the main menu, and only when no
        /// pause is active.
        /// </summary>
        bool PosterMode => _poster != null && _screen == Screen.Main && !_paused;

        CpuBrain _cpu;
        /// <summary>
        /// True while the pause screen, or a screen opened from it, holds the game frozen.
        /// </summary>
        bool _paused;
        /// <summary>
        /// Time scale from before the pause, which Resume puts back so the game returns at the same
        /// rate.
        /// </summary>
        float _savedTimeScale = 1f;
        /// <summary>
        /// Filled once by Resolutions and reused after that.
        /// </summary>
        List<Vector2Int> _resolutions;

        static readonly Color Gold = new Color(1f, 0.78f, 0.2f);
        static readonly Color Ink = new Color(0.08f, 0.05f, 0.04f, 1f);

        void Awake()
        {
            if (sim == null) sim = FindAnyObjectByType<FightSimulation>();
            if (match == null) match = FindAnyObjectByType<MatchManager>();
            // Settings load before Build and the first Show, so the first screen already shows
            // saved values.
            GameSettings.Load();

            // Sahne açık başlasa da maç menüyle başlar.
            if (match) match.autoStart = false;
            // The lambda reads IsOpen on every call, so the match manager follows menu changes
            // with no further wiring. OnDestroy removes it.
            MatchManager.InputBlocked = () => IsOpen;

            // Tries the listed OS fonts in order at size 64; the built-in font covers systems that
            // have none of them.
            _font = Font.CreateDynamicFontFromOSFont(new[] { "Impact", "Arial Black", "Arial" }, 64);
            if (_font == null) _font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            _symbolFont = Font.CreateDynamicFontFromOSFont(new[] { "Segoe UI Symbol", "Segoe UI", "Arial" }, 32);

            // An EventSystem must exist before rows are built, or clicks and gamepad navigation
            // never reach them.
            EnsureEventSystem();
            Build();
        }

        /// <summary>
        /// Opens the main menu without a push, so the back stack starts empty.
        /// </summary>
        void Start() => Show(Screen.Main, false);

        void OnDestroy()
        {
            // Static state outlives this object, so it is reset here. Otherwise the fight would
            // stay blocked, or keep calling a delegate of a destroyed menu.
            IsOpen = false;
            MatchManager.InputBlocked = null;
            _cpu?.Detach();
            // Restores normal speed and sound if the menu is destroyed while a pause is active.
            if (_paused) { Time.timeScale = 1f; AudioListener.pause = false; }
        }

        // ---------------------------------------------------- Dağıtıcı ---

        void Update()
        {
            // Yalnız Esc / Start / B'yi dinliyoruz; gerisini UI sistemi (tuş, mouse, gamepad).
            var kb = Keyboard.current;
            // Presses from every connected gamepad are merged, so any pad can pause or go back.
            bool esc = kb != null && kb.escapeKey.wasPressedThisFrame;
            bool start = false, b = false;
            foreach (var g in Gamepad.all)
            {
                start |= g.startButton.wasPressedThisFrame;
                b |= g.buttonEast.wasPressedThisFrame;
            }

            // With no screen open, only pausing is handled, and it needs CanPause to agree.
            if (_screen == Screen.None)
            {
                if ((esc || start) && CanPause()) OpenPause();
                return;
            }

            // Esc and B go back from any screen. Start only does so on the pause screen itself,
            // where an empty stack makes Back resume the game.
            if (esc || b || (start && _screen == Screen.Pause)) Back();

            // Panel üzerindeki tıklamalardan sonra Unity seçimi sıfırlıyor;
            // ok tuşları için her zaman bir satır seçili kalsın.
            var es = EventSystem.current;
            // Also catches a selection left on a row that was destroyed or hidden when the screen
            // changed.
            if (es != null && _items.Count > 0 && (es.currentSelectedGameObject == null || !es.currentSelectedGameObject.activeInHierarchy))
                es.SetSelectedGameObject(_items[0].gameObject);
        }

        /// <summary>
        /// Pausing is allowed only while fighting or at match end.
        /// </summary>
        bool CanPause() => match != null && (match.Phase == MatchPhase.Fighting || match.Phase == MatchPhase.MatchOver);

        void OpenPause()
        {
            // A time scale of 0 stops scaled-time updates, and pausing the audio listener silences
            // sounds. The pause screen is shown without a push, so Back from it resumes.
            _paused = true;
            _savedTimeScale = Time.timeScale;
            Time.timeScale = 0;
            AudioListener.pause = true;
            Show(Screen.Pause, false);
        }

        /// <summary>
        /// Always closes the menu. Time and audio are restored only when a pause is active, so from
        /// the main menu this just hides the screens.
        /// </summary>
        void Resume()
        {
            Close();
            if (_paused)
            {
                _paused = false;
                Time.timeScale = _savedTimeScale;
                AudioListener.pause = false;
            }
        }

        /// <summary>
        /// Leaving Settings through Back is where GameSettings.Save runs for rows that do not save
        /// themselves. On a non-pause screen with an empty stack, Back does nothing beyond the
        /// sound.
        /// </summary>
        void Back()
        {
            FightAudio.Instance?.PlayMenuMove();
            if (_screen == Screen.Settings) GameSettings.Save();
            if (_back.Count > 0) Show(_back.Pop(), false);
            else if (_screen == Screen.Pause) Resume();
        }

        // ------------------------------------------------- Maç başlatma ---

        string CharName(int side)
        {
            // Side 0 is fighter1. Without a fighter or config, the name falls back to P1 or P2.
            var f = side == 0 ? sim.fighter1 : sim.fighter2;
            var n = f != null && f.config != null ? f.config.displayName : (side == 0 ? "P1" : "P2");
            // Turkish culture turns a lowercase i into a dotted İ when uppercasing.
            return n.ToUpper(new CultureInfo("tr-TR"));
        }

        /// <summary>
        /// Found once and cached. Unity's null check makes it search again if the cached arena
        /// object was destroyed.
        /// </summary>
        ArenaAmbience Arena => _arena != null ? _arena : (_arena = FindAnyObjectByType<ArenaAmbience>());
        ArenaAmbience _arena;

        /// <summary>Sol/sağ ile değiştirilen "Mekân" satırı (en az iki arena varsa); kaydedilmiş seçim
        /// geçerli arenalardan biriyse menüdeyken o da uygulanır.</summary>
        void ArenaOption()
        {
            // With fewer than two arenas no row is added, so the screen has one row fewer and
            // Layout adjusts.
            if (Arena == null || Arena.ArenaCount < 2) return;
            var count = Arena.ArenaCount;

            // A saved arena is applied only in the menu phase, so opening Settings from a paused
            // fight does not switch the stage. The value -1 means random and is left to StartGame.
            if (GameSettings.Arena >= 0 && GameSettings.Arena < count
                && Arena.CurrentArena != GameSettings.Arena
                && match.Phase == MatchPhase.Menu)
                Arena.SetArena(GameSettings.Arena);

            // Values run from -1 (random) up to count - 1.
            Option("ARENA", () => GameSettings.Arena < 0 ? "RASTGELE" : Arena.ArenaName(GameSettings.Arena), d =>
            {
                // Adding one maps -1..count-1 onto 0..count, the added count + 1 keeps C#'s
                // negative remainder in range, and the final -1 shifts back. With three arenas,
                // random and d = -1 give ((0 - 1) % 4 + 4) % 4 - 1 = 2, the last arena. Arena 2
                // with d = +1 gives -1, random again.
                GameSettings.Arena = (((GameSettings.Arena + 1 + d) % (count + 1)) + count + 1) % (count + 1) - 1;
                GameSettings.Save();
                if (GameSettings.Arena >= 0) Arena.SetArena(GameSettings.Arena);
            });
        }

        /// <summary>
        /// Stores mode and human side and prepares the arena. It then resets both fighters to plain
        /// human input, sets slots, CPU or dummy for the mode, closes the menu and starts the
        /// match.
        /// </summary>
        void StartGame(GameMode mode, int humanSide)
        {
            GameSettings.Mode = mode;
            GameSettings.HumanSide = humanSide;
            GameSettings.Save();

            // Mekân: seçilen (ya da "rastgele"de her maç farklı biri) hazır olsun.
            if (Arena != null)
            {
                // A non-negative setting is used as it is; -1 draws a new arena for each match.
                var pick = GameSettings.Arena;
                // The int Random.Range excludes its upper bound, so this draws from count - 1
                // values and then steps over the current index. The random pick is therefore
                // always a different arena, unless there is only one. With count 3 and current 1,
                // a draw of 0 stays 0 and a draw of 1 becomes 2.
                if (pick < 0) { pick = UnityEngine.Random.Range(0, Arena.ArenaCount - 1); if (pick >= Arena.CurrentArena && Arena.ArenaCount > 1) pick++; }
                // SetArena is skipped when that arena is already showing.
                if (pick != Arena.CurrentArena) Arena.SetArena(pick);
            }

            // The previous CPU brain and scripted input are removed first, so nothing from an
            // earlier mode carries into this match.
            _cpu?.Detach();
            _cpu = null;
            var f1 = sim.fighter1; var f2 = sim.fighter2;
            f1.isCpu = f2.isCpu = false;
            f1.input.scripted = f2.input.scripted = null;
            match.training = mode == GameMode.Training;
            // The move list is cleared here and filled again only in training.
            if (match.hud) match.hud.SetMoveList(null);

            // Tek oyuncuda insan seçilen tarafta görünür; iki oyuncuda klasik düzen.
            sim.swapSides = (mode == GameMode.VsCpu && (humanSide == 0) != GameSettings.HumanOnLeft) ||
                            (mode == GameMode.Training && humanSide == 1);

            // Swap trace: in VsCpu, with the human as fighter2 (side 1) and HumanOnLeft true,
            // (false != true) is true, so fighter2 stands on the left. Training swaps whenever the
            // human is fighter2. Versus never swaps and keeps fighter1 on P1 controls and fighter2
            // on P2.
            if (mode == GameMode.Versus)
            {
                f1.input.SetSlot(PlayerSlot.P1); f2.input.SetSlot(PlayerSlot.P2);
            }
            else if (mode == GameMode.Training)
            {
                // In training and single-player the human always gets the P1 slot and the other
                // fighter P2, whichever fighter each one is.
                _trainHuman = humanSide == 0 ? f1 : f2;
                _trainDummy = humanSide == 0 ? f2 : f1;
                _trainDummy.input.SetSlot(PlayerSlot.P2);
                _trainHuman.input.SetSlot(PlayerSlot.P1);
                // ApplyDummy needs _trainHuman and _trainDummy to be set first. The move list
                // shows the human's own config.
                ApplyDummy();
                if (match.hud) match.hud.SetMoveList(MoveListText(_trainHuman.config));
            }
            else
            {
                var human = humanSide == 0 ? f1 : f2;
                var cpu = humanSide == 0 ? f2 : f1;
                cpu.input.SetSlot(PlayerSlot.P2);
                human.input.SetSlot(PlayerSlot.P1);
                cpu.isCpu = true;
                // The brain gets the death-blow setting and the current difficulty, and stays
                // attached until a later Detach.
                _cpu = new CpuBrain(cpu, sim.deathBlow, GameSettings.Difficulty);
                _cpu.Attach();
            }

            // Resume closes the menu and restores time only if a pause is active. The stack is
            // emptied so the next pause starts fresh.
            _back.Clear();
            Resume();
            match.StartMatch();
        }

        /// <summary>
        /// Set by StartGame in training and cleared by ToMainMenu; ApplyDummy does nothing while
        /// _trainDummy is null.
        /// </summary>
        FighterController _trainHuman, _trainDummy;

        /// <summary>
        /// Replaces the dummy's control with the behaviour picked by _dummy. It can also run
        /// mid-match from the pause screen, so it first removes any CPU brain from an earlier
        /// choice.
        /// </summary>
        void ApplyDummy()
        {
            if (_trainDummy == null) return;
            _cpu?.Detach();
            _cpu = null;
            _trainDummy.isCpu = false;
            var d = _trainDummy;
            var human = _trainHuman;
            switch (_dummy)
            {
                case 0:
                    // Returns an empty frame on every call, so the dummy stands still.
                    d.input.scripted = _ => default;
                    break;
                case 1:
                    // Keeps horizontal input at -1 at all times. It adds y = -1 only while the
                    // human is attacking with a move whose level is Low, and reads the human's
                    // state on each call.
                    d.input.scripted = _ =>
                    {
                        var f = new InputFrame { x = -1 };
                        var mv = human.CurrentMove;
                        if (human.State == FighterState.Attack && mv != null && mv.level == HitLevel.Low) f.y = -1;
                        return f;
                    };
                    break;
                case 2:
                    // Holds down constantly.
                    d.input.scripted = _ => new InputFrame { y = -1 };
                    break;
                case 3:
                    // Holds up constantly.
                    d.input.scripted = _ => new InputFrame { y = 1 };
                    break;
                // Any other index, the last DummyNames entry, hands the dummy to a CPU brain at
                // the selected difficulty. Scripted input is cleared first.
                default:
                    d.input.scripted = null;
                    d.isCpu = true;
                    _cpu = new CpuBrain(d, sim.deathBlow, GameSettings.Difficulty);
                    _cpu.Attach();
                    break;
            }
        }

        /// <summary>
        /// Builds the training move list as rich text, with the fighter's name as a gold header. A
        /// null config gives null, the same value used to clear the list.
        /// </summary>
        static string MoveListText(FighterConfig c)
        {
            if (c == null) return null;
            var sb = new StringBuilder();
            // Skips moves the config leaves null, so only defined moves are listed.
            void L(string keys, MoveData m)
            {
                if (m != null) sb.AppendLine($"<color=#FFC733>{keys}</color>  {m.displayName}");
            }
            sb.AppendLine($"<color=#FFC733>{c.displayName.ToUpper(new CultureInfo("tr-TR"))}</color>   (→ = rakibe doğru)");
            L("T", c.lightPunch); L("Y", c.heavyPunch); L("G", c.lightKick); L("H", c.heavyKick);
            L("→T", c.forwardLightPunch); L("→Y", c.forwardHeavyPunch); L("→G", c.forwardLightKick); L("→H", c.forwardHeavyKick);
            L("←T", c.backLightPunch); L("←Y", c.backHeavyPunch); L("←G", c.backLightKick); L("←H", c.backHeavyKick);
            L("↓T", c.crouchLightPunch); L("↓Y", c.crouchHeavyPunch); L("↓G", c.crouchLightKick); L("↓H", c.crouchHeavyKick);
            L("↓↘→ T/Y", c.specialProjectile); L("↓↙← T/Y", c.specialBurst); L("↓↘→ G/H (süper)", c.superMove);
            // The closing line has no trailing newline.
            sb.Append("<color=#FFC733>Y + H</color>  Ölüm vuruşu (maç sayısında, rakip %20 altı)");
            return sb.ToString();
        }

        /// <summary>
        /// Restarts with the current setup; the CPU brain, dummy, slots and side swap stay as
        /// StartGame left them.
        /// </summary>
        void Rematch()
        {
            _back.Clear();
            Resume();
            match.StartMatch();
        }

        /// <summary>
        /// Undoes what StartGame set up: CPU and scripted input, training flags and references,
        /// side swap and any pause. It then returns the match to its menu phase before showing
        /// Main.
        /// </summary>
        void ToMainMenu()
        {
            _cpu?.Detach();
            _cpu = null;
            sim.fighter1.input.scripted = sim.fighter2.input.scripted = null;
            match.training = false;
            _trainDummy = _trainHuman = null;
            if (match.hud) match.hud.SetMoveList(null);
            sim.fighter1.isCpu = sim.fighter2.isCpu = false;
            // Time scale goes back to 1 here, not to the saved value.
            if (_paused) { _paused = false; Time.timeScale = 1f; AudioListener.pause = false; }
            _back.Clear();
            sim.swapSides = false;
            match.EnterMenu();
            Show(Screen.Main, false);
        }

        // ---------------------------------------------------- Kurulum ---

        void Show(Screen s, bool push = true)
        {
            // A push happens only when asked for, when a screen is open and when the target
            // differs. Opening from the closed state or reopening the same screen adds nothing.
            if (push && _screen != Screen.None && _screen != s) _back.Push(_screen);
            _screen = s;
            IsOpen = true;
            _root.gameObject.SetActive(true);
            // Rows, body text and the controls table are reset each time, so nothing from the
            // previous screen remains.
            ClearItems();
            _body.text = "";
            _table.SetActive(false);
            _hint.text = "↑↓ seç   ←→ değiştir   Enter onayla   Esc geri";
            // Pause and the screens opened from it dim the fight more (0.6 alpha) than ordinary
            // menu screens (0.4).
            bool pauseLike = s == Screen.Pause || (_paused && s != Screen.Main);
            _dim.color = new Color(0, 0, 0, pauseLike ? 0.6f : 0.4f);
            if (_poster != null)
            {
                bool showPoster = PosterMode;
                _poster.gameObject.SetActive(showPoster);
                _title.gameObject.SetActive(!showPoster);
                _subtitle.gameObject.SetActive(!showPoster);
                if (showPoster) _dim.color = new Color(0, 0, 0, 0.0f);
            }

            switch (s)
            {
                case Screen.Main:
                    SetTitle("YEŞİLÇAM FIGHTERS", "Sokakların efendisi kim?");
                    Button("TEK OYUNCU", () => Show(Screen.Solo));
                    // Two-player starts at once, with human side 0.
                    Button("İKİ OYUNCU", () => StartGame(GameMode.Versus, 0));
                    Button("ANTRENMAN", () => Show(Screen.Training));
                    Button("AYARLAR", () => Show(Screen.Settings));
                    Button("KONTROLLER", () => Show(Screen.Controls));
                    Button("ÇIKIŞ", Quit);
                    break;

                case Screen.Solo:
                    SetTitle("TEK OYUNCU", "Bilgisayara karşı");
                    // The direction d is ignored; either way the value toggles between 0 and 1,
                    // picking whose character the player uses.
                    Option("KARAKTER", () => CharName(GameSettings.HumanSide),
                        d => { GameSettings.HumanSide = 1 - GameSettings.HumanSide; });
                    Option("TARAF", () => GameSettings.HumanOnLeft ? "SOL" : "SAĞ",
                        d => { GameSettings.HumanOnLeft = !GameSettings.HumanOnLeft; });
                    Option("ZORLUK", () => GameSettings.DifficultyName(GameSettings.Difficulty),
                        d => { GameSettings.Difficulty = (CpuDifficulty)(((int)GameSettings.Difficulty + d + 3) % 3); });
                    ArenaOption();
                    Button("DÖVÜŞ!", () => StartGame(GameMode.VsCpu, GameSettings.HumanSide));
                    Button("GERİ", Back);
                    _body.text = "Karakterinizi WASD + T Y G H (veya 1. gamepad) ile oynarsınız.";
                    break;

                case Screen.Training:
                    SetTitle("ANTRENMAN", "Süre yok · can kendiliğinden dolar · süper bar hep dolu");
                    Option("KARAKTER", () => CharName(GameSettings.HumanSide),
                        d => { GameSettings.HumanSide = 1 - GameSettings.HumanSide; });
                    // Wraps both ways: from 0 with d = -1 it gives (0 - 1 + 5) % 5 = 4, the
                    // computer option.
                    Option("RAKİP", () => DummyNames[_dummy], d => { _dummy = (_dummy + d + DummyNames.Length) % DummyNames.Length; });
                    ArenaOption();
                    Button("BAŞLA", () => StartGame(GameMode.Training, GameSettings.HumanSide));
                    Button("GERİ", Back);
                    _body.text = "Hareket listesi ekranın solunda görünür. F2: vuruş kutuları · F3: girdi geçmişi";
                    break;

                case Screen.Pause:
                    SetTitle("DURAKLATILDI",
                        GameSettings.Mode == GameMode.VsCpu ? $"Bilgisayara karşı · {GameSettings.DifficultyName(GameSettings.Difficulty)}" :
                        GameSettings.Mode == GameMode.Training ? $"Antrenman · rakip {DummyNames[_dummy].ToLower(CultureInfo.GetCultureInfo("tr-TR"))}" : "İki oyuncu");
                    // Only in training can the opponent change mid-match, and ApplyDummy makes the
                    // change take effect immediately.
                    if (GameSettings.Mode == GameMode.Training)
                    {
                        Option("RAKİP", () => DummyNames[_dummy],
                            d => { _dummy = (_dummy + d + DummyNames.Length) % DummyNames.Length; ApplyDummy(); });
                    }
                    Button("DEVAM", Resume);
                    Button("YENİDEN BAŞLAT", Rematch);
                    Button("AYARLAR", () => Show(Screen.Settings));
                    Button("KONTROLLER", () => Show(Screen.Controls));
                    Button("ANA MENÜ", ToMainMenu);
                    break;

                case Screen.Settings:
                    SetTitle("AYARLAR", "Değişiklikler hemen uygulanır ve kaydedilir");
                    // Step moves each volume by tenths within 0..1, and Apply pushes the new
                    // values out at once.
                    Option("ANA SES", () => Pct(GameSettings.MasterVolume), d => { GameSettings.MasterVolume = Step(GameSettings.MasterVolume, d); GameSettings.Apply(); });
                    Option("EFEKTLER", () => Pct(GameSettings.SfxVolume), d => { GameSettings.SfxVolume = Step(GameSettings.SfxVolume, d); GameSettings.Apply(); });
                    Option("MÜZİK", () => Pct(GameSettings.MusicVolume), d => { GameSettings.MusicVolume = Step(GameSettings.MusicVolume, d); GameSettings.Apply(); });
                    Option("TAM EKRAN", () => UnityEngine.Screen.fullScreen ? "AÇIK" : "KAPALI", d => ToggleFullscreen());
                    Option("ÇÖZÜNÜRLÜK", ResolutionText, CycleResolution);
                    Option("RAUNT SÜRESİ", () => GameSettings.RoundSeconds + " SN",
                        d => { GameSettings.RoundSeconds = Cycle(GameSettings.RoundSecondOptions, GameSettings.RoundSeconds, d); });
                    Option("MAÇ", () => GameSettings.WinsToMatch == 1 ? "TEK RAUNT" : $"{GameSettings.WinsToMatch} RAUNT ALAN KAZANIR",
                        d => { GameSettings.WinsToMatch = Cycle(GameSettings.WinsOptions, GameSettings.WinsToMatch, d); });
                    Option("ZORLUK", () => GameSettings.DifficultyName(GameSettings.Difficulty),
                        d => { GameSettings.Difficulty = (CpuDifficulty)(((int)GameSettings.Difficulty + d + 3) % 3); _cpu?.SetDifficulty(GameSettings.Difficulty); });
                    ArenaOption();
                    Button("GERİ", Back);
                    // Aktif maçta raunt süresi ile maç uzunluğu hemen yansımaz:
                    // ikisi de bir sonraki maçta geçerli olur.
                    _body.text = _paused ? "Raunt süresi ve maç uzunluğu yeni maçta geçerli olur." : "";
                    break;

                case Screen.Controls:
                    SetTitle("KONTROLLER", null);
                    _table.SetActive(true);
                    _body.text =
                        "<color=#FFC733>Blok</color>  geri basılı tut (alçak saldırılara karşı aşağı+geri)      " +
                        "<color=#FFC733>Zıpla</color>  yukarı\n" +
                        "<color=#FFC733>Yön + tuş</color>  ileri / geri / aşağı + her tuş ayrı bir hareket (P1: D+T, A+T, S+T ...)\n" +
                        $"<color=#FFC733>Özel</color>  ↓↘→ + yumruk: <color=#FF8A3D>ateş / elektrik topu</color> (ağır yumrukla daha hızlı)\n" +
                        $"      ↓↙← + yumruk: <color=#FF8A3D>patlama</color> (yakın mesafe, başında vurulmaz)\n" +
                        $"<color=#FFC733>Süper</color>  alttaki bar dolunca ↓↘→ + tekme" +
                        $"   ·   <color=#FFC733>Kombo</color>  isabet eden vuruşu hemen özel harekete bağla\n" +
                        $"<color=#FFC733>ÖLÜM VURUŞU</color>  maçı bitirecek rauntta, rakibin canı %20'nin altındayken (HAZIR yazınca):\n" +
                        $"      ağır yumruk + ağır tekme birlikte     (P1: Y + H · P2: Num5 + Num2 · kol: Y + B)\n\n" +
                        $"Esc / Start: duraklat     F1 panel · F2 hitbox · F3 girdi geçmişi";
                    Button("GERİ", Back);
                    break;
            }
            // Layout runs after the rows and body text are set, because it sizes everything from
            // them.
            Layout();

            // Yeni ekran açılınca en üstteki satır seçili gelsin; gamepad gezinmesi
            // seçili bir nesne olmadan çalışmaz.
            if (_items.Count > 0) EventSystem.current?.SetSelectedGameObject(_items[0].gameObject);
        }

        /// <summary>
        /// Hides the whole canvas, clears the rows and drops the UI selection. The back stack is
        /// left as it is.
        /// </summary>
        void Close()
        {
            _screen = Screen.None;
            IsOpen = false;
            _root.gameObject.SetActive(false);
            ClearItems();
            EventSystem.current?.SetSelectedGameObject(null);
        }

        static void Quit() => Application.Quit();
        /// <summary>
        /// Rounds to a whole percent: 0.7 shows as "70%".
        /// </summary>
        static string Pct(float v) => Mathf.RoundToInt(v * 100f) + "%";
        /// <summary>
        /// Adds d tenths, rounds to the nearest tenth to remove float drift, then clamps. 0.9 with
        /// d = +1 gives 1.0, and 1.0 with d = +1 stays 1.0.
        /// </summary>
        static float Step(float v, int d) => Mathf.Clamp01(Mathf.Round((v + d * 0.1f) * 10f) / 10f);

        /// <summary>
        /// Returns the neighbouring entry of options, wrapping at both ends. A current value
        /// missing from the list counts as the first entry, so d = +1 gives the second entry and d
        /// = -1 the last.
        /// </summary>
        static int Cycle(int[] options, int current, int d)
        {
            int i = Array.IndexOf(options, current);
            if (i < 0) i = 0;
            return options[(i + d + options.Length) % options.Length];
        }

        void ToggleFullscreen()
        {
            // Mode and flag are set together: a full-screen window when turning on, windowed when
            // turning off.
            bool wantFull = !UnityEngine.Screen.fullScreen;
            UnityEngine.Screen.fullScreenMode = wantFull ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
            UnityEngine.Screen.fullScreen = wantFull;
        }

        /// <summary>
        /// Built once, on first use, from the display's list of modes.
        /// </summary>
        List<Vector2Int> Resolutions()
        {
            if (_resolutions != null) return _resolutions;
            _resolutions = new List<Vector2Int>();
            foreach (var r in UnityEngine.Screen.resolutions)
            {
                var v = new Vector2Int(r.width, r.height);
                // Drops widths below 1024 and repeated sizes, such as the same size listed at
                // several refresh rates.
                if (v.x >= 1024 && !_resolutions.Contains(v)) _resolutions.Add(v);
            }
            // Falls back to the current window size so the list is never empty.
            if (_resolutions.Count == 0) _resolutions.Add(new Vector2Int(UnityEngine.Screen.width, UnityEngine.Screen.height));
            return _resolutions;
        }

        /// <summary>
        /// Shows the real current size, which may not be in the list.
        /// </summary>
        string ResolutionText() => $"{UnityEngine.Screen.width} × {UnityEngine.Screen.height}";

        void CycleResolution(int d)
        {
            var list = Resolutions();
            var now = new Vector2Int(UnityEngine.Screen.width, UnityEngine.Screen.height);
            // A current size missing from the list counts as the last entry, so d = +1 wraps to
            // the first and d = -1 picks the one before the last.
            int i = list.IndexOf(now);
            if (i < 0) i = list.Count - 1;
            var next = list[(i + d + list.Count) % list.Count];
            UnityEngine.Screen.SetResolution(next.x, next.y, UnityEngine.Screen.fullScreenMode);
        }

        void EnsureEventSystem()
        {
            // An existing EventSystem is kept. Otherwise one is created with the Input System UI
            // module and its default actions, so keyboard, mouse and gamepad can drive the UI.
            if (EventSystem.current != null || FindAnyObjectByType<EventSystem>() != null) return;
            var go = new GameObject("EventSystem");
            go.AddComponent<EventSystem>();
            go.AddComponent<InputSystemUIInputModule>().AssignDefaultActions();
        }

        // ------------------------------------------------- Arayüz kurma ---

        void Build()
        {
            // Creates the hierarchy once: overlay canvas, dim layer, optional poster, bordered
            // panel with list and body, title, subtitle, hint and controls table. Show and Layout
            // then only fill and move these.
            var canvasGo = new GameObject("GameMenu_Canvas", typeof(RectTransform));
            canvasGo.transform.SetParent(transform, false);
            canvasGo.layer = LayerMask.NameToLayer("UI");
            var canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorting order 50 draws the menu above overlay canvases with a lower order.
            canvas.sortingOrder = 50;
            var scaler = canvasGo.AddComponent<CanvasScaler>();
            // Scales against a 1920x1080 reference, weighting width and height equally, so all
            // positions here are in that reference space.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;
            canvasGo.AddComponent<GraphicRaycaster>();
            _root = (RectTransform)canvasGo.transform;

            // The full-screen dim is a raycast target, so clicks that miss the rows land on it
            // instead of on UI underneath.
            _dim = Rect(_root, "Dim", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero).gameObject.AddComponent<Image>();
            _dim.raycastTarget = true;

            var posterTex = Resources.Load<Texture2D>("MenuPoster");
            if (posterTex != null)
            {
                var pr = Rect(_root, "Poster", new Vector2(0.5f,0.5f), new Vector2(0.5f,0.5f), Vector2.zero, new Vector2(1920,1080));
                // Moved to the first child, so it draws behind the dim and every later element.
                pr.SetSiblingIndex(0);
                _poster = pr.gameObject.AddComponent<RawImage>();
                _poster.texture = posterTex;
                _poster.raycastTarget = false;
                var arf = pr.gameObject.AddComponent<AspectRatioFitter>();
                // EnvelopeParent makes the poster cover the whole canvas while keeping the
                // texture's aspect ratio, so some edges may be cut off.
                arf.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
                arf.aspectRatio = (float)posterTex.width / posterTex.height;
            }
            // Anchored and pivoted at top centre, so its y position is the distance down from the
            // top; Layout resizes and moves it for each screen.
            _panel = Rect(_root, "Panel", new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0, -260), new Vector2(1100, 760));
            _panel.pivot = new Vector2(0.5f, 1f);
            var panelImg = _panel.gameObject.AddComponent<Image>();
            panelImg.color = new Color(0, 0, 0, 0.85f);

            // Under stretch anchors, a size delta of -10 insets the edge 5 units per side and the
            // inner fill's -16 insets it 8, leaving a 3-unit gold border.
            var gold = Rect(_panel, "Edge", Vector2.zero, Vector2.one, Vector2.zero, new Vector2(-10, -10));
            gold.gameObject.AddComponent<Image>().color = Gold;
            var inner = Rect(_panel, "Inner", Vector2.zero, Vector2.one, Vector2.zero, new Vector2(-16, -16));
            inner.gameObject.AddComponent<Image>().color = Ink;

                        // Title and subtitle hang from the root, not the panel, so panel moves in
                        // Layout leave them in place.
                        _title = Label(_root, "Title", 110, TextAnchor.MiddleCenter, Gold);
            Place(_title.rectTransform, new Vector2(0.5f, 1f), new Vector2(0, -40), new Vector2(1800, 140));
            var tOutline = _title.gameObject.AddComponent<Outline>();
            tOutline.effectColor = new Color(0.25f, 0.05f, 0);
            tOutline.effectDistance = new Vector2(5, -5);

            _subtitle = Label(_root, "Subtitle", 36, TextAnchor.MiddleCenter, Color.white);
            Place(_subtitle.rectTransform, new Vector2(0.5f, 1f), new Vector2(0, -185), new Vector2(1600, 50));

            _list = Rect(_panel, "List", new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0, -10), new Vector2(980, 600));
            _list.pivot = new Vector2(0.5f, 1f);

            _body = Label(_panel, "Body", 28, TextAnchor.UpperLeft, new Color(0.92f, 0.88f, 0.8f));
            // Body text carries arrows and rich-text colour tags.
            _body.font = _symbolFont != null ? _symbolFont : _font;
            _body.supportRichText = true;

            _hint = Label(_root, "Hint", 26, TextAnchor.MiddleCenter, new Color(1, 1, 1, 0.6f));
            _hint.font = _symbolFont != null ? _symbolFont : _font;
            var hOutline = _hint.gameObject.AddComponent<Outline>();
            hOutline.effectColor = new Color(0, 0, 0, 0.9f);
            hOutline.effectDistance = new Vector2(2, -2);
            Place(_hint.rectTransform, new Vector2(0.5f, 0f), new Vector2(0, 50), new Vector2(1600, 40));

            // Kontroller tablosu: her satır bir sütun olarak, hücreler alt alta.
            _table = Rect(_panel, "ControlsTable", new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0, -40), new Vector2(1060, 260)).gameObject;
            _table.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
            // Each inner array is one column, drawn top to bottom. Its first cell is the column
            // header, and the first array holds the row labels.
            var rows = new[]
            {
                new[] { "", "Hareket", "Hafif yumruk", "Ağır yumruk", "Hafif tekme", "Ağır tekme" },
                new[] { "P1 (sol)", "W A S D", "T", "Y", "G", "H" },
                new[] { "P2 (sağ)", "Ok tuşları", "Numpad 4", "Numpad 5", "Numpad 1", "Numpad 2" },
                new[] { "GAMEPAD", "Sol çubuk / D-pad", "□  /  X", "△  /  Y", "✕  /  A", "○  /  B" },
            };
            // Left edge of each column, one value per inner array.
            var xs = new[] { -500f, -210f, 20f, 270f };
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                {
                    // The first cell of each column is drawn in gold as its header.
                    var t = Label(_table.transform, $"C{r}R{c}", 30, TextAnchor.MiddleLeft, c == 0 ? Gold : new Color(0.92f, 0.88f, 0.8f));
                    t.text = rows[r][c]; t.font = _symbolFont != null ? _symbolFont : _font;
                    // Each cell sits 40 units below the one before; the pivot set next turns these
                    // x values into left edges.
                    Place(t.rectTransform, new Vector2(0.5f, 1f), new Vector2(xs[r], -c * 40), new Vector2(300, 40));
                    t.rectTransform.pivot = new Vector2(0, 1);
                }
            _table.SetActive(false);

            // The canvas stays hidden until the first Show.
            _root.gameObject.SetActive(false);
        }

        /// <summary>Öğelerin satır aralığı — uzun menülerde satırlar sığsın diye küçülür (Layout'a bak).</summary>
        const float RowPitch = 70f, RowPitchLong = 60f;

        /// <summary>
        /// Places rows, body and panel from the current screen and its row count; the panel height
        /// follows the content.
        /// </summary>
        void Layout()
        {
            if (PosterMode)
            {
                // Afiş ekranında dar bir liste ekranın altına yerleşir.
                for (int i = 0; i < _items.Count; i++)
                    Place(_items[i].transform as RectTransform, new Vector2(0.5f, 1f), new Vector2(0, -18 - i * 60), new Vector2(480, 54));
                _list.anchoredPosition = new Vector2(0, -10);
                // A zero size hides the body area on the poster screen.
                _body.rectTransform.sizeDelta = Vector2.zero;
                // The panel height is 36 plus 60 per row, and its top goes 975 - h below the
                // screen top, so its bottom stays at 975 of 1080. With six rows, h = 396 and the
                // top sits 579 down.
                float h = 36 + _items.Count * 60;
                _panel.sizeDelta = new Vector2(520, h);
                _panel.anchoredPosition = new Vector2(0, -(975 - h));
                return;
            }

            // Screens with more than six rows use the tighter 60-unit pitch so they fit; each row
            // is 6 units shorter than the pitch.
            float rh = _items.Count > 6 ? RowPitchLong : RowPitch;
            for (int i = 0; i < _items.Count; i++)
                Place(_items[i].transform as RectTransform, new Vector2(0.5f, 1f), new Vector2(0, -24 - i * rh), new Vector2(940, rh - 6));

            // With six rows at 70, listH = 24 + 420 = 444. The body then starts at -464, and with
            // body text the panel is 10 + 444 + 80 = 534 tall.
            float listH = 24 + _items.Count * rh;
            bool controls = _screen == Screen.Controls;
            var b = _body.rectTransform;
            b.anchorMin = b.anchorMax = new Vector2(0.5f, 1f); b.pivot = new Vector2(0.5f, 1f);
            // Controls uses fixed geometry: table on top, body at -290, the single back row at
            // -690, and a 1180 by 790 panel.
            if (controls)
            {
                b.anchoredPosition = new Vector2(0, -290);
                b.sizeDelta = new Vector2(1100, 460);
                _list.anchoredPosition = new Vector2(0, -690);
            }
            else
            {
                _list.anchoredPosition = new Vector2(0, -10);
                b.anchoredPosition = new Vector2(0, -10 - listH - 10);
                b.sizeDelta = new Vector2(940, 90);
            }
            // The panel grows 80 units when there is body text and 20 when there is none.
            float panelH = controls ? 790 : 10 + listH + (string.IsNullOrEmpty(_body.text) ? 20 : 80);
            _panel.sizeDelta = new Vector2(controls ? 1180 : 1100, panelH);
            _panel.anchoredPosition = new Vector2(0, controls ? -170 : -250);
        }

        void SetTitle(string title, string sub)
        {
            _title.text = title;
            // A null subtitle shows as empty text.
            _subtitle.text = sub ?? "";
        }

        void ClearItems()
        {
            // Destroy takes effect at the end of the frame, and Unity's null check skips rows
            // already destroyed. The list is emptied at once so new rows start at index 0.
            foreach (var it in _items) if (it) Destroy(it.gameObject);
            _items.Clear();
        }

        /// <summary>
        /// Buttons have no value or change handler, and options have no submit action.
        /// </summary>
        void Button(string label, Action onSubmit) => AddItem(label, null, null, onSubmit);
        void Option(string label, Func<string> value, Action<int> change) => AddItem(label, value, change, null);

        void AddItem(string label, Func<string> value, Action<int> change, Action submit)
        {
            // The starting size here is replaced when Layout runs.
            var row = Rect(_list, "Item_" + label, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), Vector2.zero, new Vector2(940, 62));
            var bg = row.gameObject.AddComponent<Image>();
            bg.color = new Color(1, 1, 1, 0);                       // görünmez tıklama kutusu
            var mr = row.gameObject.AddComponent<MenuRow>();
            // The transparent image is what mouse raycasts hit on the row. Built-in transitions
            // are off.
            mr.targetGraphic = bg;
            mr.transition = Selectable.Transition.None;
            // Vertical navigation with wrap-around, so up from the first row reaches the last one.
            mr.navigation = new Navigation { mode = Navigation.Mode.Vertical, wrapAround = true };

            // Buttons centre their label across the row; options left-align it and leave the right
            // side for the value.
            var lbl = Label(row, "Label", 44, value == null ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft, Color.white);
            Place(lbl.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(value == null ? 0 : -20, 0),
                new Vector2(value == null ? 900 : 860, 60));

            Text val = null;
            if (value != null)
            {
                val = Label(row, "Value", 40, TextAnchor.MiddleRight, Gold);
                val.font = _symbolFont != null ? _symbolFont : _font;
                val.fontStyle = FontStyle.Bold;
                Place(val.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(20, 0), new Vector2(860, 60));
            }

            mr.Init(label, lbl, val, bg, value, change, submit);
            _items.Add(mr);
        }

        /// <summary>
        /// Creates an object on the UI layer under parent. Passing false to SetParent keeps the
        /// local values, so anchors and size apply in the parent's space.
        /// </summary>
        static RectTransform Rect(Transform parent, string name, Vector2 aMin, Vector2 aMax, Vector2 pos, Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.layer = LayerMask.NameToLayer("UI");
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            rt.anchorMin = aMin; rt.anchorMax = aMax;
            rt.anchoredPosition = pos; rt.sizeDelta = size;
            return rt;
        }

        /// <summary>
        /// The pivot's y copies the anchor's y, so top-anchored objects hang down from their
        /// position and bottom-anchored ones grow upward.
        /// </summary>
        static void Place(RectTransform rt, Vector2 anchor, Vector2 pos, Vector2 size)
        {
            rt.anchorMin = rt.anchorMax = anchor;
            rt.pivot = new Vector2(0.5f, anchor.y);
            rt.anchoredPosition = pos; rt.sizeDelta = size;
        }

        Text Label(Transform parent, string name, int size, TextAnchor align, Color color)
        {
            // The box is 1.4 times the font size tall, and overflow lets text spill past it
            // instead of being cut off.
            var rt = Rect(parent, name, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(800, size * 1.4f));
            var t = rt.gameObject.AddComponent<Text>();
            t.font = _font; t.fontSize = size; t.alignment = align; t.color = color;
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            // Labels ignore raycasts so that clicks reach the row's image underneath.
            t.raycastTarget = false;
            return t;
        }
    }
}
