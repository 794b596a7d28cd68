/*
 * Drives the editor panel for 3D patterns. It keeps the panel's input widgets and the selected
 * Pattern3D values in step through a table of Binding objects. SyncToUI copies the selected shape
 * into the widgets, and SyncFromUI copies the widgets back into a pattern. Button handlers and
 * Ctrl hotkeys apply, delete, merge, clone or create patterns, then ask for emulator frames
 * through a counter that Update drains while it also refreshes which controls are visible. Slot
 * buttons and Ctrl/Alt+digit keys copy values between the widgets and recorded patterns kept by
 * SettingManager. Awake has to build the binding table and the DSpeed/DOffset grids before Start
 * and the sync methods use them.
 */
using System;
using System.Collections.Generic;
using DalvaRen.Engine3D;
using DalvaRen.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Input = UnityEngine.Input;
using Toggle = UnityEngine.UI.Toggle;

namespace DalvaRen.UI
{
    public class EditorController : MonoBehaviour
    {
        /// <summary>
        /// Full binding table, one entry per editable Pattern3D member. Its order matters because
        /// animBindings takes entries by index.
        /// </summary>
        private Binding[] genericBindings;
        private Binding[] animBindings;
        
        /// <summary>
        /// Handed to every Binding as it is built.
        /// </summary>
        public GameObject  mask;
        public UIWidgets.Tabs panel;
        public GameObject animPanel;
        public TexEditorController texEditor;

        public GameObject    propertyPanel;
        public Dropdown      layer;
        public InputField    depth;
        public InputField[]     scale;
        public InputField[]     offset;
        public InputField[]     rotation;
        public InputField[]     pivot;
        public InputField      alpha;
        public InputField      tags;
        public InputField      rm;
        public Dropdown            renderAtr;
        public Toggle            selfConnect;
        public Toggle            skipGeo;
        public Dropdown          geo;
        public Toggle            antiShadow;
        public Toggle            flip;
        public Toggle            solid;
        public InputField csW;
        public InputField csH;
        public Toggle          tex3D;
        /// <summary>
        /// Jagged grids of deformation fields built in Awake. The bindings reach them by property
        /// name on this component, with the matrix sync strategy.
        /// </summary>
        public InputField[][]  DSpeed { get; set; }
        public InputField[][]  DOffset { get; set; }

        public Dropdown        mode;

        public Toggle        deformToggle;
        public Toggle        texToggle;
        public InputField[] dSpeedX;
        public InputField[] dOffsetX;
        public InputField[] dSpeedY;
        public InputField[] dOffsetY;
        public InputField[] dSpeedZ;
        public InputField[] dOffsetZ;
        public InputField[] CData1;
        public InputField[] CData2;
        public InputField[] dAmp;
        public InputField[] dPivot;
        /// <summary>
        /// Read-only properties that expose the vector field arrays under names the bindings can
        /// look up on this component.
        /// </summary>
        public InputField[]     Offset => offset;
        public InputField[]     Scale => scale;
        public InputField[]     Rotation => rotation;
        public InputField[]     Pivot => pivot;
        public InputField[]     DAmp => dAmp;
        public InputField[]     DPivot => dPivot;

        public GameObject navigationPanel;
        public GameObject mergeButton;
        public GameObject delete_mergeButton;
        public GameObject adjustButton;
        public GameObject deleteButton;
        public GameObject createButton;
        public GameObject cloneButton;
        public Button     trackButton;

        /// <summary>
        /// Countdown in Update ticks. RunFrame adds four ticks per requested emulator frame, and
        /// Update runs one emulator frame each time the count drops to a multiple of four.
        /// </summary>
        private int frame;

        /// <summary>
        /// Scratch set reused by AdjustPattern and DeletePattern. It is cleared first and makes
        /// sure each shared refPattern3D is handled once, even when several selected shapes point
        /// at it.
        /// </summary>
        private HashSet<Pattern3D> pattern3DSet = new HashSet<Pattern3D>();

        public List<Button>     saveButtons;
        public List<Button>     saveAnimButtons;

