/*
 * Runs the main menu and input for the emulator. It opens and closes the tabbed menu panel,
 * pausing or resuming the emulator, and sends buttons, keyboard shortcuts and touch gestures to
 * Emulator, Engine and camera calls. A tap raycasts into the scene to pick a tile, and a
 * Shift-swipe draws a selection rectangle whose collider is used for box selection; either can
 * pause play and open the "Editor" tab. DisablePanel records the open tab in lastActiveTab, and
 * EnablePanel reopens it, falling back to the first tab. AdjustUI sets the canvas layout after
 * start and again whenever the VR runtime setting changes.
 */
using System.Collections;
using System.Collections.Generic;
using HedgehogTeam.EasyTouch;
using DalvaRen.Engine3D;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UIWidgets;
using System.IO;
using DalvaRen.Utils;

namespace DalvaRen.UI {
public class UIController : MonoBehaviour {
  /// <summary>
  /// Set in Awake to the instance that woke last.
  /// </summary>
  public static UIController Ins { get; private set; }
  // Menu Shortcut Settings
  public const KeyCode ResetViewKey = KeyCode.F4;
  public const KeyCode ToggleModeKey = KeyCode.F2;
  public const KeyCode SpeedUpKey = KeyCode.F6;
  public const KeyCode SpeedDownKey = KeyCode.F5;

  // Public Components
  public FileBrowser fileBrowser;
  public RectTransform mainUI;
  public GameObject[] menuButtonImage;
  public Tabs menuPanel;
  public MonoBehaviour oculusPad;
  public MonoBehaviour openvrPad;

  // Private Components
  [SerializeField] private LineRenderer selectionRect;

  private float lastTouch;
  private Emulator emu;
  public EditorController shapeManager;
  public Dialog dialog;
  private string defaultTab;

  /// <summary>
  /// Logs the message, then on the main thread shows a clone of the dialog template, not the
  /// template itself. The clone has a single Ok button that closes it, sits at the template's local
  /// position and uses a translucent white overlay colour.
  /// </summary>
  public void MsgBox(string title, string message, bool modal=true){
    Misc.RunInMainThread(()=>{
        Debug.Log(message);
        dialog.Clone().Show(title, message, new DialogActions{{"Ok", DialogCustom<Dialog>.Close}},
              "Ok", dialog.transform.localPosition, null, true, null,
              new Color(1f, 1f, 1f, 0.3f));
        });
  }

  /// <summary>
  /// Works like the text overload, but logs the message and stack trace as an error and titles the
  /// box "Error".
  /// </summary>
  public void MsgBox(System.Exception e, bool modal=true){
    Misc.RunInMainThread(()=>{
        Debug.LogError(e.Message + "\n" + e.StackTrace);
        dialog.Clone().Show("Error", e.Message, new DialogActions{{"Ok", DialogCustom<Dialog>.Close}},
              "Ok", dialog.transform.localPosition, null, true, null,
              new Color(1f, 1f, 1f, 0.3f));
        });
  }

  /// <summary>
  /// Only a change to "VrRuntimeId" triggers a new layout, and the coroutine is started through
  /// Misc.RunInMainThread.
  /// </summary>
  private void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args){
    if (args.PropertyName == "VrRuntimeId"){
      Misc.RunInMainThread(()=>{
          StartCoroutine(AdjustUI());
          });
    }
  }

  /// <summary>
  /// Waits 0.2 s, then points the canvas at the main camera and lays it out for a flat screen or
  /// for VR. With no VR runtime the canvas sits 5 units away and scales with screen size, with the
  /// menu at y 32. With a runtime it sits 0.6 units away at a constant 0.8 scale, with the menu
  /// raised to y 256. In both cases the file browser's y is reset to 0.
  /// </summary>
  private IEnumerator AdjustUI(){
    yield return new WaitForSeconds(0.2f);
    var scaler = GetComponent<CanvasScaler>();
    var canvas = GetComponent<Canvas>();
    canvas.worldCamera = UnityEngine.Camera.main;
    Vector3 localPos;
    if (SettingManager.Ins.VrRuntime == (int)VRRuntime.None){
      canvas.planeDistance = 5f;
      scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
      localPos = mainUI.localPosition;
      localPos.y = 32f;
      mainUI.localPosition = localPos;
    } else {
      canvas.planeDistance = 0.6f;
      scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
      scaler.scaleFactor = 0.8f;
      localPos = mainUI.localPosition;
      localPos.y = 256f;
      mainUI.localPosition = localPos;
    }

    var rt = fileBrowser.GetComponent<RectTransform>();
    localPos = rt.localPosition;
    localPos.y = 0;
    rt.localPosition = localPos;
  }

