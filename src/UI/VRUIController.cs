/*
 * Runs the emulator's menu on a flat screen or in VR. Awake builds four sort comparers and
 * connects three tile grids to the game and save-state databases: games, filled saves for loading,
 * and one empty slot plus the filled saves for saving. Start hooks the camera and setting events,
 * clones the dialog, applies the control method and the runtime, then acts on a launch argument.
 * Setting changes come back through OnSettingChanged. Each Update polls hotkeys and switches
 * between the menu and the 3D video depending on whether the engine is running.
 */
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CurvedUI;
using System;
using UIWidgets;
using System.ComponentModel;
using System.Collections.Generic;
using DalvaRen.Utils;

namespace DalvaRen.UI
{
    public class VRUIController : MonoBehaviour
    {
        /// <summary>
        /// Static handle assigned in Awake; if more than one controller wakes, the last one is
        /// kept.
        /// </summary>
        public static VRUIController Ins;
        private GraphicRaycaster normalRaycaster;
        private CurvedUIRaycaster curvedRaycaster;
        private CurvedUIHandSwitcher handSwitcher;
        [SerializeField]
        private GameObject laserBeam;
        [SerializeField]
        private GameObject gaze;

        [SerializeField]
        public VRDialog dialogTemplate;
        /// <summary>
        /// Cloned from dialogTemplate in Start. MsgBox, DialogBox and DialogIsActive all use it, so
        /// they need Start to have run.
        /// </summary>
        private VRDialog dialog;

        /// <summary>
        /// Holds laserBeam or gaze, whichever SetControlMethod last chose. The flat-screen branch
        /// leaves it unchanged; Update shows it only while the menu is visible.
        /// </summary>
        GameObject UIPointer { get; set; }
        /// <summary>
        /// Drag threshold in pixels that VrRuntimeChanged applies under a VR runtime; flat-screen
        /// mode uses 5 instead.
        /// </summary>
        public int VRPixelDragThreshold = 15;

        /// <summary>
        /// Indexes 0 and 1 sort games; indexes 2 and 3 sort save slots. The game grid uses
        /// SortIndex and the save grids use SortIndex + 2, so SortIndex has to stay 0 or 1.
        /// </summary>
        Comparison<IItem>[] sortOptions = new Comparison<IItem>[4];
        /// <summary>
        /// Kept in SettingManager rather than a field, so the dropdown, the grids and
        /// OnSettingChanged all read the same shared value.
        /// </summary>
        int SortIndex {
            get {
                return SettingManager.Ins.SortOption;
            }
            set {
                SettingManager.Ins.SortOption = value;
            }
        }

        /// <summary>
        /// Reused buffer that the save grid's getData clears and refills on every call, so the list
        /// it returns only holds until the next reload.
        /// </summary>
        List<SaveConfig> saveList = new List<SaveConfig>();
        /// <summary>
        /// Command-line prefixes checked by ProcessArgs; only the first entry is read.
        /// </summary>
        private readonly string[] PARAMS = new string[] { "-id=" };

        /// <summary>
        /// Queued through Misc.RunInMainThread so the dialog is only touched on the main thread.
        /// Shows one Ok button at the dialog's current position over a translucent white
        /// background.
        /// </summary>
        public void MsgBox(string title, string message, bool modal=true)
        {
            Misc.RunInMainThread(() => {
                dialog.Show(title, message,
                     new DialogActions {
                        { "Ok", Dialog.Close }
                    },
                    "Ok",
                    dialog.transform.localPosition,
            onShow: null,
            setActive: true,
            closeTransform: null,
            backgroundColor: new Color(1, 1, 1, 0.3f),
            cref: null,
            onSelectButton: null,
            onClose: null);
            });
        }