        /// <summary>
        /// Saved slots are indexed by button position, so this list needs at least as many entries
        /// as there are save buttons, and at least five for the digit hotkeys.
        /// </summary>
        private List<RecordedPattern3D> recordedPatterns => SettingManager.Ins.SavedPattern3D;
        private List<RecordedPattern3D> recordedAnimPatterns => SettingManager.Ins.SaveAnimPattern3D;

        /// <summary>
        /// Null when FrameManager.Ins is null. SyncToUI allows for that, but the other users
        /// dereference it directly.
        /// </summary>
        private Tracker tracker => FrameManager.Ins?.tracker;
        private void Awake()
        {
            // Rows are X, Y, Z and then the CData row. They are built here so the validator loops
            // in Start and the matrix bindings can find them.
            DSpeed = new[] { dSpeedX, dSpeedY, dSpeedZ, CData1 };
            DOffset = new[] { dOffsetX, dOffsetY, dOffsetZ,CData2 };

            // Each Binding pairs a widget member (or a named property of this component) with a
            // Pattern3D member and a sync strategy. The tags entry points at a non-public instance
            // member, which is why it passes its own BindingFlags.
            genericBindings = new[]
            {
                new Binding(layer, "value", nameof (Pattern3D.layer), Binding.defSync, mask),
                new Binding(depth, "text", nameof (Pattern3D.sizeZ), Binding.defSync, mask),
                new Binding(this, nameof(Scale), nameof(Pattern3D.scale), Binding.inputFieldAndVector, mask),
                new Binding(this, nameof(Offset), nameof(Pattern3D.offset), Binding.inputFieldAndVector, mask),
                new Binding(this, nameof(Rotation), nameof(Pattern3D.rot), Binding.inputFieldAndVector, mask),
                new Binding(this, nameof(Pivot), nameof(Pattern3D.pivot), Binding.inputFieldAndVector, mask),
                new Binding(alpha, "text", nameof(Pattern3D.alpha), Binding.defSync, mask),
                new Binding(tags, "text",  "tagStr", Binding.defSync, mask, System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance),
                new Binding(rm, "text",  nameof(Pattern3D.rm), Binding.defSync, mask),
                new Binding(renderAtr, "value", nameof(Pattern3D.renderStyle), Binding.defSync, mask),
                new Binding(selfConnect, "isOn", nameof(Pattern3D.selfConnected), Binding.defSync, mask),
                new Binding(skipGeo, "isOn", nameof(Pattern3D.skipGeo), Binding.defSync, mask),
                new Binding(geo, "value", nameof(Pattern3D.geo), Binding.defSync, mask),
                new Binding(antiShadow, "isOn", nameof(Pattern3D.antiShadow), Binding.defSync, mask),
                new Binding(flip, "isOn", nameof(Pattern3D.flip), Binding.defSync, mask),
                new Binding(solid, "isOn", nameof(Pattern3D.solid), Binding.defSync, mask),
                new Binding(csW, "text", nameof(Pattern3D.constraintWidth), Binding.defSync, mask),
                new Binding(csH, "text", nameof(Pattern3D.constraintHeight), Binding.defSync, mask),
                new Binding(tex3D, "isOn", nameof(Pattern3D.fullWarp), Binding.defSync, mask),
                new Binding(this, nameof(DAmp),
                    nameof(Pattern3D.deltaAmp), Binding.inputFieldAndVector, mask),
                new Binding(this, nameof(DPivot),
                    nameof(Pattern3D.deltaPivot), Binding.inputFieldAndVector, mask),
                new Binding(this, nameof(DSpeed),
                    nameof(Pattern3D.deltaSpeed), Binding.inputFieldAndMatrix, mask),
                new Binding(this, nameof(DOffset),
                    nameof(Pattern3D.deltaOffset), Binding.inputFieldAndMatrix, mask)
             };

            // Entries 19 to 22 are DAmp, DPivot, DSpeed and DOffset, the deformation bindings.
            // Inserting or reordering entries above them changes what the animation slots save.
            animBindings = new[]
            {
                genericBindings[19], genericBindings[20],genericBindings[21], genericBindings[22], 
            };

        }