  /// <summary>
  /// Sets the singleton and the ROM engine mode and subscribes to setting changes; OnDestroy
  /// removes the subscription.
  /// </summary>
  private void Awake() {
    Ins = this;
    SettingManager.EngineMode = SettingManager.EngineModeEnum.ROM;
    lastTouch = 0;
    onSwipe = false;
    SettingManager.Ins.PropertyChanged += OnSettingChanged;
  }

  /// <summary>
  /// Gesture handlers are attached only while the component is enabled and are removed in
  /// OnDisable, so a disabled controller gets no taps or swipes.
  /// </summary>
  private void OnEnable() {
    EasyTouch.On_SimpleTap += OnSimpleTap;
    EasyTouch.On_SwipeStart += OnSwipeStart;
    EasyTouch.On_Swipe += OnSwipe;
    EasyTouch.On_SwipeEnd += OnSwipeEnd;
  }

  private void OnDisable() {
    EasyTouch.On_SimpleTap -= OnSimpleTap;
    EasyTouch.On_SwipeStart -= OnSwipeStart;
    EasyTouch.On_Swipe -= OnSwipe;
    EasyTouch.On_SwipeEnd -= OnSwipeEnd;
  }

  private void OnDestroy() {
    SettingManager.Ins.PropertyChanged -= OnSettingChanged;
  }

  // Use this for initialization
  private IEnumerator Start() {
    // Scales the UI by the scene scale, selects every tab in turn and then the first tab, whose
    // name becomes defaultTab, and then handles command-line arguments. The layout pass runs after
    // a 0.5 s wait.
    emu = Emulator.Ins;
    transform.localScale *= Video3D.Ins.SceneScale;    
    // Init tabs
    foreach (Tab tab in menuPanel.TabObjects) {
      menuPanel.SelectTab(tab.Name);
    }
    defaultTab = menuPanel.TabObjects[0].Name;
    menuPanel.SelectTab(defaultTab);
    ProcessArgs();
    yield return new WaitForSeconds(0.5f);
    StartCoroutine(AdjustUI());
  }

  /// <summary>
  /// Name of the tab that was open when the panel was last hidden; it stays empty until then.
  /// </summary>
  private string lastActiveTab = string.Empty;
  private readonly string[] PARAMS = new[] {"--r="};
  /// <summary>
  /// Finds the first argument that starts with "--r=" and opens the rest of it as a ROM with the
  /// menu hidden; for "--r=game.nes" the ROM name is "game.nes". With no such argument nothing
  /// happens.
  /// </summary>
  public void ProcessArgs() {
    var args = System.Environment.GetCommandLineArgs();
    for (var i = 0; i < args.Length; i++) {
      if (args[i].StartsWith(PARAMS[0])) {
        var romName = args[i].Substring(PARAMS[0].Length);
        DisablePanel();
        Emulator.Ins.Open(romName);
        return;
      }
    }
  }

  /// <summary>
  /// Hides the menu, records the open tab, swaps the two menu button images and clears the event
  /// system's selection.
  /// </summary>
  public void DisablePanel() {
    if (menuPanel.SelectedTab != null) {
      lastActiveTab = menuPanel.SelectedTab.Name;

      // Bug fix
      foreach (Dropdown dropDown in menuPanel.SelectedTab.TabObject.GetComponentsInChildren<Dropdown>(true)) {
        Transform dropDownList;
        if ((dropDownList = dropDown.transform.Find("Dropdown List")) != null) {
          Destroy(dropDownList.gameObject);
        }
      }
    }

    menuPanel.gameObject.SetActive(false);
    menuButtonImage[0].SetActive(false);
    menuButtonImage[1].SetActive(true);
    EventSystem.current.SetSelectedGameObject(null);
  }

  /// <summary>
  /// An empty tab name reopens lastActiveTab, or defaultTab if no tab was recorded; the chosen tab
  /// is stored as the new lastActiveTab.
  /// </summary>
  private void EnablePanel(string tab = "") {
    if (tab.Equals(string.Empty)) tab = (lastActiveTab.Equals(string.Empty) ? defaultTab : lastActiveTab);
    lastActiveTab = tab;
    menuPanel.gameObject.SetActive(true);
    menuPanel.SelectTab(tab);
    menuButtonImage[0].SetActive(true);
    menuButtonImage[1].SetActive(false);
    EventSystem.current.SetSelectedGameObject(null);
  }

  /// <summary>
  /// Toggles the menu. Closing it resumes the emulator; opening it pauses play and hides the file
  /// browser first.
  /// </summary>
  public void MenuButtonClick() {
    if (menuPanel.gameObject.activeSelf) {
      DisablePanel();
      emu.Play();
    } else {
      emu.Pause();
      fileBrowser.Hide();
      EnablePanel("");
    }
  }