        /// <summary>
        /// Built once and cached. Its Yes handler reads the game field, not a captured argument, so
        /// RemoveGame sets game every time before showing the dialog.
        /// </summary>
        UIWidgets.DialogActions removeGameProfileDialog;
        Game game;
        /// <summary>
        /// The first button's label becomes the default choice, so buttons must hold at least one
        /// entry or First throws. Uses a transparent background and the canvas on the first child.
        /// </summary>
        public void DialogBox(string title, string message, DialogActions buttons, bool modal=true)
        {
            Misc.RunInMainThread(() => {
                dialog.Show(title, message, buttons,
                buttons.First().Label,
                dialog.transform.localPosition,
                null,
                true,
                null,
                new Color(0, 0, 0, 0),
                transform.GetChild(0).GetComponent<Canvas>());
            });
      
        }

        /// <summary>
        /// Update checks this so a Back press does not pause or resume the game while a dialog is
        /// open.
        /// </summary>
        public bool DialogIsActive => dialog.gameObject.activeSelf;
        /// <summary>
        /// The comparers are built before any grid gets a SortOption, and each grid is given its
        /// getData before its first Reload.
        /// </summary>
        void Awake()
        {
            Ins = this;
            SettingManager.EngineMode = SettingManager.EngineModeEnum.PROFILE;
            screenCapture = FindObjectOfType<ScreenRecorder>();
            // 256x192 texture shared by several paths: Pause captures into it, OnSaveSS stores it
            // with a slot, and the current-game sprite displays it.
            ssTex = new Texture2D(256, 192, TextureFormat.RGB24, false);
            currentGameSS.sprite = Sprite.Create(ssTex, new Rect(0, 0, 256, 192), new Vector2(0.5f, 0.5f));

            video = FindObjectOfType<Video3D>();

            sortOptions[0] = (IItem x, IItem y) => x.Title.CompareTo(y.Title);
            sortOptions[1] = (IItem x, IItem y) =>
            {
                // Arguments are compared in reverse (y against x), so newer items come first.
                // Items with equal times fall back to title order.
                int temp = y.lastTime.CompareTo(x.lastTime);
                return temp == 0 ? sortOptions[0](x, y) : temp;
            };
            sortOptions[2] = (IItem x, IItem y) =>
            {
                // Empty slots sort ahead of filled ones. Both checks cast to SaveConfig, so these
                // two comparers expect save slots only.
                if ((x as SaveConfig).Empty)
                    return -1;
                if ((y as SaveConfig).Empty)
                    return 1;

                int temp = x.Title.CompareTo(y.Title);
                return temp == 0 ? y.lastTime.CompareTo(x.lastTime) : temp;
            };
            sortOptions[3] = (IItem x, IItem y) =>
            {
                if ((x as SaveConfig).Empty)
                    return -1;
                if ((y as SaveConfig).Empty)
                    return 1;

                // Newest first; slots with equal times are ordered by index 2, which is title and
                // then newest.
                int temp = y.lastTime.CompareTo(x.lastTime);
                return temp == 0 ? sortOptions[2](x, y) : temp;
            };

            sorting.SetValue(SortIndex);
            sorting.onValueChanged.AddListener(OnSortOptionChanged);

            // initialize game grid
            gameGrid.SortOption = sortOptions[SortIndex];
            // Awake never caches game data; Reload calls this lambda, so each reload reads the
            // current database list.
            gameGrid.getData = () =>
              {
                  return GameDB.Ins.GetList();
              };
            gameGrid.onOpen += OnSelectGame;
            gameGrid.Reload();

            // initialize load grid
            loadGrid.SortOption = sortOptions[SortIndex + 2];
            loadGrid.getData = () =>
            {
                // The load grid lists only filled slots, because an empty slot has nothing to
                // load.
                return SaveStateDB.Ins.SaveList.Where(t => { return !t.Empty; });
            };
            loadGrid.onOpen += OnLoadSS;
            loadGrid.Reload();

            // initialize save grid
            saveGrid.SortOption = sortOptions[SortIndex + 2];
            // Puts at most one empty slot first (the first one found), then every filled slot.
            // Example: slots [A empty, B, C empty, D] give [A, B, D].
            saveGrid.getData = () =>
            {
                saveList.Clear();

                foreach (var item in SaveStateDB.Ins.SaveList)
                {
                    if (item.Empty)
                    {
                        saveList.Add(item);
                        break;
                    }
                }

                foreach (var item in SaveStateDB.Ins.SaveList)
                {
                    if (!item.Empty)
                        saveList.Add(item);
                }
                return saveList;
            };
            saveGrid.onOpen += OnSaveSS;
            saveGrid.Reload();

            foreach (var grid in new GameTileView[] { gameGrid, loadGrid, saveGrid }){
                grid.SelectedBackgroundColor = Color.cyan;
                grid.HighlightedBackgroundColor = Color.white;
            }

            // uiSetting and uiCanvas are cached here because VrRuntimeChanged and SetControlMethod
            // change them on every runtime or control switch.
            uiSetting = ui.GetComponent<CurvedUISettings>();
            uiCanvas = ui.GetComponent<Canvas>();
            // The UI carries both raycasters; VrRuntimeChanged enables one and disables the other.
            foreach (var raycaster in ui.GetComponents<GraphicRaycaster>())
            {
                if (raycaster is CurvedUIRaycaster)
                    curvedRaycaster = raycaster as CurvedUIRaycaster;
                else
                    normalRaycaster = raycaster;
            }


        }