        private void Start()
        {
            // Every pattern the tracker produces gets the current widget values applied through
            // OnNewPattern.
            tracker.onNewPatternTracked += OnNewPattern;

            // Button i shows and renames recordedPatterns[i]. The rename handler writes to the
            // index the button reports back, so it follows that button's index field rather than
            // the captured loop variable.
            for (var i = 0; i < saveButtons.Count; i++)
            {
                var b = saveButtons[i];
                b.GetComponentInChildren<Text>().text = recordedPatterns[i].name;
                b.GetComponent<NameChangeableButton>().index = i;
                b.GetComponent<NameChangeableButton>().onChangeName += (index, name) =>
                {
                    recordedPatterns[index].name = name;
                };
                // The slot is not captured here; OnSaveClick works it out from whichever button is
                // currently selected.
                b.onClick.AddListener(OnSaveClick);
            }
            
            // Same wiring as the save buttons, but pointed at the animation slots.
            for (var i = 0; i < saveAnimButtons.Count; i++)
            {
                var b = saveAnimButtons[i];
                b.GetComponentInChildren<Text>().text = recordedAnimPatterns[i].name;
                b.GetComponent<NameChangeableButton>().index = i;
                b.GetComponent<NameChangeableButton>().onChangeName += (index, name) =>
                {
                    recordedAnimPatterns[index].name = name;
                };
                b.onClick.AddListener(OnSaveAnimClick);
            }

            // The validators filter typed characters: depth accepts only positive integers and the
            // other numeric fields accept real numbers.
            depth.onValidateInput += Validator.PositiveInterger;
            alpha.onValidateInput += Validator.RealNumber;

            foreach(var t in scale)
                t.onValidateInput += Validator.RealNumber;
            foreach(var t in offset)
                t.onValidateInput += Validator.RealNumber;
            foreach(var t in rotation) 
                t.onValidateInput += Validator.RealNumber;
            foreach(var t in pivot) 
                t.onValidateInput += Validator.RealNumber;
            foreach(var t in dAmp) 
                t.onValidateInput += Validator.RealNumber;
            foreach(var t in dPivot) 
                t.onValidateInput += Validator.RealNumber;
            // Covers every field in the four deformation rows, CData included.
            foreach (var field in DSpeed)
                foreach (var t in field)
                    t.onValidateInput += Validator.RealNumber;
            foreach (var field in DOffset)
                foreach (var t in field)
                    t.onValidateInput += Validator.RealNumber;
            
            // Subscribed last, once the buttons it relabels are wired.
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
        }

        private void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The slot-name refreshes go through Misc.RunInMainThread before they touch the button
            // labels.
            if (e.PropertyName == SettingManager.SavedPattern3DId)
            {
                Misc.RunInMainThread(() =>
                {
                    for (var i = 0; i < saveButtons.Count; i++)
                    {
                        saveButtons[i].GetComponentInChildren<Text>().text = recordedPatterns[i].name;
                    }
                });
            }
            else if (e.PropertyName == SettingManager.SavedAnimPattern3DId)
            {
                Misc.RunInMainThread(() =>
                {
                    for (var i = 0; i < saveAnimButtons.Count; i++)
                    {
                        saveAnimButtons[i].GetComponentInChildren<Text>().text = recordedAnimPatterns[i].name;
                    }
                });
            }
            else if (e.PropertyName == nameof(SettingManager.SelectionModeId))
            {
                // Keeps the mode dropdown in step when the selection mode changes in settings.
                mode.SetValue((int)SettingManager.Ins.SelectionMode);
            }
        }


        private void OnEnable()
        {
            // Reloads the widgets each time the panel becomes active.
            SyncToUI();
        }