  /// <summary>
  /// Switches between full screen at the current resolution and a window. At 1920x1080 the window
  /// is min(960, 1080/3*2 = 720) = 720 wide and 540 high.
  /// </summary>
  public void FullScreenClick() {
    Debug.Log(Screen.fullScreen);
    var res = Screen.currentResolution;
    if (Screen.fullScreen) {
      Screen.SetResolution(Mathf.Min(res.width / 2, res.height / 3 * 2), res.height / 2, false);
    } else {
      Screen.SetResolution(res.width, res.height, true);
    }
  }

  /// <summary>
  /// Pauses and hides the menu while the browser lists nes, zip, 7z and sav files. The first
  /// callback opens the chosen path; the second reopens the menu panel.
  /// </summary>
  public void LoadRomButtonClick() {
    emu.Pause();
    DisablePanel();
    fileBrowser.Show(FileBrowser.Type.OPEN, "nes|zip|7z|sav", (path) => {
      emu.Open(path);
    }, (path) => {
      EnablePanel("");
    });
  }

  public void ResetButtonClick() {
    DisablePanel();
    emu.Reset();
  }

  public void Save3DDataClick() {
    emu.Save3DN();
  }

  public void ConvertClick() {
    emu.Pause();
    DisablePanel();
    Convert();
  }

  /// <summary>
  /// Loads and saves again every .3dn file in the 3D data folder. RomName is set before each load,
  /// and the engine is reset first so data from one file does not carry into the next. The running
  /// game's RomName and profile come back at the end, so a later save writes its own file.
  /// </summary>
  private void Convert() {
    var romName = Info.RomName;
    // Only files directly in Info.Path3DN are visited, not files in subfolders.
    foreach (var file in Directory.GetFiles(Info.Path3DN, "*.3dn", SearchOption.TopDirectoryOnly)) {
      Engine3D.Engine3D.Reset();
      Info.RomName = Path.GetFileName(file);
      Engine3D.Engine3D.Load3DN();
      Engine3D.Engine3D.Save3DN();
    }
    Info.RomName = romName;
    Engine3D.Engine3D.Load3DN();
  }

  /// <summary>
  /// isRunning is read before pausing, so afterwards play resumes only if the game was running;
  /// otherwise the menu is reopened. The browser callback writes the state to the chosen path.
  /// </summary>
  public void SaveStateButtonClick() {
    var isRunning = emu.engine.IsRunning;
    emu.Pause();
    DisablePanel();
    fileBrowser.Show(FileBrowser.Type.SAVE, "sav", (path) => {
        emu.SaveState(path);
    });
    if (isRunning) emu.Play(); else EnablePanel("");
  }

  public void QuickSaveClick() {
    emu.Pause();
    DisablePanel();
    emu.QuickSave();
  }

  public void QuickLoadClick() {
    emu.Pause();
    DisablePanel();
    emu.QuickLoad();
  }

  /// <summary>
  /// Follows the same pattern as saving state, but for fm2 and bk2 input movies; the load is passed
  /// to the engine as a command.
  /// </summary>
  private void LoadMovie() {
    var isRunning = emu.engine.IsRunning;
    emu.Pause();
    DisablePanel();
    fileBrowser.Show(FileBrowser.Type.OPEN, "fm2|bk2", (path) => {
      Engine.Ins.SetCmd(Engine.CMD.LoadMovie, path);
    });
    if (isRunning) emu.Play(); else EnablePanel("");
  }

  public void UnloadMovie() {
    Engine.Ins.SetCmd(Engine.CMD.UnLoadMovie, null);
  }

  [SerializeField] private Dropdown vrMode;
  [SerializeField] private Dropdown renderMode;

  public Text loadMovie;

  /// <summary>
  /// Toggles between loading and clearing an input movie; Update keeps the button label in step
  /// with Movie.Ins.IsEmpty.
  /// </summary>
  public void MovieClick() {
    if (Movie.Ins.IsEmpty) {
      LoadMovie();
    } else {
      UnloadMovie();
    }
  }

  public void ExitButtonClick() {
    emu.Quit();
  }