        /// <summary>
        /// The dialog is cloned before anything that might show it. VrRuntimeChanged runs one frame
        /// after SetControlMethod because of the yield. ProcessArgs runs last, so a launch argument
        /// acts only once the UI is fully set up.
        /// </summary>
        IEnumerator Start()
        {
            engine = Engine.Ins;
            handSwitcher = FindObjectOfType<CurvedUIHandSwitcher>();
            CameraControl.Ins.runtimeChanged += SetControlMethod;
            SettingManager.Ins.PropertyChanged += OnSettingChanged;

            // Passing true also collects paginators on inactive children, so DisableMenuHotkey and
            // EnableMenuHotkey reach the pagers on hidden tabs too.
            listControl = tabMenu.gameObject.GetComponentsInChildren<PaginatorControl>(true);
            // add Event sound
            tabMenu.OnTabSelect.AddListener((int i) => {
                // The sort dropdown is shown only for tab indexes 0 to 2.
                sorting.transform.parent.gameObject.SetActive(i <= 2);
                AudioManager.Ins.FireEvent(SoundEvent.TabSelect);
            });

            foreach (var grid in new GameTileView[] { gameGrid, loadGrid, saveGrid }){
                grid.onItemSelect.AddListener(() => { AudioManager.Ins.FireEvent(SoundEvent.ItemHover); });
            }

            // Fixed text for the about panel, with rich-text color tags.
            about.text = "<color=red>3dSenVR</color>\r\n<color=blue>Version 1.0.0</color>\r\n<color=yellow>Valtedor Studio</color>";

            dialog = dialogTemplate.Clone() as VRDialog;
            SetControlMethod();
            yield return null;
            VrRuntimeChanged();

            FindObjectOfType<VRSettingController>()?.AdjustRuntime();
            if (VrRuntime == (int)VRRuntime.None)
            {
                gameObject.AddComponent<UIScaler>();
            }
            ProcessArgs();
        }

