// Stands in for the scenes the tree lacks: builds the GameObjects with the project's components, sets the serialized
// fields the code reads (blank placeholders for art and unset parts) and wires the scene's buttons to the controllers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DalvaRen;
using DalvaRen.Engine3D;
using DalvaRen.UI;
using DalvaRen.Utils;
using CurvedUI;
using UIWidgets;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    /// <summary>Rom: desktop front end (UIController); Profile: game library (VRUIController, flat); NoVR: NOVRUIController.</summary>
    public enum Mode { Rom, Profile, NoVR }

    /// <summary>
    /// Builds the scene in passes. Components are created and recorded, then Wire fills their unset
    /// fields, and later passes add listeners, captions, slider ranges and dropdown options to what
    /// exists by then.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// Every component made through Add, plus the panel controllers and the texture editor.
        /// Make returns the first entry of a project type, so a field of type Emulator receives the
        /// scene's one Emulator rather than a new one.
        /// </summary>
        static readonly List<Component> built = new List<Component>();
        /// <summary>
        /// Array lengths by field name, for every type that has a field of that name. An array
        /// field not listed gets an empty array. For example, "sizeButtons" makes four buttons
        /// named sizeButtons0..sizeButtons3.
        /// </summary>
        static readonly Dictionary<string, int> lengths = new Dictionary<string, int>
        {
            { "camRigs", 3 }, { "panels", 5 }, { "padding", 5 }, { "tvs", 3 }, { "menuButtonImage", 2 }, { "sounds", 4 },
            { "musics", 1 }, { "texts", 4 }, { "saveButtons", 5 }, { "scale", 3 }, { "offset", 3 }, { "rotation", 3 }, { "pivot", 3 },
            { "dAmp", 3 }, { "dPivot", 3 }, { "dSpeedX", 4 }, { "dSpeedY", 4 }, { "dSpeedZ", 4 }, { "dOffsetX", 4 }, { "dOffsetY", 4 },
            { "dOffsetZ", 4 }, { "CData1", 4 }, { "CData2", 4 }, { "sizeButtons", 4 }, { "colorButtons", 4 },
        };
        /// <summary>
        /// Inactive root for templates, so their components do not wake or show. Wire parents every
        /// field whose name ends in "Prefab" here.
        /// </summary>
        static Transform prefabs;
        /// <summary>
        /// Each entry names a controller type, the field that holds its control and the public
        /// method to call. The listener goes on the control's first event among onEndEdit,
        /// onValueChanged and OnSelectString, and the three light direction fields share one
        /// handler.
        /// </summary>
        static readonly (Type type, string field, string method)[] handlers =
        {
            (typeof(EditorController), "mode", "OnModeChange"), (typeof(EditorController), "deformToggle", "OnDeformChanged"),
            (typeof(EditorController), "texToggle", "OnTexChanged"), (typeof(ScriptingController), "scriptList", "OnSelectScript"),
            (typeof(SettingController), "framerate", "FrameRateChanged"), (typeof(SettingController), "vSync", "VSyncChanged"),
            (typeof(SettingController), "vrMode", "VRDropdownChanged"), (typeof(SettingController), "tolerance", "ToleranceChanged"),
            (typeof(SettingController), "autoLayering", "AutoLayeringChanged"), (typeof(SettingController), "scanDirection", "ScanDirectionChanged"),
            (typeof(SettingController), "movieMode", "MovieModeChanged"), (typeof(SettingController), "volume", "SoundSliderChanged"),
            (typeof(SettingController), "gameSpeed", "SpeedSliderChanged"), (typeof(RenderController), "dirX", "LightDirChanged"),
            (typeof(RenderController), "dirY", "LightDirChanged"), (typeof(RenderController), "dirZ", "LightDirChanged"),
            (typeof(RenderController), "lightIntensity", "IntensityChanged"), (typeof(RenderController), "defLayer", "DefLayerChanged"),
            (typeof(RenderController), "clipping", "ClippingChanged"), (typeof(RenderController), "clippingValue", "ClippingValueChanged"),
            (typeof(RenderController), "layer", "LayerChanged"), (typeof(RenderController), "depthLayerValue", "DepthLayerValueChanged"),
            (typeof(RenderController), "alignmenLayerValue", "AlignmentLayerValueChanged"), (typeof(RenderController), "renderMode", "RenderModeChanged"),
            (typeof(RenderController), "bgColor", "BgColorChanged"), (typeof(RenderController), "shadow", "ShadowChanged"),
            (typeof(InputController), "player", "OnPlayerChanged"), (typeof(InputController), "type", "OnTypeChanged"),
            (typeof(TexEditorController), "mode", "OnModeChanged"),
        };
        /// <summary>
        /// Range and whole-number flag by "TypeName.fieldName", applied to the Slider in that
        /// field; for example, SettingController.gameSpeed gets -8..8 in whole steps.
        /// </summary>
        static readonly Dictionary<string, (float, float, bool)> sliders = new Dictionary<string, (float, float, bool)>
        {
            { "HistoryController.slider", (0, 1, true) }, { "SettingController.gameSpeed", (-8, 8, true) }, { "VRSettingController.gameSpeed", (-8, 8, true) },
            { "RenderController.lightIntensity", (0.5f, 1.5f, false) }, { "VRSettingController.intensity", (0, 100, true) }, { "VRSettingController.volume", (0, 100, true) },
        };
        /// <summary>The quality levels that QualitySettings takes, by GraphicQuality.</summary>
        static readonly string[] qualities = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        /// <summary>Dropdown options by "Controller.field": the enum names or the setting's values that the index stands for
        /// (ResScaleIndex: SettingManager's resolution scales).
        /// Nothing reads ScanDirection, so it has none.</summary>
        static readonly Dictionary<string, string[]> options = new Dictionary<string, string[]>
        {
            { "SettingController.vrMode", Enum.GetNames(typeof(VRRuntime)) }, { "SettingController.vSync", new[] { "0", "1", "2" } },
            { "SettingController.movieMode", Enum.GetNames(typeof(SettingManager.MovieModeT)) }, { "SettingController.skybox", new[] { "-1", "0", "1", "2" } },
            { "RenderController.defLayer", Enum.GetNames(typeof(ZLayer))[2..6] }, { "RenderController.layer", Enum.GetNames(typeof(ZLayer))[1..6] },
            { "RenderController.clipping", new[] { "0", "1", "2", "3" } }, { "RenderController.alignmenLayerValue", Enum.GetNames(typeof(Alignment))[..3] },
            { "RenderController.renderMode", Enum.GetNames(typeof(RenderAlgo)) }, { "EditorController.layer", Enum.GetNames(typeof(ZLayer))[..6] },
            { "EditorController.renderAtr", new[] { "0", "1", "2" } }, { "EditorController.geo", Enum.GetNames(typeof(Geo3DType)) },
            { "EditorController.mode", Enum.GetNames(typeof(SelectionMode)) }, { "TexEditorController.mode", Enum.GetNames(typeof(ColorFormat)) },
            { "TexEditorController.emptyColor", new[] { "0", "1", "2", "3" } },
            { "InputController.player", new[] { "0", "1" } }, { "InputController.type", Enum.GetNames(typeof(Gamepads.InputType)) },
            { "VRSettingController.renderMode", Enum.GetNames(typeof(RenderAlgo)) }, { "VRSettingController.skybox", new[] { "-1", "0", "1", "2" } },
            { "VRSettingController.runtime", Enum.GetNames(typeof(VRRuntime)) }, { "VRSettingController.controlMethod", new[] { "0", "1" } },
            { "VRSettingController.player", new[] { "0", "1" } }, { "VRSettingController.inputType", Enum.GetNames(typeof(Gamepads.InputType)) },
            { "VRSettingController.renderMethod", new[] { "0", "1" } }, { "VRSettingController.frameRate", new[] { "60", "90", "120" } },
            { "VRSettingController.tvMode", new[] { nameof(TVType.NTSC), nameof(TVType.PAL), nameof(TVType.DENDY) } }, { "VRSettingController.tvBox", new[] { "0", "1", "2", "3" } },
            { "VRUIController.sorting", new[] { "0", "1" } }, { "VRSettingController.quality", qualities },
            { "VRSettingController.resScale", new[] { "1", "2/3", "1/2", "1/3", "1/4" } },
        };

        /// <summary>Builds the scene of that mode; Awake/OnEnable run when it is built, Start with the first frame.</summary>
        public static void Build(Mode mode)
        {
            // Create runs inside LoadScene. The file browsers are hidden only after it returns,
            // once they have woken.
            PlayerLoopHost.LoadScene(() => Create(mode));
            foreach (var b in built.OfType<FileBrowser>()) b.Hide();
        }

        /// <summary>
        /// parent may be a GameObject, a Component or null. A child of a RectTransform gets one
        /// itself, so UI made under the canvas needs no ui flag. SetParent with false keeps the new
        /// object's local position and scale.
        /// </summary>
        static GameObject Go(string name, object parent = null, bool ui = false)
        {
            var p = parent is GameObject g ? g.transform : (parent as Component)?.transform;
            var go = ui || p is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            if (p != null) go.transform.SetParent(p, false);
            return go;
        }
        /// <summary>
        /// Recording in built is what lets the later passes of Create and Make's lookup find the
        /// component.
        /// </summary>
        static T Add<T>(GameObject go) where T : Component { var c = go.AddComponent<T>(); built.Add(c); return c; }
        static T Add<T>(string name, object parent = null, bool ui = false) where T : Component => Add<T>(Go(name, parent, ui));

        /// <summary>
        /// Order matters: the objects set up by hand come first, so that Wire finds those fields
        /// already set and leaves them alone.
        /// </summary>
        static void Create(Mode mode)
        {
            // A second build starts from an empty list, so Make cannot hand out components of an
            // earlier scene.
            built.Clear();
            prefabs = Go("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            var main = Go("Main");
            Add<Info>(main);
            // A ProfileDB is a ScriptableObject, not a component, so it is not in built and gets
            // wired separately further on.
            Add<GameDB>(main).profileDB = ScriptableObject.CreateInstance<ProfileDB>();
            Add<SaveStateDB>(main);
            var emu = Add<Emulator>("Emulator");
            Add<Crypto>(main);
            Add<Gamepads>(main);
            Go("GunModel", Add<Zapper>("Zapper"));
            Add<MouseZapper>(main);
            Add<ExtGamepad>(main);
            Add<HistoryManager>(main);
            Add<Movie>(main);
            // Video3D and its prefabs and children are set before Wire runs, so Wire fills only
            // what is still missing.
            emu.video = Add<Video3D>("Video3D");
            emu.video.tilePrefab = Go("TilePrefab", prefabs);
            Add<MeshFilter>(emu.video.tilePrefab); Add<MeshRenderer>(emu.video.tilePrefab); Add<TileObject>(emu.video.tilePrefab);
            emu.video.shapePrefab = Go("ShapePrefab", prefabs);
            Add<ShapeObject>(emu.video.shapePrefab);
            emu.video.tvWrapper = Add<TVWrapper>("TV", emu.video);
            emu.video.UIContainer = Add<UIContainer>("UIContainer", emu.video).transform;
            var backdrop = Go("Backdrop", emu.video);
            Add<MeshFilter>(backdrop); Add<MeshRenderer>(backdrop); Add<Backdrop>(backdrop);
            var sky = Go("Skybox");
            Add<SkyboxLowPoly>(sky); Add<SkyboxNebulaOne>(sky); Add<SkyboxManager>(sky);
            Add<CursorAutoHide>(main);
            var cam = Add<CameraControl>("CameraControl");
            var rig = Go("camRigs", cam);
            var rig0 = Go("Rig None", rig.transform);
            var mainCam = Add<Camera>("Main Camera", rig0.transform);
            mainCam.tag = "MainCamera";
            // Written by reflection because Set also reaches non-public fields. The three rigs
            // match the length in lengths, and only the first holds the camera tagged MainCamera.
            Set(cam, "camRigs", new[] { rig0, Go("Rig OpenVR", rig.transform), Go("Rig Oculus", rig.transform) });
            cam.rtPrefab = Go("RTCam", prefabs);
            Add<Camera>(cam.rtPrefab);
            Add<MeshRenderer>("Quad", cam.rtPrefab.transform);
            Add<ScriptPad>(main).enabled = false;
            Add<LightControl>("Light");
            emu.speaker = Add<Speaker>("Speaker");
            // The speaker needs its emulator before anything runs.
            emu.speaker.emu = emu;
            var audio = Go("Audio");
            Add<AudioSource>(audio); Add<AudioSource>(audio);
            Add<AudioManager>(audio);
            var note = Add<NotificationManager>("Notification", null, true);
            note.ui = Go("ui", note);
            Add<Text>("Text", note.ui.transform);
            var rec = Add<ScreenRecorder>("ScreenRecorder");
            Add<Camera>(rec.gameObject).enabled = false;
            Add<EventSystem>("EventSystem");
            var canvas = Go("Canvas", null, true);
            Add<Canvas>(canvas); Add<CanvasScaler>(canvas);
            // The desktop front end and the library front end build different controllers on the
            // same canvas.
            if (mode == Mode.Rom) Desktop(canvas); else Library(canvas, mode);
            Add<HedgehogTeam.EasyTouch.EasyTouch>("EasyTouch");
            var buttons = Go("Buttons", canvas.transform);
            // FileBrowser is left out, so its fields stay as they are.
            foreach (var c in built.Where(c => !(c is FileBrowser)).ToArray()) Wire(c, 0);
            // The database object is wired like a component, but it has no parent, so component
            // fields it has stay unset (Make returns null without a parent).
            Wire(built.OfType<GameDB>().First().profileDB, 0);
            // Renderers that Wire or the code above created without a material get a Standard
            // shader material; inactive objects are included.
            foreach (var r in UnityEngine.Object.FindObjectsOfType<Renderer>(true)) if (r.sharedMaterial == null) r.sharedMaterial = new Material(Shader.Find("Standard"));
            // The texture editor's tool and replacement colour buttons pass their index.
            foreach (var t in built.OfType<TexEditorController>().ToArray())
                for (int i = 0; i < 4; i++)
                {
                    // Each lambda captures its own copy; capturing i directly would pass 4 to
                    // every button.
                    int index = i;
                    Add<Button>("OnToolChanged" + i, t).onClick.AddListener(() => t.OnToolChanged(index));
                    Add<Button>("OnNewColorClick" + i, t).onClick.AddListener(() => t.OnNewColorClick(index));
                }
            // Captions: a button's label; the pen size buttons show their sizes. Each button draws with an Image, as in the editor.
            foreach (var b in UnityEngine.Object.FindObjectsOfType<Button>(true))
            {
                // Buttons created without a graphic get an Image as their target, so they can be
                // drawn and clicked.
                if (b.image == null) b.targetGraphic = b.gameObject.AddComponent<Image>();
                // For "sizeButtons2" the index is the text after the 11-character prefix, so the
                // caption is 1 << 2 = 4; other buttons show their own name.
                if (b.GetComponentInChildren<Text>(true) == null)
                    Go("Text", b).AddComponent<Text>().text = b.name.StartsWith("sizeButtons") ? (1 << int.Parse(b.name.Substring(11))).ToString() : b.name;
            }
            // The sliders' ranges that the code reads: history indices, the F5/F6 game speed, the VR panel's percentages.
            foreach (var c in built)
                foreach (var f in c.GetType().GetFields().Where(f => f.FieldType == typeof(Slider)))
                    if (sliders.TryGetValue(c.GetType().Name + "." + f.Name, out var range) && f.GetValue(c) is Slider slider)
                        (slider.minValue, slider.maxValue, slider.wholeNumbers) = range;
            // The inspector's event wiring that the code does not do itself: a text field's end of edit, the value change of
            // the other controls, a list's selection.
            foreach (var (type, field, method) in handlers)
                foreach (var c in built.Where(type.IsInstanceOfType))
                {
                    // The control is the one the hand-built code or Wire put in the field.
                    var src = type.GetField(field).GetValue(c);
                    // The first of the three event names that exists on the control's type is
                    // used.
                    var ev = new[] { "onEndEdit", "onValueChanged", "OnSelectString" }.Select(n => src.GetType().GetField(n)).First(f => f != null).GetValue(src);
                    // The parameter type of AddListener decides the delegate type, so one path
                    // serves string, int, bool and float events, as long as the handler's
                    // signature matches.
                    var add = ev.GetType().GetMethod("AddListener");
                    add.Invoke(ev, new object[] { Delegate.CreateDelegate(add.GetParameters()[0].ParameterType, c, type.GetMethod(method)) });
                }
            // The dropdowns that the code does not fill get the options their index stands for.
            foreach (var c in built)
                foreach (var f in c.GetType().GetFields().Where(f => f.FieldType == typeof(Dropdown)))
                    if (options.TryGetValue(c.GetType().Name + "." + f.Name, out var names) && f.GetValue(c) is Dropdown d && d.options.Count == 0) d.AddOptions(names.ToList());
            // The item templates' buttons, wired once as persistent listeners: each copy's buttons call its own item. A save
            // slot's remove button is always shown (Update shows `delete` only for a removable game), so the slot leaves it unassigned.
            foreach (var item in built.OfType<GameSlotItem>())
            {
                // Persistent listeners belong to the serialized event, so they go along when a
                // template is copied, and each copy calls its own item.
                UnityEventTools.AddPersistentListener(item.importSS.onClick, item.ImportSS);
                // The slot's delete field is cleared after its button is wired, so the slot does
                // not hide it.
                if (item is SaveStateSlotItem slot) { UnityEventTools.AddPersistentListener(slot.delete.onClick, slot.OnRemoveClick); slot.delete = null; }
                else UnityEventTools.AddPersistentListener(item.delete.onClick, item.OnRemoveClick);
            }
            // Full sound and music volume.
            foreach (var a in built.OfType<AudioManager>()) a.soundVolume = a.musicVolume = 1;
            // The input object of each InputUI, inactive ones included, gets an event trigger and
            // a graphic to receive pointer events.
            foreach (var i in UnityEngine.Object.FindObjectsOfType<InputUI>(true)) { Add<EventTrigger>(i.input.gameObject); Add<Image>(i.input.gameObject); }
            foreach (var i in UnityEngine.Object.FindObjectsOfType<InputUIVR>(true)) { Add<EventTrigger>(i.input.gameObject); Add<Image>(i.input.gameObject); }
            // TMP input fields without a vertical scrollbar get one on a child.
            foreach (var f in UnityEngine.Object.FindObjectsOfType<TMPro.TMP_InputField>(true)) if (f.verticalScrollbar == null) f.verticalScrollbar = Go("Scrollbar", f).AddComponent<Scrollbar>();
            // Every public, parameterless, void method declared directly on the Emulator and on
            // the UI namespace's controllers gets a button under Buttons. The button takes the
            // method's name unless an active object already has that name, in which case it is
            // named TypeName.MethodName.
            foreach (var c in built.Where(c => c is Emulator || c.GetType().Namespace == "DalvaRen.UI" && !(c is FileBrowser || c is ListViewItem)).ToArray())
                foreach (var m in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if (m.GetParameters().Length == 0 && m.ReturnType == typeof(void) && !m.IsSpecialName)
                        Add<Button>(GameObject.Find(m.Name) == null ? m.Name : c.GetType().Name + "." + m.Name, buttons).onClick.AddListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), c, m));
        }

        /// <summary>The desktop canvas: UIController with its menu tabs (one panel controller each), file browser and dialog.</summary>
        static void Desktop(GameObject canvas)
        {
            // The raycaster and cursor manager share the canvas with the controller.
            var ui = Add<UIController>(canvas);
            Add<VRRaycaster>(canvas);
            Add<CursorManager>(canvas);
            // The browser sits on a panel of its own under the canvas.
            ui.fileBrowser = Add<FileBrowser>("FileBrowser", Go("BrowserPanel", canvas));
            ui.mainUI = (RectTransform)Go("MainUI", canvas.transform).transform;
            ui.menuPanel = Add<Tabs>("Menu", ui.mainUI);
            var tabs = new List<Tab>();
            // Each panel is inactive, named after its type without "Controller" (for example,
            // "Setting"; About stays "About"), and recorded in built by hand, because
            // AddComponent(Type) bypasses Add.
            foreach (var t in new[] { typeof(SettingController), typeof(RenderController), typeof(InputController), typeof(HistoryController),
                typeof(ScriptingController), typeof(EditorController), typeof(About) })
            {
                var name = t.Name.Replace("Controller", "");
                var panel = Go(name, ui.menuPanel);
                panel.SetActive(false);
                built.Add(panel.AddComponent(t));
                tabs.Add(new Tab { Name = name, TabObject = panel });
            }
            ui.menuPanel.TabObjects = tabs.ToArray();
            // The Editor panel's controller doubles as the shape manager.
            ui.shapeManager = ui.menuPanel.GetComponentInChildren<EditorController>(true);
            // The menu's own vrMode and renderMode dropdowns are the Setting and Render panels' ones.
            var setting = ui.menuPanel.GetComponentInChildren<SettingController>(true);
            var render = ui.menuPanel.GetComponentInChildren<RenderController>(true);
            // Wired now, before the general pass, so the vrMode and renderMode dropdowns exist
            // when the menu's fields take them below; the later pass skips these filled fields.
            Wire(setting, 0);
            Wire(render, 0);
            // The Setting panel's quality dropdown is the scene's: no field holds it.
            var quality = Add<Dropdown>("quality", setting);
            quality.AddOptions(qualities.ToList());
            quality.onValueChanged.AddListener(setting.GraphicQualityChanged);
            Set(ui, "vrMode", setting.vrMode);
            Set(ui, "renderMode", render.renderMode);
            // The texture editor lies in the Editor panel, which shows it by its texToggle once it has woken with the panel.
            built.Add(Go("TexEditor", ui.shapeManager).AddComponent<TexEditorController>());
            ui.dialog = Add<Dialog>("Dialog", canvas);
            ui.dialog.gameObject.SetActive(false);
            // The selection rectangle has a collider and starts inactive.
            var rect = Add<LineRenderer>("SelectionRect", canvas);
            Add<BoxCollider>(rect.gameObject);
            rect.gameObject.SetActive(false);
            Set(ui, "selectionRect", rect);
        }

        /// <summary>The library canvas: the front end's first child is the UI with its canvas and both raycasters.</summary>
        static void Library(GameObject canvas, Mode mode)
        {
            // The curved UI event system and its input module serve both library modes.
            var es = Add<CurvedUIEventSystem>("CurvedUIEventSystem");
            Add<CurvedUIInputModule>(es.gameObject);
            var front = Go(mode == Mode.Profile ? "VRUI" : "NOVRUI", canvas.transform);
            var ui = Go("UI", front.transform);
            // The UI object carries its own canvas and both raycasters.
            Add<Canvas>(ui); Add<CurvedUISettings>(ui); Add<GraphicRaycaster>(ui); Add<CurvedUIRaycaster>(ui);
            // Profile builds the VR front end and NoVR the flat one; both fields are filled by
            // name with Set.
            var c = mode == Mode.Profile ? (Component)Add<VRUIController>(front) : Add<NOVRUIController>(front);
            Set(c, "ui", ui);
            var tabs = Add<Tabs>("Tabs", ui);
            // Five tabs, each with a GameObject named after it. The first three get grids, the
            // fourth the settings.
            tabs.TabObjects = new[] { "Games", "Load", "Save", "Setting", "About" }.Select(n => new Tab { Name = n, TabObject = Go(n, tabs) }).ToArray();
            Set(c, "tabMenu", tabs);
            for (int i = 0; i < 3; i++)
            {
                // Grid names match the controller's fields, so Set can assign each one by its
                // name.
                var grid = Add<GameTileView>(new[] { "gameGrid", "loadGrid", "saveGrid" }[i], tabs.TabObjects[i].TabObject);
                Set(c, grid.name, grid);
                // The games grid's template is a GameSlotItem and the two save grids' templates
                // are SaveStateSlotItems, each named after its tab and pointing back at its grid.
                grid.DefaultItem = i == 0 ? Add<GameSlotItem>(tabs.TabObjects[i].Name, grid) : Add<SaveStateSlotItem>(tabs.TabObjects[i].Name, grid);
                grid.DefaultItem.gameGrid = grid;
            }
            if (c is NOVRUIController novr)
            {
                // Its sort dropdown is the scene's: no field holds it, and its change is what fills the games list.
                var sorting = Add<Dropdown>("sorting", tabs.TabObjects[0].TabObject);
                sorting.AddOptions(new List<string> { "0", "1" });
                sorting.onValueChanged.AddListener(novr.OnSortOptionChanged);
            }
            Add<VRSettingController>(tabs.TabObjects[3].TabObject);
            // The browser and the inactive dialog template go into the controller's fields by
            // name.
            Set(c, "browser", Add<FileBrowser>("FileBrowser", Go("BrowserPanel", canvas)));
            var dialog = Add<VRDialog>("Dialog", ui);
            dialog.gameObject.SetActive(false);
            Set(c, "dialogTemplate", dialog);
        }

        /// <summary>
        /// Finds the field by name on the object's exact type, public or not; an unknown name
        /// throws a NullReferenceException.
        /// </summary>
        static void Set(object o, string field, object value) =>
            o.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);

        /// <summary>Gives each unset serialized field of the project's own types what a scene would: a blank placeholder
        /// (a child named after the field for scene parts), an empty list, an empty string, a new serializable value.</summary>
        static void Wire(object o, int depth)
        {
            // Fields are filled only on the project's own types, found through the assembly
            // holding Emulator.
            var asm = typeof(Emulator).Assembly;
            // Walks up through base classes while they stay in that assembly, so fields of Unity's
            // base classes are left alone.
            for (var t = o.GetType(); t != null && t.Assembly == asm; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    // Readonly fields, fields marked NonSerialized, and private fields without
                    // SerializeField are skipped.
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    var v = f.GetValue(o);
                    // For Unity objects the bool conversion also treats a destroyed object as
                    // empty, so it is refilled. Any other non-null value is kept.
                    if (v is UnityEngine.Object uo ? uo : v != null) continue;
                    var ft = f.FieldType;
                    var parent = o as Component;
                    object nv;
                    if (ft == typeof(string)) nv = "";
                    else if (ft.IsArray)
                    {
                        var et = ft.GetElementType();
                        // When the name is not in lengths, n is 0 and the array is empty.
                        var a = Array.CreateInstance(et, lengths.TryGetValue(f.Name, out var n) ? n : 0);
                        // A holder child named after the field groups the elements, but only when
                        // there are elements, the owner is a component and the elements are Unity
                        // objects.
                        var holder = n > 0 && parent != null && typeof(UnityEngine.Object).IsAssignableFrom(et) ? Go(f.Name, parent) : null;
                        // Elements are named after the field plus their index, for example
                        // panels0..panels4.
                        for (int i = 0; i < a.Length; i++) a.SetValue(Make(et, f.Name + i, holder, depth), i);
                        nv = a;
                    }
                    else if (typeof(UnityEngine.Object).IsAssignableFrom(ft)) nv = Make(ft, f.Name, f.Name.EndsWith("Prefab") ? prefabs : parent, depth);
                    else if (ft.IsClass && !ft.IsAbstract && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null
                        && (ft.IsDefined(typeof(SerializableAttribute), false) || typeof(IList).IsAssignableFrom(ft))) nv = Activator.CreateInstance(ft);
                    else continue;
                    // Make may return null (an abstract type, or a component with no parent), and
                    // then the field stays unset.
                    if (nv != null) f.SetValue(o, nv);
                }
        }

        static object Make(Type t, string name, object parent, int depth)
        {
            // Project types are taken from built first, so cross-references point at the scene's
            // real controllers.
            var found = t.Assembly == typeof(Emulator).Assembly ? built.FirstOrDefault(c => t.IsInstanceOfType(c)) : null;
            if (found != null) return found;
            if (t == typeof(GameObject)) return Go(name, parent);
            if (typeof(Transform).IsAssignableFrom(t)) return Go(name, parent, t == typeof(RectTransform)).transform;
            if (typeof(Component).IsAssignableFrom(t))
            {
                // A component needs a parent to hang from, and an abstract type cannot be added at
                // all.
                if (t.IsAbstract || parent == null) return null;
                // The component sits on an object named after the field, inside a "<name> Panel"
                // object, which is a UI object when the type is a UIBehaviour or belongs to
                // UIController's namespace.
                var c = Go(name, Go(name + " Panel", parent, typeof(UIBehaviour).IsAssignableFrom(t) || t.Namespace == typeof(UIController).Namespace)).AddComponent(t);
                // Fields of a new component are filled in turn, but only three levels deep; the
                // cut-off bounds the recursion when types keep referring to new ones.
                if (depth < 3) Wire(c, depth + 1);
                return c;
            }
            // Sprites and textures are blank 8×8 textures, and the sprite covers the whole texture
            // with a centred pivot.
            if (t == typeof(Sprite)) return Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
            // A short mono clip (1024 samples at 44100 Hz), named after the field.
            if (t == typeof(AudioClip)) return AudioClip.Create(name, 1024, 1, 44100, false);
            if (t == typeof(Material)) return new Material(Shader.Find(name));
            if (t == typeof(Shader)) return Shader.Find(name);
            if (t == typeof(Texture) || t == typeof(Texture2D)) return new Texture2D(8, 8);
            // New ScriptableObjects are filled the same way, one level deeper.
            if (typeof(ScriptableObject).IsAssignableFrom(t)) { var so = ScriptableObject.CreateInstance(t); Wire(so, depth + 1); return so; }
            // Anything else gets a default-constructed instance, or null when it has no
            // parameterless constructor.
            return t.IsAbstract || t.GetConstructor(Type.EmptyTypes) == null ? null : Activator.CreateInstance(t);
        }
    }
}
