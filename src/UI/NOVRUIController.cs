/*
 * Drives the emulator's menu: a game list, save-slot grids, dialogs, a file browser and the switch
 * between menu and game video. Awake gives each grid a data function and an open handler, so
 * opening a tile leads to OnSelectGame, OnLoadSS or OnSaveSS, which call into the emulator. Start
 * caches the engine, clones the dialog and adds sound hooks. MsgBox and DialogBox therefore only
 * work after Start. Each frame, Update reads the engine state to choose between the menu and the
 * video. It also handles F2 presses, keeps the pointer and progress bar in sync, and raises
 * onViewChange on the frame the view flips.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HedgehogTeam.EasyTouch;
using DalvaRen;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using static DalvaRen.Utils.Misc;

namespace DalvaRen.UI
{
    public class NOVRUIController : MonoBehaviour
    {
        /// <summary>
        /// Singleton handle that Awake sets. If several controllers wake, the last one wins.
        /// </summary>
        public static NOVRUIController Ins;
        private GraphicRaycaster normalRaycaster;
        private CurvedUI.CurvedUIRaycaster curvedRaycaster;

        [SerializeField] private GameObject laserBeam;

        [SerializeField] private GameObject gaze;
        [SerializeField] public VRDialog dialogTemplate;
        private VRDialog dialog;
        private GameObject UIPointer { get; set; }
        public GameTileView gameGrid;
        public GameTileView loadGrid;
        public GameTileView saveGrid;

        public FileBrowser browser;
        public Tabs tabMenu;

        public GameObject ui;
        public Text about;

        public Progressbar progressbar;

        private PaginatorControl[] listControl;

        /// <summary>
        /// Starts as an empty lambda, so Update can invoke it with no subscribers and no null
        /// check.
        /// </summary>
        public static event Action onViewChange = () => { };

        private ScreenRecorder screenCapture;

        /// <summary>
        /// Holds two list providers that sortIndex chooses between: index 0 sorts by title and
        /// index 1 by most recent play.
        /// </summary>
        private Func<IEnumerable<IItem>>[] sortOptions = new Func<IEnumerable<IItem>>[2];

        public RawImage currentGameImage;
        private Engine engine;
        private Video3D video;

        private Game selectedGame;

        /// <summary>
        /// Stores the image on currentGameImage itself. Because of the `as` cast, the getter
        /// returns null if that texture is not a Texture2D.
        /// </summary>
        public Texture2D screenshot
        {
            get { return currentGameImage.texture as Texture2D; }
            set { currentGameImage.texture = value; }
        }

        private int sortIndex;

        private bool longTap;
        /// <summary>
        /// Runs on the main thread through RunInMainThread, because the dialog is a Unity object.
        /// The dialog has a single Ok button that just closes it.
        /// </summary>
        public void MsgBox(string title, string message, bool modal = true)
        {
            Utils.Misc.RunInMainThread(() => {
                dialog.Show(title, message, new DialogActions { { "Ok", UIWidgets.DialogCustom<UIWidgets.Dialog>.Close } }, "Ok",
                    dialog.transform.localPosition, null, true, null,
                    color: new Color(1f, 1f, 1f, 0.3f));
            });
        }
        /// <summary>
        /// Built lazily on the first OnSelectGame call and reused for every later reset/resume
        /// prompt.
        /// </summary>
        private DialogActions resetResumeDialog;
        /// <summary>
        /// The first button's label becomes the default button, so buttons must not be empty, or
        /// First() throws. The dialog is shown on the Canvas of this object's first child.
        /// </summary>
        public void DialogBox(string title, string message, DialogActions buttons, bool modal = true)
        {
            Utils.Misc.RunInMainThread(() => {
                dialog.Show(title, message, buttons, buttons.First().Label, 
                    dialog.transform.localPosition, null, true, null,
                    color: new Color(0, 0, 0, 0),
                    parentCanvas: transform.GetChild(0).GetComponent<Canvas>()
                    ); 
            });
        }

        /// <summary>
        /// Update reads this to stop a short F2 press from pausing or resuming while a dialog is
        /// open.
        /// </summary>
        public bool DialogIsActive
        {
            get { return dialog.gameObject.activeSelf; }
        }

        /// <summary>
        /// Creates a 256x192 RGB24 texture that Pause captures into and that save states store. It
        /// then binds each grid to its data source and open handler.
        /// </summary>
        void Awake()
        {
            Ins = this;
            SettingManager.EngineMode = SettingManager.EngineModeEnum.PROFILE;
            screenCapture = GameObject.FindObjectOfType<ScreenRecorder>();
            screenshot = new Texture2D(256, 192, TextureFormat.RGB24, false);
            video = GameObject.FindObjectOfType<Video3D>();
            sortOptions[0] = () =>
            {
                return GameDB.Ins.GetList((x, y) => x.Title.CompareTo(y.Title));
            };

            sortOptions[1] = () =>
            {
                // Compares y with x, so the order is descending and the newest lastTime comes
                // first.
                return GameDB.Ins.GetList((x, y) => y.lastTime.CompareTo(x.lastTime));
            };
            sortIndex = 0;
            gameGrid.getData = sortOptions[sortIndex];
            gameGrid.onOpen += OnSelectGame;
            gameGrid.Reload();

            // The load grid lists only filled slots. The save grid lists every slot, so empty ones
            // can be written.
            loadGrid.getData = () => { return SaveStateDB.Ins.SaveList.Where(t => !t.Empty); };
            loadGrid.onOpen += OnLoadSS;
            loadGrid.Reload();

            saveGrid.getData = () => { return SaveStateDB.Ins.SaveList; };
            saveGrid.onOpen += OnSaveSS;
            saveGrid.Reload();


            // The UI can carry two raycasters. The curved one is recognised by its type, and any
            // other becomes the flat one. If several of a kind exist, the last one found is kept.
            foreach (var c in ui.GetComponents<GraphicRaycaster>())
            {
                if (c is CurvedUI.CurvedUIRaycaster)
                {
                    curvedRaycaster = c as CurvedUI.CurvedUIRaycaster;
                }
                else
                {
                    normalRaycaster = c;
                }
            }
        }

        void Start()
        {
            engine = Engine.Ins;
            // Passing true also finds paginators on inactive tabs, so the hotkey toggles reach
            // every page control.
            listControl = tabMenu.gameObject.GetComponentsInChildren<PaginatorControl>(true);
            tabMenu.OnTabSelect.AddListener((i) =>
            {
                AudioManager.Ins.FireEvent(SoundEvent.TabSelect);
            });

            foreach (var grid in new[] { gameGrid, loadGrid, saveGrid })
            {
                grid.onItemSelect.AddListener(() => { AudioManager.Ins.FireEvent(SoundEvent.ItemHover); });
                // These are added after Awake's handlers, and multicast delegates run in
                // subscription order. The open action therefore runs before the select sound.
                grid.onOpen += item => { AudioManager.Ins.FireEvent(SoundEvent.ItemSelect); };
            }
            about.text = "<color=red>3dSenVR</color>\r\n<color=blue>Version 1.0.0</color>\r\n<color=yellow>Valtedor Studio</color>";

            // dialog stays null until this line. Every dialog call depends on Start having run.
            dialog = (VRDialog)dialogTemplate.Clone();
            
        }

        void OnEnable()
        {
            // Subscribed in OnEnable and removed in OnDisable, so the gesture handlers only fire
            // while this component is enabled.
            EasyTouch.On_LongTapEnd += OnLongTap;
            EasyTouch.On_SimpleTap += OnSimpleTap;
        }

        void OnDisable()
        {
            EasyTouch.On_LongTapEnd -= OnLongTap;
            EasyTouch.On_SimpleTap -= OnSimpleTap;
        }

        private int VrRuntime
        {
            get { return SettingManager.Ins.VrRuntime; }
            set { SettingManager.Ins.VrRuntime = value; }
        }

        /// <summary>
        /// Exactly one raycaster is enabled: the flat one when no VR runtime is set, the curved one
        /// otherwise. The panel sits at z 1.55 without VR and 2.0 with it.
        /// </summary>
        private void VrRuntimeChanged()
        {
            if (normalRaycaster != null)
            {
                normalRaycaster.enabled = (VrRuntime == (int)VRRuntime.None);
            }

            if (curvedRaycaster != null)
            {
                curvedRaycaster.enabled = (VrRuntime != (int)VRRuntime.None);
            }

            transform.localPosition = VrRuntime == (int)VRRuntime.None ? new Vector3(0, 0, 1.55f) : new Vector3(0, 0, 2.0f);
        }

        private void OnLongTap(Gesture ges)
        {
            longTap = true;
        }

        private void OnSimpleTap(Gesture ges)
        {
            longTap = false;
        }

        /// <summary>
        /// Only index 0 or 1 is valid. Any other index throws when indexing sortOptions.
        /// </summary>
        public void OnSortOptionChanged(int index)
        {
            sortIndex = index;
            gameGrid.getData = sortOptions[sortIndex];
            gameGrid.Reload();
        }

        /// <summary>
        /// Opening a slot is ignored while the engine is loading.
        /// </summary>
        void OnLoadSS(GameSlotItem slot)
        {
            if (engine.IsLoading)
            {
                return;
            }
            Emulator.Ins.LoadStateProfile(slot.item as SaveConfig);

        }

        /// <summary>
        /// Stores the current screenshot, which Pause captured, together with the state. It then
        /// redraws the slot and reloads the load grid so a newly filled slot appears there.
        /// </summary>
        void OnSaveSS(GameSlotItem slot)
        {
            if (engine.IsLoading)
            {
                return;
            }
            Emulator.Ins.SaveStateProfile(slot.item as SaveConfig, screenshot);
            slot.SetData(slot.item);
            loadGrid.Reload();

        }

        /// <summary>
        /// Decides what opening a game does. Holding Select, or choosing an empty game, opens the
        /// ROM browser. Choosing the game that is already current asks whether to reset or resume.
        /// Any other game runs at once.
        /// </summary>
        void OnSelectGame(GameSlotItem slot)
        {
            if (resetResumeDialog == null)
            {
                resetResumeDialog = new DialogActions{
                    {"Reset", ()=>{
                        RunGame();
                        // Running updates lastTime, so the list is re-sorted only when it is
                        // ordered by recency.
                        if (sortIndex == 1)
                        {
                            gameGrid.Reload();
                        }
                        return UIWidgets.DialogCustom<UIWidgets.Dialog>.Close();
                    }}, 
                    {"Resume", ()=>{
                        Resume();
                        return UIWidgets.DialogCustom<UIWidgets.Dialog>.Close();
                    }}
                };
            }

            if (engine.IsLoading)
            {
                return;
            }
            selectedGame = slot.item as Game;
            if (selectedGame != null)
            {
                if (ExtGamepad.Ins.ButtonDown(NesButton.Select) || LeftTriggerDown())
                {
                    FlashAndRunGame();
                    return;
                }
                if (selectedGame.isEmpty)
                {
                    FlashAndRunGame();
                }
                else
                {
                    if (engine.currentGame == selectedGame)
                    {
                        DialogBox(selectedGame.Title, "Do you want to reset the progress?", resetResumeDialog);
                    }
                    else
                    {
                        RunGame();
                        if (sortIndex == 1)
                        {
                            gameGrid.Reload();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns off tab and paginator input while the file browser is open, so its directional
        /// input does not also page the menus behind it.
        /// </summary>
        private void DisableMenuHotkey()
        {
            tabMenu.enabled = false;
            listControl.ForEach((control) =>
            {
                control.enabled = false;
            });
        }

        private void EnableMenuHotkey()
        {
            tabMenu.enabled = true;
            listControl.ForEach((control) =>
            {
                control.enabled = true;
            });
        }

        void FlashAndRunGame()
        {
            // The browser's leftPanel flag is set only when no VR runtime is selected.
            bool leftPanel = (VrRuntime == (int)VRRuntime.None);
            DisableMenuHotkey();
            browser.Show(FileBrowser.Type.OPEN, "nes|zip",
                (path) =>
                    {
                        // On confirm, the chosen ROM path is stored and the game database saved
                        // before the game runs. On cancel, only the menu input is restored.
                        selectedGame.romPath = path;
                        GameDB.Ins.SaveConfig();
                        EnableMenuHotkey();
                        RunGame();
                    },
                    (path) => { EnableMenuHotkey(); },
                    leftPanel
                    );
        }

        void RunGame()
        {
            // Stamps the play time in Unix seconds. sortOptions[1] sorts on this value.
            selectedGame.lastTime = DateTimeOffset.Now.ToUnixTimeSeconds();
            Emulator.Ins.OpenGame(selectedGame);
        }

        void Pause()
        {
            // The capture runs as a coroutine, so the screenshot may finish on a later frame than
            // the pause.
            StartCoroutine(screenCapture.Capture(screenshot));
            Emulator.Ins.Pause();
        }

        void Resume()
        {
            Emulator.Ins.Play();
        }

        /// <summary>
        /// A running engine pauses and a paused one resumes. In any other state nothing happens.
        /// </summary>
        void Toggle()
        {
            if (Engine.Ins.IsRunning)
            {
                Pause();
            }
            else
            {
                if (Engine.Ins.IsPaused)
                {
                    Resume();
                }
            }
        }

        /// <summary>
        /// Edge detection: Update copies last frame's value into oldTriggerPressed before sampling
        /// again. TriggerDown is true only on the frame a press begins.
        /// </summary>
        bool oldTriggerPressed;
        bool triggerPressed;
        bool TriggerUp() { return oldTriggerPressed && !triggerPressed; }
        bool TriggerDown() { return !oldTriggerPressed && triggerPressed; }

        bool TriggerPressed() { return false; }

        bool LeftTriggerDown() { return false; }

        void Update()
        {
            oldTriggerPressed = triggerPressed;
            triggerPressed = TriggerPressed();
            bool isRunning = engine.IsRunning;
            if (!engine.IsLoading)
            {
                // Because of the else, a frame that reports a long F2 press only resets the view
                // and skips the toggle.
                if (ExtGamepad.Ins.ButtonLongPress(NesButton.F2))
                {
                    CameraControl.Ins.ResetView(true);
                }
                else if (!DialogIsActive && ExtGamepad.Ins.ButtonPress(NesButton.F2))
                {
                    // With the file browser open, F2 cancels the browser instead of pausing or
                    // resuming.
                    if (browser.transform.parent.gameObject.activeSelf)
                    {
                        browser.CancelButtonClicked();
                    }
                    else
                    {
                        Toggle();
                    }
                }
            }

            // True when the menu's visibility disagrees with the running state, which happens on
            // the frame the view must flip. For example, on pausing isRunning turns false while ui
            // is still hidden. A 2D game then gets the screenshot as its tile image.
            if (ui.activeSelf & isRunning || (!ui.activeSelf && !isRunning))
            {
                if (Emulator.Ins.CurrentGame.Is2D && !isRunning)
                {
                    Emulator.Ins.AssignGameGraphic(screenshot);
                    gameGrid.UpdateGraphic(Emulator.Ins.CurrentGame);
                }
                onViewChange();
            }
            // The video and the menu are always opposite: one is active exactly when the other is
            // not.
            video.gameObject.SetActive(isRunning);
            ui.SetActive(!isRunning);
            // The pointer shows only in the menu. Under VRRuntime.Oculus it also needs OVRPlugin
            // to report input focus.
            UIPointer?.SetActive(!isRunning && (VrRuntime != (int)VRRuntime.Oculus || OVRPlugin.hasInputFocus));
            currentGameImage.transform.parent.gameObject.SetActive(!engine.IsStopped);
            progressbar.gameObject.SetActive(engine.IsLoading);
            if (engine.IsLoading)
            {
                // Scales Progress by the bar's maximum and truncates. For example, Progress 0.42
                // with Max 100 shows 42.
                progressbar.Value = (int)(Engine.Ins.Progress * progressbar.Max);
            }
        }

        /// <summary>
        /// With Select held, the current screenshot becomes the current game's tile image.
        /// Otherwise the game resumes.
        /// </summary>
        public void OnClickCurrentGame()
        {
            if (ExtGamepad.Ins.ButtonDown(NesButton.Select) || LeftTriggerDown())
            {
                Emulator.Ins.AssignGameGraphic(screenshot);
                gameGrid.UpdateGraphic(Emulator.Ins.CurrentGame);
            }
            else
            {
                Resume();
            }
        }
    }
}