        /// <summary>
        /// Handles only the first argument that starts with "-id=". For "-id=abc", the GUID "abc"
        /// is looked up in GameDB. An unknown id is logged and ignored. An empty profile first goes
        /// through FlashAndRunGame to pick a ROM; any other profile runs directly.
        /// </summary>
        public void ProcessArgs()
        {
            string[] args = System.Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith(PARAMS[0]))
                {
                    string GUID = args[i].Substring(PARAMS[0].Length);
                    selectedGame = GameDB.Ins[GUID];
                    if (selectedGame == null)
                    {
                        Debug.Log($"Profile with id {GUID}couldn't be found!");
                        return;
                    }
                    if (selectedGame.isEmpty)
                    {
                        FlashAndRunGame();
                        return;
                    }
                    else
                    {
                        RunGame();
                        return;
                    }
                }
            }
        }
        int VrRuntime
        {
            get
            {
                return SettingManager.Ins.VrRuntime;
            }
            set
            {
                SettingManager.Ins.VrRuntime = value;
            }
        }
        /// <summary>
        /// Runtime and control-method changes are queued onto the main thread. A sort change runs
        /// inline: it updates the dropdown and gives new comparers to all three grids, with the +2
        /// offset for the save grids.
        /// </summary>
        void OnSettingChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "ControlMethodId")
            {
                Misc.RunInMainThread(() =>
                {
                    SetControlMethod();
                });
                return;
            }
            if (args.PropertyName == "VrRuntimeId")
            {
                Misc.RunInMainThread(() =>
                {
                    VrRuntimeChanged();
                });
                return;
            }
            if (args.PropertyName == "SortOptionId")
            {
                sorting.SetValue(SortIndex);
                gameGrid.SortOption = sortOptions[SortIndex];
                saveGrid.SortOption = sortOptions[SortIndex + 2];
                loadGrid.SortOption = sortOptions[SortIndex + 2];
                return;
            }
        }
        /// <summary>
        /// Flat-screen mode places the UI 1.4 units ahead, flat (angle 0), with a 5-pixel drag
        /// threshold and the plain raycaster. VR places it 2.6 units ahead with a 120-degree curve,
        /// VRPixelDragThreshold and the curved raycaster. It also points the input module at the
        /// current main camera.
        /// </summary>
        void VrRuntimeChanged()
        {
            transform.localPosition = SettingManager.Ins.VrRuntime == (int)VRRuntime.None ?
                new Vector3(0f, 0f, 1.4f) : new Vector3(0f, 0f, 2.6f);
            CurvedUIEventSystem.instance.pixelDragThreshold = SettingManager.Ins.VrRuntime == (int)VRRuntime.None ? 5 : VRPixelDragThreshold;

            if (VrRuntime == (int)VRRuntime.None)
            {
				// The unused raycaster is only disabled, so a later runtime change can enable it
				// again; one is left to handle pointer hits.
				curvedRaycaster.enabled = false;
                normalRaycaster.enabled = true;
            }
            else
            {
                normalRaycaster.enabled = false;
                curvedRaycaster.enabled = true;
            }

            uiSetting.Angle = VrRuntime == (int)VRRuntime.None ? 0 : 120;
            FindObjectOfType<CurvedUIInputModule>().EventCamera = Camera.main;
        }
        /// <summary>
        /// Under a VR runtime, ControlMethod 0 selects the laser (Oculus or SteamVR 2 input) and 1
        /// selects a gaze reticle 2 units in front of the main camera; any other value leaves the
        /// pointers alone. Flat-screen mode hides both and uses the world mouse. RenderMethod then
        /// decides which camera the canvas uses for events.
        /// </summary>
        void SetControlMethod()
        {
            if (VrRuntime > (int)VRRuntime.None)
            {
                if (SettingManager.Ins.ControlMethod == 0)
                {
                    gaze.SetActive(false);
                    laserBeam.SetActive(true);
                    UIPointer = laserBeam;
					if(VrRuntime == (int)VRRuntime.Oculus)
					{
						CurvedUIInputModule.ControlMethod = CurvedUIInputModule.CUIControlMethod.OCULUSVR;
					}
					else
					{
                        CurvedUIInputModule.ControlMethod = CurvedUIInputModule.CUIControlMethod.STEAMVR_2;
                    }
                }
                else if (SettingManager.Ins.ControlMethod == 1)
                {
                    gaze.SetActive(true);
                    // The reticle is parented to the camera, so it follows head movement at a
                    // fixed distance.
                    gaze.transform.SetParent(Camera.main.transform);
                    gaze.transform.localPosition = new Vector3(0, 0, 2);
                    gaze.transform.localRotation = Quaternion.identity;
                    laserBeam.SetActive(false);
                    UIPointer = gaze;
                    CurvedUIInputModule.ControlMethod = CurvedUIInputModule.CUIControlMethod.GAZE;
                }

            }
            else
            {
                gaze.SetActive(false);
                laserBeam.SetActive(false);
                CurvedUIInputModule.ControlMethod = CurvedUIInputModule.CUIControlMethod.WORLD_MOUSE;
            }

            if (SettingManager.Ins.RenderMethod == 0)
                uiCanvas.worldCamera = Camera.main;
            else
                uiCanvas.worldCamera = CameraControl.Ins.RtCam;
        }
        /// <summary>
        /// Only writes the setting; the grids receive their new comparers in OnSettingChanged's
        /// sort branch.
        /// </summary>
        public void OnSortOptionChanged(int index)
        {
            SortIndex = index;
        }
        /// <summary>
        /// Ignored while the engine is loading. When games are sorted by last time (index 1), the
        /// game grid is told an item changed so its order can follow.
        /// </summary>
        void OnLoadSS(GameSlotItem slot)
        {
            if (engine.IsLoading)
                return;
            Emulator.Ins.LoadStateProfile(slot.item as SaveConfig);
            if(SortIndex == 1)
            {
                gameGrid.ItemChanged();
            }
        }
        void OnSaveSS(GameSlotItem slot)
        {
            if (engine.IsLoading)
                return;
            // The captured ssTex is stored with the slot. Both grids reload because the slot may
            // have gone from empty to filled.
            Emulator.Ins.SaveStateProfile(slot.item as SaveConfig, ssTex);
            saveGrid.Reload();
            loadGrid.Reload();
        }
        /// <summary>
        /// ssTexture is created at 2x2 the first time and then reused; LoadImage replaces its size
        /// and pixels. If the file does not exist, nothing changes.
        /// </summary>
        void SetSS(Game game, string path)
        {
			if (ssTexture == null)
			{
				ssTexture = new Texture2D(2, 2);
			}
            if (System.IO.File.Exists(path))
            {
                ssTexture.LoadImage(System.IO.File.ReadAllBytes(path));
                game.AssignGraphic(ssTexture);
            }
        }
        /// <summary>
        /// Menu hotkeys stay off while the browser is open and come back on both the select path
        /// and the cancel path. leftPanel is true only in flat-screen mode.
        /// </summary>
        public void ImportSS(Game _game)
        {
            bool leftPanel = VrRuntime == (int)VRRuntime.None;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
            DisableMenuHotkey();
            browser.Show(FileBrowser.Type.OPEN, "jpg|png", path =>
            {
                SetSS(_game, path);
                gameGrid.Reload();
                EnableMenuHotkey();
            }, path => {
                EnableMenuHotkey();
            }, leftPanel, "Select external cover art");
        }
        public void RemoveGame(Game _game)
        {
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
            if (removeGameProfileDialog == null)
            {
                // If the game is the one currently running, the emulator is stopped before its
                // save states and profile are removed. All three grids then reload.
                removeGameProfileDialog = new DialogActions { { "Yes", () => {
                    if(Emulator.Ins.CurrentGame == game)
                    {
                        Emulator.Ins.Stop();
                    }
                    SaveStateDB.Ins.RemoveGame(game);
                    GameDB.Ins.Remove(game);
                    gameGrid.Reload();
                    saveGrid.Reload();
                    loadGrid.Reload();
                    return Dialog.Close();
                }},
                            { "No", () => {
                    return Dialog.Close(); } }
            };
            }
            game = _game;
            DialogBox(game.Title, "Do you want to delete the game and its save states ?", removeGameProfileDialog);
        }
        UIWidgets.DialogActions removeSaveStateDialog;
        SaveConfig config;
        public void RemoveSaveState(SaveConfig _config)
        {
            if (removeSaveStateDialog == null)
            {
                // Reads the config field set just below, so the cached action set always acts on
                // the latest slot requested.
                removeSaveStateDialog = new DialogActions { { "Yes", () => {
                    SaveStateDB.Ins.Remove(config);
                    saveGrid.Reload();
                    loadGrid.Reload();
                    return Dialog.Close();
                }},
                            { "No", () => {
                    return Dialog.Close(); }
                            }
            };
            }
            config = _config;
            DialogBox(config.Title, "Do you want to delete the slot " + config.Id + " ?", removeSaveStateDialog);
        }
        public void AddGameProfile()
        {
            bool leftPanel = VrRuntime == (int)VRRuntime.None;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
            DisableMenuHotkey();
            browser.Show(FileBrowser.Type.OPEN, "3dn", path => {
                GameDB.Ins.ImportProfile(path, true);
                GameDB.Ins.SaveConfig();
                gameGrid.Reload();
                EnableMenuHotkey();
            }, path => {
                EnableMenuHotkey();
            }, leftPanel, "Select external 3D profile");
        }
        UIWidgets.DialogActions resetResumeDialog;
        /// <summary>
        /// The A button, the left trigger or a right click always re-picks the ROM. Otherwise an
        /// empty profile asks for a ROM, the current game offers Reset or Resume, and any other
        /// game runs directly. While the engine is loading, the call returns before a game is
        /// chosen.
        /// </summary>
        void OnSelectGame(GameSlotItem slot)
        {
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);

            if(resetResumeDialog == null)
            {
                resetResumeDialog = new DialogActions
                {
                    {
                        "Reset", () => {
                            RunGame();
                            return Dialog.Close();
                        }
                    },
                    {
                        "Resume", () => {
                            Resume();
                            return Dialog.Close();
                        }
                    }
                };
            }

            if (engine.IsLoading)
                return;
            selectedGame = slot.item as Game;
            if (selectedGame != null)
            {
                // Both this check and the isEmpty check below lead to FlashAndRunGame, so a ROM
                // can be re-picked even for a filled profile.
                if (ExtGamepad.Ins.ButtonDown(NesButton.A) || LeftTriggerDown() || Input.GetMouseButtonDown(1)) //right click
                {
                    FlashAndRunGame();
                    return;
                }
                if (selectedGame.isEmpty)
                {
                    FlashAndRunGame();
                }
                else if (engine.currentGame == selectedGame)
                {
                    DialogBox(selectedGame.Title, "Do you want to reset the progress?", resetResumeDialog);
                }
                else
                {
                    RunGame();
                }
            }
        }
        /// <summary>
        /// Stays null until Start fills it, so the hotkey toggles need Start to have run.
        /// </summary>
        PaginatorControl[] listControl = null;
        void DisableMenuHotkey()
        {
            tabMenu.enabled = false;
            listControl.ForEach(control => { control.enabled = false; });
        }
        void EnableMenuHotkey()
        {
            tabMenu.enabled = true;
            listControl.ForEach(control => { control.enabled = true; });
        }
        /// <summary>
        /// The chosen path is stored on selectedGame and the database is saved before RunGame, so
        /// the game opens with the new ROM.
        /// </summary>
        void FlashAndRunGame()
        {
            bool leftPanel = VrRuntime == (int)VRRuntime.None;
            DisableMenuHotkey();
            browser.Show(FileBrowser.Type.OPEN, "nes|zip|7z",
                path =>
                {
                    selectedGame.romPath = path;
                    GameDB.Ins.SaveConfig();
                    EnableMenuHotkey();
                    RunGame();
                },
                path =>
                {
                    EnableMenuHotkey();
                },
                leftPanel, "Select ROM");
        }
        void RunGame()
        {
            Emulator.Ins.OpenGame(selectedGame);
            if(SortIndex == 1)
            {
                gameGrid.ItemChanged();
            }
        }
        /// <summary>
        /// The screenshot coroutine starts before the emulator pauses.
        /// </summary>
        void Pause()
        {
            StartCoroutine(screenCapture.Capture(ssTex));
            Emulator.Ins.Pause();
        }
        void Resume()
        {
            Emulator.Ins.Play();
        }
        /// <summary>
        /// Does nothing when the engine is neither running nor paused.
        /// </summary>
        void Toggle()
        {
            if (Engine.Ins.IsRunning)
                Pause();
            else if (Engine.Ins.IsPaused)
                Resume();
        }

        ScreenRecorder screenCapture;
        Texture2D ssTex;
        public Image currentGameSS;
        Engine engine;
        Video3D video;
        Game selectedGame;

        /// <summary>
        /// Update copies the last reading into oldTriggerPressed before sampling again, so
        /// TriggerUp and TriggerDown each report a change for one frame only.
        /// </summary>
        bool oldTriggerPressed = false;
        bool triggerPressed = false;
        bool longTap = false;
        Texture2D ssTexture;

        /// <summary>
        /// Starts with an empty handler, so it can be invoked even when nothing has subscribed.
        /// </summary>
        public static event Action onViewChange = () => { };

        bool TriggerUp()
        {
            return oldTriggerPressed && !triggerPressed;
        }
        bool TriggerDown()
        {
            return !oldTriggerPressed && triggerPressed;
        }
        bool TriggerPressed()
        {
            if (CurvedUIInputModule.CustomControllerButtonState)
                return true;
            return false;
        }
        /// <summary>
        /// Only the OpenVR runtime is checked. A missing action or state counts as not pressed.
        /// </summary>
        bool LeftTriggerDown()
        {
            if (VrRuntime == (int)VRRuntime.OpenVR)
            {
                if (Valve.VR.SteamVR_Actions.default_InteractUI?.GetState(Valve.VR.SteamVR_Input_Sources.LeftHand) ?? false)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// A long Back press resets the view. A short press, when no dialog is open, cancels an
        /// open file browser or else pauses or resumes. The menu and the video are then shown to
        /// match the running state.
        /// </summary>
        void Update()
        {
            HotKeyProcess();

            oldTriggerPressed = triggerPressed;
            triggerPressed = TriggerPressed();

            bool running = engine.IsRunning;

            if (!engine.IsLoading)
            {
                if (ExtGamepad.Ins.ButtonLongPress(NesButton.Back))
                {
                    CameraControl.Ins.ResetView(true);
                }
                else if (!DialogIsActive &&
                    ExtGamepad.Ins.ButtonPress(NesButton.Back))
                {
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
     

            // True on the frame the menu visibility disagrees with the running state, which is
            // just before the switch below. If a 2D game has just stopped running, its tile gets
            // the current screenshot.
            if ((ui.activeSelf && running) || (!ui.activeSelf && !running)){
                if ((Emulator.Ins.CurrentGame?.Is2D ?? false) && !running)
                {
                    Emulator.Ins.AssignGameGraphic(ssTex);
                    gameGrid.UpdateGraphic(Emulator.Ins.CurrentGame);
                }
                onViewChange();
            }
            video.gameObject.SetActive(running);
            ui.SetActive(!running);

            // The pointer is hidden while a game runs, and always under the Oculus runtime.
            UIPointer?.SetActive(!running & !(VrRuntime == (int)VRRuntime.Oculus));
            currentGameSS.transform.parent.gameObject.SetActive(!engine.IsStopped);
            progressbar.gameObject.SetActive(engine.IsLoading);
            if (engine.IsLoading)
            {
                // Scales progress to the bar's range; for example, Progress 0.5 with Max 100 gives
                // 50.
                progressbar.Value = (int) (Engine.Ins.Progress * progressbar.Max);
            }
        }

        /// <summary>
        /// The A button, the left trigger or a right click makes the current screenshot the game's
        /// cover; a plain click resumes the game.
        /// </summary>
        public void OnClickCurrentGame()
        {
            if (ExtGamepad.Ins.ButtonDown(NesButton.A) || 
                LeftTriggerDown() ||
                Input.GetMouseButtonDown(1))
            {
                Emulator.Ins.AssignGameGraphic(ssTex);
                gameGrid.UpdateGraphic(Emulator.Ins.CurrentGame);
            }
            else
            {
                Resume();
            }
        }
        public void OnClickExport()
        {
            Emulator.Ins.ExportScene();
        }
        /// <summary>
        /// Plays the select sound, then opens the community page in the system browser.
        /// </summary>
        public void OnClickRepo()
        {
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
            Application.OpenURL("https://valtedor.itch.io/3dsen-maker/community");
        }
        public void ExitButtonClick()
        {
            Emulator.Ins.Quit();
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so each quick action fires on: A held while Select (or
        /// Start) is released on pad 0, the same on pad 1, or a stick button. A quick save needs a
        /// loaded game and stores no thumbnail. A quick load needs a filled QuickSave slot.
        /// </summary>
        void HotKeyProcess()
        {
            if (ExtGamepad.Ins.ButtonDown(NesButton.L))
            {
                Emulator.Ins.RollBack();
                NotificationManager.Ins.Notify("Roll Back", NotificationManager.MsgType.Normal, 1);
            }
            if (ExtGamepad.Ins.Pressed(NesButton.R))
            {
                Emulator.Ins.FastForward();
                NotificationManager.Ins.Notify("Fast Forward", NotificationManager.MsgType.Normal, 1);
            }
            if (ExtGamepad.Ins.ButtonHold(NesButton.A, 0) && ExtGamepad.Ins.ButtonUp(NesButton.Select, 0) ||
                ExtGamepad.Ins.ButtonHold(NesButton.A, 1) && ExtGamepad.Ins.ButtonUp(NesButton.Select, 1) ||
                ExtGamepad.Ins.ButtonDown(NesButton.Stick1))
            {
                if (engine.currentGame != null)
                {
                    Emulator.Ins.SaveStateProfile(SaveStateDB.Ins.QuickSave, null);
                    NotificationManager.Ins.Notify("Quick Save", NotificationManager.MsgType.Normal, 4);
                }
            }
            if (ExtGamepad.Ins.ButtonHold(NesButton.A, 0) && ExtGamepad.Ins.ButtonUp(NesButton.Start, 0) ||
                ExtGamepad.Ins.ButtonHold(NesButton.A, 1) && ExtGamepad.Ins.ButtonUp(NesButton.Start, 1) ||
                ExtGamepad.Ins.ButtonDown(NesButton.Stick2))
            {
                if (!SaveStateDB.Ins.QuickSave.Empty)
                {
                    Emulator.Ins.LoadStateProfile(SaveStateDB.Ins.QuickSave);
                    NotificationManager.Ins.Notify("Quick Load", NotificationManager.MsgType.Normal, 4);
                }
            }
            if (Input.GetKeyDown(KeyCode.F3))
            {
                Emulator.Ins.ExportScene();
            }
        }

        /// <summary>
        /// Awake uses the public grid, dropdown, browser and UI references directly without looking
        /// them up, so they have to be set on the component.
        /// </summary>
        CurvedUISettings uiSetting;
        Canvas uiCanvas;
        public GameTileView gameGrid;
        public GameTileView loadGrid;
        public GameTileView saveGrid;
        [SerializeField]
        public UnityEngine.UI.Dropdown sorting;
        public FileBrowser browser;
        public UIWidgets.Tabs tabMenu;
        public GameObject ui;
        public Text about;
        public Progressbar progressbar;
    }
}