        public void SyncToUI()
        {
            // Widgets are left alone while tracking runs. A missing tracker counts as not running.
            if (tracker?.Running??false) return;
            var i = 0;
            if (FrameManager.Ins?.Mode == SelectionMode.Shape3D )
            {
                // With nothing selected the widgets keep their previous values.
                if (FrameManager.Ins.SelectedShape3D == null)
                {
                    return;
                }
                texEditor.SyncToUI();
                try
                {
                    // i lives outside the loop so the catch can report which binding failed. A
                    // failure skips every binding after it.
                    for (; i < genericBindings.Length; i++)
                    {
                        // Each binding first sees the whole selection, and then the primary shape
                        // is written into the widgets, the false direction meaning model to UI.
                        genericBindings[i].DetectMask(FrameManager.Ins.SelectedShape3Ds);
                        genericBindings[i].Sync(false, FrameManager.Ins.SelectedShape3D, true);
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("Reflection exception at " + i + "th object");
                    Debug.Log(e.Message);
                }
            }
        }

        /// <summary>
        /// Writes widget values into pattern3D through every binding. maskEnable is passed to each
        /// Sync, and texIncluded also pushes the texture editor's state. A null pattern does
        /// nothing.
        /// </summary>
        public void SyncFromUI(Pattern3D pattern3D, bool texIncluded = false, bool maskEnable = true)
        {
            if (pattern3D == null)
            {
                return;
            }
            int i = 0;
            try
            {
                for (; i < genericBindings.Length; i++)
                {
                    genericBindings[i].Sync(true, pattern3D,maskEnable);
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, so the pattern can be left partly updated.
                Debug.LogError("Reflection exception at " + i + "th object");
                Debug.LogError(e.StackTrace);
            }
            
            if (texIncluded)
                texEditor.SyncFromUI();
        }

        //button listener
        public void AdjustPattern()
        {
            // For each selected shape whose refPattern3D has not been seen yet, writes the widgets
            // into it and re-adjusts it. Texture settings are included only when exactly one shape
            // is selected. Any exception is shown in a message box.
            try
            {
                pattern3DSet.Clear();
                foreach (var b in FrameManager.Ins.SelectedShape3Ds)
                {
                    if (!pattern3DSet.Contains(b.refPattern3D))
                    {
                        pattern3DSet.Add(b.refPattern3D);
                        SyncFromUI(b, FrameManager.Ins.SelectedShape3Ds.Count == 1);
                        b.AdjustPattern();
                    }
                }
            }catch(Exception e)
            {
                UIController.Ins.MsgBox(e, true);
            }
        }

        //button listener
        public void OnTracking()
        {
            // Toggles tracking: it starts only when exactly one shape is selected, otherwise a
            // click does nothing, and it stops when already running.
            if (!tracker.Running)
            {
                if (FrameManager.Ins.SelectedShape3Ds.Count == 1)
                {
                    try
                    {
                        var pattern3D = FrameManager.Ins.SelectedShape3D;
                        tracker.Start(pattern3D.shape);
                    }
                    catch (Exception e)
                    {
                        UIController.Ins.MsgBox(e, true);
                    }
                }
            }
            else
            {
                tracker.Stop();
            }
        }
        
        public void OnNewPattern(Pattern pattern)
        {
            // Only the first element of the new pattern receives the widget values before it is
            // adjusted.
            SyncFromUI(pattern[0]);
            pattern[0].AdjustPattern();
        }

        //button listener
        private void MergeShapes()
        {
            // Builds a temporary Shape with the primary selection's tile grid and background, adds
            // the tiles of every selected shape, and writes all widget values into its shape3D
            // with masking off. It then creates a pattern from it and hands the Shape back with
            // Release.
            if (FrameManager.Ins.SelectedShape3D != null)
            {
                var mergedShape = Shape.Get();
                mergedShape.Init(FrameManager.Ins.SelectedShape3D.shape.tileGrid, 
                    FrameManager.Ins.SelectedShape3D.shape.bg); 
                foreach (var p in FrameManager.Ins.SelectedShape3Ds)
                {
                    foreach (var t in p.shape.tiles)
                    {
                        mergedShape.AddTile(t);
                    }

                }
                SyncFromUI(mergedShape.shape3D, false, false);
                mergedShape.CreateAndBindNewPattern(true, false);
                mergedShape.Release();
            }
        }

        //button listener
        private void DeleteMergeShapes()
        {
            // Deletion runs before the merge, and the merge then reads the selection as it stands
            // afterwards.
            DeletePattern();
            MergeShapes();
        }

        //button listener
        private void DeletePattern()
        {
            // Collects distinct refPattern3D values first so each is removed from its owning
            // pattern only once.
            pattern3DSet.Clear();
            foreach (var p in FrameManager.Ins.SelectedShape3Ds)
            {
                pattern3DSet.Add(p.refPattern3D);
            }
            foreach (var p in pattern3DSet)
            {
                p.pattern.Remove(p);
            }
        }

        //button listener
        private void ClonePattern()
        {
            // Cloning works only in Shape3D mode with a primary selection. The owning pattern
            // clones the selected shape's refPattern3D.
            if (FrameManager.Ins.Mode == SelectionMode.Shape3D && FrameManager.Ins.SelectedShape3D != null)
            {
                var original = FrameManager.Ins.SelectedShape3D.refPattern;
                original.Clone(FrameManager.Ins.SelectedShape3D.refPattern3D);
            }
        }

        //button listener
        private void CreatePattern()
        {
            // Same flow as MergeShapes, but built from the selected tiles. Grid and background
            // come from the first tile's shape2D.
            if (FrameManager.Ins.SelectedTiles.Count > 0)
            {
                var newShape = Shape.Get();
                var tileObject = FrameManager.Ins.SelectedTiles[0];
                newShape.Init(tileObject.shape2D.tileGrid, 
                    tileObject.shape2D.bg); 
                foreach (TileObject t in FrameManager.Ins.SelectedTiles)
                {
                    newShape.AddTile(t.tile);
                }
                SyncFromUI(newShape.shape3D, false, false);
                newShape.CreateAndBindNewPattern(true, false);
                newShape.Release();

            }
        }
        /// <summary>
        /// Each click handler performs its action and then schedules one emulator frame.
        /// </summary>
        public void OnCloneClick()
        {
            ClonePattern();
            RunFrame(1);
        }
        
        public void OnModeChange(int value)
        {
            // The selection is cleared before the switch. The dropdown index is cast straight to
            // SelectionMode, so option order must match the enum.
            FrameManager.Ins.ClearSelection();
            FrameManager.Ins.Mode = (SelectionMode)value;

        }

        public void ForwardOneFrame()
        {
            RunFrame(1);
        }
        
        public void ForwardSomeFrames()
        {
            RunFrame(3);
        }

        /// <summary>
        /// Back and next apply only in Shape3D mode, and reload the widgets for the newly selected
        /// shape.
        /// </summary>
        public void OnBackClick()
        {
            if (FrameManager.Ins.Mode == SelectionMode.Shape3D)
            {
                FrameManager.Ins.MoveBack();
                SyncToUI();

            }
        }
        
        public void OnNextClick()
        {
            if (FrameManager.Ins.Mode == SelectionMode.Shape3D)
            {
                FrameManager.Ins.MoveNext();
                SyncToUI();
            }
        }

        public void RunFrame(int count)
        {
            // Example: RunFrame(3) adds 12. Update then counts 11 down to 0 and runs emulator
            // frames at 8, 4 and 0, which is three frames four ticks apart. Calls made before the
            // count is drained add up.
            frame += 4 * count;
        }

        public void OnApplyClick()
        {
            AdjustPattern();
            RunFrame(1);
        }

        public void OnDeleteClick()
        {
            DeletePattern();
            RunFrame(1);
        }
        
        public void OnDelMergeClick()
        {
            DeleteMergeShapes();
            RunFrame(1);
        }

        public void OnMergeClick()
        {
            MergeShapes();
            RunFrame(1);
        }
        
        public void OnCreateClick()
        {
            CreatePattern();
            RunFrame(1);
        }
        
        private void Enable()
        {
            // Clears any pending emulator frames before forcing Shape3D mode and matching the
            // dropdown to it.
            frame = 0;
            
            FrameManager.Ins.Mode = SelectionMode.Shape3D;
            mode.value = (int)FrameManager.Ins.Mode;
        }
        
        private void RefreshUI()
        {
            // Called from every Update. While tracking runs, the property panel, mode dropdown and
            // all action buttons are hidden, and only the track button stays, labelled Stop.
            propertyPanel.SetActive(!tracker.Running);
            trackButton.gameObject.SetActive(tracker.Running || FrameManager.Ins.SelectedShape3Ds.Count==1);
            if (tracker.Running)
            {
                trackButton.GetComponentInChildren<Text>(true).text = "Stop";
            }
            else
            {
                trackButton.GetComponentInChildren<Text>(true).text = "Track";
            }

            mode.value = (int)FrameManager.Ins.Mode;
            mode.gameObject.SetActive(!tracker.Running);
            cloneButton.SetActive(!tracker.Running && FrameManager.Ins.Mode == SelectionMode.Shape3D && FrameManager.Ins.SelectedShape3Ds.Count==1);

            // The texture editor needs exactly one selected shape. When more are selected, the
            // toggle is disabled and the editor below stays hidden even if the toggle is on.
            texToggle.interactable = FrameManager.Ins.SelectedShape3Ds.Count == 1;
            // Which option rows show depends on the geo dropdown index: anti-shadow and solid for
            // 1, 2, 4 and 5, flip only for 4 and 5, and the 3D texture toggle for anything except
            // 3.
            antiShadow.transform.parent.gameObject.SetActive(geo.value == 1 || geo.value == 2 || geo.value == 4 || geo.value ==5);
            solid.transform.parent.gameObject.SetActive(geo.value == 1 || geo.value == 2 || geo.value == 4 || geo.value ==5);
            flip.transform.parent.gameObject.SetActive(geo.value == 4 || geo.value == 5);
            tex3D.transform.parent.gameObject.SetActive(geo.value != 3);


            // Only one of these two panels can be open, because OnDeformChanged and OnTexChanged
            // switch the other toggle off.
            animPanel.SetActive(!tracker.Running && deformToggle.isOn);
            texEditor.gameObject.SetActive(!tracker.Running && texToggle.isOn && texToggle.interactable);

            if (!tracker.Running)
            {
                if (FrameManager.Ins.Mode == SelectionMode.Shape3D)
                {
                    // Merging is offered only for more than one shape, and navigation only for at
                    // most one.
                    if (FrameManager.Ins.SelectedShape3Ds.Count > 1)
                    {
                        mergeButton.SetActive(true);
                        delete_mergeButton.SetActive(true);
                        navigationPanel.SetActive(false);
                    }
                    else
                    {
                        mergeButton.SetActive(false);
                        delete_mergeButton.SetActive(false);
                        navigationPanel.SetActive(true);
                    }

                    adjustButton.SetActive(FrameManager.Ins.SomethingIsSelected());
                    deleteButton.SetActive(FrameManager.Ins.SomethingIsSelected());
                    createButton.SetActive(false);
                }
                else
                {
                    // Outside Shape3D mode the only action offered is create, shown when tiles are
                    // selected.
                    createButton.SetActive(FrameManager.Ins.SelectedTiles.Count > 0);
                    mergeButton.SetActive(false);
                    delete_mergeButton.SetActive(false);
                    deleteButton.SetActive(false);
                    adjustButton.SetActive(false);
                    navigationPanel.SetActive(false);
                }
            }
            else
            {
                createButton.SetActive(false);
                mergeButton.SetActive(false);
                delete_mergeButton.SetActive(false);
                deleteButton.SetActive(false);
                adjustButton.SetActive(false);
                navigationPanel.SetActive(false);
            }
        }

        public void OnDeformChanged(bool value)
        {
            // Turning one toggle on clears the other. Turning one off leaves the other unchanged.
            if(value)
                texToggle.SetValue(false);
        }
        
        public void OnTexChanged(bool value)
        {
            if(value)
                deformToggle.SetValue(false);
        }
        
        public void OnSaveClick()
        {
            // Shift-clicks are ignored here.
            if (Input.GetKey(KeyCode.LeftShift)  || Input.GetKey(KeyCode.RightShift)) return;
            int id = saveButtons.FindIndex(x=>x.gameObject == EventSystem.current.currentSelectedGameObject.gameObject);
            // Control held means the widgets are stored into the slot (direction true). Otherwise
            // the slot is loaded into the widgets.
            bool dir = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            SyncSave(id, dir);
        }

        public void SyncSave(int index, bool dir)
        {
            for (int i = 0; i < genericBindings.Length; i++)
            {
                // Masking is cleared on every binding so all fields are copied. The cleared flag
                // stays on the bindings until the next DetectMask in SyncToUI.
                genericBindings[i].masked = false; //no mask
                genericBindings[i].Sync(dir, recordedPatterns[index].p3D, false);
            }
        }

        public void OnSaveAnimClick()
        {
            if (Input.GetKey(KeyCode.LeftShift)  || Input.GetKey(KeyCode.RightShift)) return;
            int id = saveAnimButtons.FindIndex(x=>x.gameObject == EventSystem.current.currentSelectedGameObject.gameObject);
            bool dir = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
#pragma warning disable CS0612
            // Only the four deformation bindings take part, and their masked flags are not reset
            // first.
            for (int i = 0; i < animBindings.Length; i++)
            {
                animBindings[i].Sync(dir, recordedAnimPatterns[id].p3D, false);
            }
#pragma warning restore CS0612
        }

        public void ProcessPatternHotKey()
        {

            bool dir;
            // Ctrl+digit stores the widgets into a slot and Alt+digit loads a slot. Ctrl wins when
            // both are held, and with neither held nothing happens.
            if (Input.GetKey(KeyCode.LeftControl)  || Input.GetKey(KeyCode.RightControl))
            {
                dir = true;
            }
            
            else if (Input.GetKey(KeyCode.LeftAlt)  || Input.GetKey(KeyCode.RightAlt)) 
            {
                dir = false;
            }
            else return;
            
            int id;
            // Keys 1 to 5 map to slots 0 to 4. Only the first pressed key in this order counts.
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                id = 0;
            }else if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                id = 1;
            }else if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                id = 2;
            }else if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                id = 3;
            }else if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                id = 4;
            }
            else return;
            
            SyncSave(id, dir);
        }
        
        private void Update()
        {
            // Runs every tick: refresh visibility, drain the frame counter, handle the Ctrl
            // shortcuts, then the slot hotkeys.
            RefreshUI();
            if (frame > 0)
            {
                frame--;
                // Low two bits zero means the count is a multiple of four, so one emulator frame
                // runs every four ticks.
                if( ( frame & 0x3)==0  )
                    Emulator.Ins.RunFrame(1);
            }
            if (Input.GetKey (KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl) )
            {
                if (Input.GetKeyDown (KeyCode.E))
                {
                    OnDeleteClick() ;
                }
                else if (Input.GetKeyDown (KeyCode.A))
                {
                    OnApplyClick() ;
                }
                else if (Input.GetKeyDown (KeyCode.M))
                {
                    OnMergeClick() ;
                }
                else if (Input.GetKeyDown (KeyCode.C))
                {
                    // Ctrl+C clones in Shape3D mode and creates from tiles in other modes.
                    if (FrameManager.Ins.Mode == SelectionMode.Shape3D)
                    {
                        OnCloneClick() ;
                    }
                    else
                    {
                        OnCreateClick() ;
                    }
                }
                else if (Input.GetKeyDown (KeyCode.RightArrow))
                {
                    OnNextClick() ;
                }
                else if (Input.GetKeyDown (KeyCode.LeftArrow))
                {
                    OnBackClick() ;
                }
                else if (Input.GetKeyDown (KeyCode.Period))
                {
                    // Ctrl+Shift+Period advances one frame and Ctrl+Period advances three.
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    {
                        ForwardOneFrame();
                    }
                    else
                    {
                        ForwardSomeFrames();
                    }
                }
            }
            // Runs after the shortcuts above, so Ctrl+digit is still handled in the same tick.
            ProcessPatternHotKey();
        }
    }
}