  /// <summary>
  /// With Ctrl held and the camera in third-person view, clears the tile and shape selections and
  /// locks first-person view onto the tile's 2D shape; Ctrl in any other view does nothing. A plain
  /// click passes the tile to FrameManager, pauses play and opens the "Editor" tab.
  /// </summary>
  public void ClickOnTile(TileObject info) {
    if (Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl)) {
      // CTRL + Click, lock FPV to selected shape
      if (CameraControl.Ins.IsTPV) {
        FrameManager.Ins.SelectedShape3Ds.Clear();
        FrameManager.Ins.SelectedTiles.Clear();
        CameraControl.Ins.SetFPV(info.shape2D);
      }
    } else {
      // Pause and turn to edit
      FrameManager.Ins.InteractWithTile(info);
      emu.Pause();
      EnablePanel("Editor");
    }
  }

  private void OnSimpleTap(Gesture ges) {
    // Taps made during a swipe are ignored. The ray is cast from the cursor position, and only
    // when the cursor is not over UI.
    if (!onSwipe) {
      lastTouch = Time.time;
      RaycastHit hit;
      if (!VRRaycaster.Ins.IsOverUI() && Physics.Raycast(Camera.main.ScreenPointToRay(CursorManager.Ins.pos), out hit)) {
        ClickOnTile(hit.transform.GetComponentInParent<TileObject>());
      }
    }
  }

  private void OnSwipeStart(Gesture ges) {
    onSwipe = true;
    // A selection rectangle starts only if Shift is held when the swipe begins. It has no points
    // until OnSwipe draws it.
    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
      startPos = CursorManager.Ins.localPos;
      selectionRect.positionCount = 0;
      selectionRect.gameObject.SetActive(true);
    }
  }

  private Vector3 startPos;
  private Vector3 endPos;
  private float minX;
  private float maxX;
  private float minY;
  private float maxY;
  /// <summary>
  /// Redraws the rectangle from the start point to the cursor and fits the box collider to it;
  /// using min and max makes any drag direction work. A drag from (2,5) to (-1,1) gives corners
  /// from (-1,1) to (2,5), a collider size of (3,4,1) and a center of (0.5,3,0.5), so the box spans
  /// z 0 to 1.
  /// </summary>
  private void OnSwipe(Gesture ges) {
    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
      endPos = CursorManager.Ins.localPos;
      minX = Mathf.Min(endPos.x, startPos.x);
      maxX = Mathf.Max(endPos.x, startPos.x);
      minY = Mathf.Min(endPos.y, startPos.y);
      maxY = Mathf.Max(endPos.y, startPos.y);
      selectionRect.positionCount = 4;
      endPos.z = 0;
      selectionRect.SetPosition(0, new Vector3(minX, minY, endPos.z));
      selectionRect.SetPosition(1, new Vector3(maxX, minY, endPos.z));
      selectionRect.SetPosition(2, new Vector3(maxX, maxY, endPos.z));
      selectionRect.SetPosition(3, new Vector3(minX, maxY, endPos.z));
      var collider = selectionRect.GetComponent<BoxCollider>();
      collider.size = new Vector3(maxX - minX, maxY - minY, 1);
      collider.center = new Vector3((maxX + minX) / 2, (maxY + minY) / 2, 0.5f);
    }
  }

  private bool onSwipe;

  /// <summary>
  /// Box selection runs only if Shift is still held and the rectangle is shown; a successful
  /// BoxSelect pauses play and opens the editor. The rectangle is hidden whatever the outcome.
  /// </summary>
  private void OnSwipeEnd(Gesture ges) {
    onSwipe = false;
    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
      if (selectionRect.gameObject.activeSelf) {
        if (emu.video.BoxSelect()) {
          emu.Pause();
          EnablePanel("Editor");
        }
      }
    }
    selectionRect.gameObject.SetActive(false);
  }

  /// <summary>
  /// Ctrl shortcuts react on key down and the others on key up; each else-if chain allows at most
  /// one action per frame. Game speed steps by 1 and is clamped between -8 and 8.
  /// </summary>
  private void Update() {
    loadMovie.text = Movie.Ins.IsEmpty ? "Load Input" : "Clear Input";
    if (Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl)) {
      if (Input.GetKeyDown(KeyCode.O)) {
        LoadRomButtonClick();
      } else if (Input.GetKeyDown(KeyCode.Q)) {
        QuickLoadClick();
      } else if (Input.GetKeyDown(KeyCode.S)) {
        QuickSaveClick();
      } else if (Input.GetKeyDown(KeyCode.R)) {
        ResetButtonClick();
      } else if (Input.GetKeyDown(KeyCode.D)) {
        Save3DDataClick();
      } else if (Input.GetKeyDown(KeyCode.X)) {
        ExitButtonClick();
      } else if (Input.GetKeyDown(KeyCode.F)) {
        FullScreenClick();
      }
    } else {
      // Global shortcuts:
      if (ExtGamepad.Ins.ButtonUp(NesButton.Start)) {
        MenuButtonClick();
      } else if (Input.GetKeyUp(SpeedUpKey)) {
        SettingManager.Ins.GameSpeed = Mathf.Min(SettingManager.Ins.GameSpeed + 1f, 8f);
      } else if (Input.GetKeyUp(SpeedDownKey)) {
        SettingManager.Ins.GameSpeed = Mathf.Max(SettingManager.Ins.GameSpeed - 1f, -8f);
      } else if (Input.GetKeyUp(ToggleModeKey)) {
        CameraControl.Ins.ToggleMode();
      } else if (Input.GetKeyUp(ResetViewKey)) {
        CameraControl.Ins.ResetView(true);
      }
    }
  }
}
}
