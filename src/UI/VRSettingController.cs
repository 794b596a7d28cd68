/*
 * Drives a settings panel. Start fills each widget from SettingManager.Ins and wires its change
 * handler, each handler writes the chosen value back to SettingManager, and OnSettingChanged
 * pushes changes made elsewhere back into the widgets. Several widgets hold converted indexes
 * rather than raw setting values: the skybox is offset by one, the frame rate is picked from
 * 60/90/120, and TV mode index 2 stands for enum value 3. It also builds a binding row per gamepad
 * action under panel. Clicking a row starts Gamepads listening for that player, input type and
 * action, and Update redraws the rows every frame from Gamepads state. OnEnable and OnDisable pair
 * up to add and remove the colour picker and stop-binding listeners.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using InControl;
using DalvaRen.Engine3D;
using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DalvaRen.UI
{
    public class VRSettingController : MonoBehaviour
    {
        public GameObject panel;
        public Dropdown quality;
        public Dropdown renderMode;
        public Dropdown skybox;
        public Dropdown runtime;
        public Dropdown controlMethod;
        public Slider intensity;
        public Slider volume;
        public Slider scale;
        public Slider gameSpeed;
        public InputUIVR inputControlPrefab;
        public Dropdown gamepad;
        public Dropdown player;

        public Dropdown inputType;
        public Toggle emuMenu;

        public Dropdown renderMethod;
        public Dropdown resScale;
        public Toggle shadow;
        public Dropdown frameRate;
        public Toggle skipFrame;
        public Toggle bgMusic;
        public Dropdown antiAlias;
        public Toggle fullscreen;

        public Dropdown tvMode;
        /// <summary>
        /// Maps the TV mode setting to the tvMode dropdown index. Enum value 3 shows as index 2,
        /// and index 2 is stored as 3, while 0 and 1 pass through unchanged. For example, choosing
        /// the third option writes (TVType)3, and reading it back yields 2.
        /// </summary>
        public int TVModeIndex
        {
            get
            {
                var index = (int)SettingManager.Ins.TVMode;
                if (index == 3)
                {
                    index = 2;
                }
                return index;
            }
            set
            {
                if (value == 2)
                {
                    value = 3;
                }
                SettingManager.Ins.TVMode = (TVType)value;
            }
        }

        public Dropdown tvBox;
        public ColorPicker picker;
        public Button colorButton;
        public Button stopBindingButton;
        public GameObject gamepadLabel;
        /// <summary>
        /// Index of the action row waiting for a new binding, or -1 when none is waiting.
        /// UpdateInputPanel uses it to pick which row is highlighted and whether rows can be
        /// clicked.
        /// </summary>
        int inputIndex = -1;

        /// <summary>
        /// Blank binding labels, one per default key, filled in Start and shown when a controller
        /// player has no device assigned.
        /// </summary>
        private readonly string[] emptyNames = new string[Gamepads.DefKeys.Length];

        /// <summary>
        /// Options added to the antiAlias dropdown in Start; their order is the dropdown index that
        /// antiAliasIndex translates.
        /// </summary>
        private readonly string[] antiAliasName = new[] { "None", "FFA" };
        /// <summary>
        /// Dropdown index to AntiAlias setting value, used when the user picks an option.
        /// </summary>
        private readonly int[] antiAliasIndex = new[] { 0, 1};
        /// <summary>
        /// AntiAlias setting value to dropdown index. Settings 0 and 2 both show the first option
        /// and 1 shows the second, so the setting must stay within 0 to 2 or the array lookup
        /// throws.
        /// </summary>
        private readonly int[] antiAliasIndexInverse = new[] { 0, 1, 0 };

        public Toggle mirror;
        public GameObject oculusHardBinding;
        public GameObject steamHardBinding;
        public GameObject helpVR;
        public GameObject helpNoVR;

        /// <summary>
        /// Non-VR devices offered in the gamepad dropdown, with InputDevice.Null at index 0, so
        /// list index equals dropdown index.
        /// </summary>
        private List<InputDevice> devices;

        /// <summary>
        /// One binding row per action, created in Start; OnClick finds the clicked row by its
        /// position in this array.
        /// </summary>
        InputUIVR[] inputUIs = new InputUIVR[Gamepads.DefKeys.Length];

        /// <summary>
        /// Hides the colour picker, tints the colour button with the saved background colour, and
        /// shows that button only when the skybox setting is 0. Listeners added here are cleared in
        /// OnDisable, so repeated enable cycles do not stack handlers.
        /// </summary>
        void OnEnable()
        {
            picker.transform.parent.gameObject.SetActive(false);

            UpdateBgColor();
            if (SettingManager.Ins.Skybox == 0)
            {
                colorButton.gameObject.SetActive(true);
            }
            else
            {
                colorButton.gameObject.SetActive(false);
            }
            
            // Opens or closes the picker's parent panel.
            colorButton.onClick.AddListener(()=>
            {
                picker.transform.parent.gameObject.SetActive(!picker.transform.parent.gameObject.activeSelf);
            });
            // Every picker change is saved at once and re-tints the button to match.
            picker.OnChange.AddListener((value) =>
            {
                SettingManager.Ins.CustomBgColor = picker.Color;
                UpdateBgColor();
            });
            stopBindingButton.onClick.AddListener(() =>
            {
                Gamepads.Ins.StopListen();
            });

            // Loads the saved colour into the picker so it opens on the current value.
            picker.Color = SettingManager.Ins.CustomBgColor;

        }

        /// <summary>
        /// Cancels any pending binding and closes every dropdown, including those on inactive
        /// children, so nothing stays listening or expanded while the panel is hidden.
        /// </summary>
        void OnDisable()
        {
            Gamepads.Ins.StopListen();
            var dropdowns = GetComponentsInChildren<Dropdown>(true);
            foreach(var dropdown in dropdowns)
            {
                dropdown.Hide();
            }
            picker.transform.parent.gameObject.SetActive(false);
            // Clears the runtime listeners added in OnEnable.
            colorButton.onClick.RemoveAllListeners();
            picker.OnChange.RemoveAllListeners();
            stopBindingButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Copies the saved background colour into the normal, highlighted and selected states.
        /// ColorBlock is a struct, so the edited copy must be assigned back to take effect.
        /// </summary>
        void UpdateBgColor()
        {
            var colorBlock = colorButton.colors;
            colorBlock.selectedColor = colorBlock.normalColor = colorBlock.highlightedColor = SettingManager.Ins.CustomBgColor;
            colorButton.colors = colorBlock;
        }

        /// <summary>
        /// Runs once. It subscribes to setting and device changes, builds the binding rows, loads
        /// every widget from SettingManager and wires its handler, then fills the gamepad dropdown.
        /// </summary>
        void Start()
        {
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
            InputManager.OnDeviceAttached += UpdateDevice;
            InputManager.OnDeviceDetached += UpdateDevice;

            inputIndex = -1;
            // The array is readonly but its elements are not; each becomes an empty label.
            for (int i = 0; i < emptyNames.Length; i++)
            {
                emptyNames[i] = string.Empty;
            }

            // Each row is parented to panel at local origin with no rotation. It is named and
            // labelled after its action, and a pointer-click trigger on its input object routes to
            // OnClick.
            for (int i = 0; i < Gamepads.ActionNames.Length; i++)
            {
                inputUIs[i] = Instantiate(inputControlPrefab, Vector3.zero, Quaternion.identity, panel.transform);
                inputUIs[i].transform.localRotation = Quaternion.identity;
                inputUIs[i].transform.localPosition = Vector3.zero;
                inputUIs[i].name = inputUIs[i].label.text = Gamepads.ActionNames[i];
                UnityEngine.EventSystems.EventTrigger.Entry entry = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
                entry.callback.AddListener(OnClick);
                inputUIs[i].input.GetComponent<EventTrigger>().triggers.Add(entry);
            }
            quality.onValueChanged.AddListener(GraphicQualityChanged);
            renderMode.onValueChanged.AddListener(RenderModeChanged);
            intensity.onValueChanged.AddListener(IntensityChanged);
            volume.onValueChanged.AddListener(SoundSliderChanged);
            skybox.onValueChanged.AddListener(SkyboxChanged);
            controlMethod.onValueChanged.AddListener(ControlMethodChanged);
            runtime.onValueChanged.AddListener(RuntimeChanged);
            gameSpeed.onValueChanged.AddListener(SpeedSliderChanged);
            player.onValueChanged.AddListener(OnPlayerChanged);
            inputType.onValueChanged.AddListener(OnInputTypeChanged);
            gamepad.onValueChanged.AddListener(OnControllerChanged);
            emuMenu.onValueChanged.AddListener(OnEmuMenuChanged);

            quality.SetValue(SettingManager.Ins.GraphicQuality);
            renderMode.SetValue((int)SettingManager.Ins.RenderMode);
            // The slider holds (intensity - 0.5) * 100, so intensity 1.2 shows as 70;
            // IntensityChanged reverses this.
            intensity.SetValue((int)((SettingManager.Ins.Light.Intensity - 0.5f) * 100));
            // The dropdown index is the skybox setting plus one, so setting -1 is index 0.
            skybox.SetValue(SettingManager.Ins.Skybox + 1);
            controlMethod.SetValue(SettingManager.Ins.ControlMethod);
            runtime.SetValue(SettingManager.Ins.VrRuntime);
            // Volume is scaled by 100, so 0.75 shows as 75.
            volume.SetValue((int)(SettingManager.Ins.Volume * 100));
            gameSpeed.SetValue(SettingManager.Ins.GameSpeed);
            emuMenu.SetValue(SettingManager.Ins.EmulatedMenuButton);
            mirror.onValueChanged.AddListener(MirroringChanged);
            scale.onValueChanged.AddListener(ScaleSliderChanged);
            mirror.SetValue(SettingManager.Ins.Mirroring);
            scale.SetValue((int)SettingManager.Ins.SceneRatio);

            shadow.SetValue(SettingManager.Ins.Shadow);
            shadow.onValueChanged.AddListener(OnShadowChanged);

            skipFrame.SetValue(SettingManager.Ins.SkipFrame);
            skipFrame.onValueChanged.AddListener(OnSkipFrameChanged);

            bgMusic.SetValue(SettingManager.Ins.BGMusic);
            bgMusic.onValueChanged.AddListener(OnBGMusicChanged);

            antiAlias.AddOptions(new List<string>(antiAliasName));
            antiAlias.SetValue(antiAliasIndexInverse[SettingManager.Ins.AntiAlias]);
            antiAlias.onValueChanged.AddListener(OnAntiAliasChanged);
            var fr = SettingManager.Ins.FrameRate;
            int index;

            // A rate of 60 maps to index 0, 90 to 1, and any other rate to 2, which is the 120
            // entry of FramerateArray.
            switch (fr)
            {
                case 60:
                  index = 0;
                  break;
                  
                case 90:
                    index = 1;
                    break;
                    
                default:
                    index = 2;
                    break;
            }

            frameRate.SetValue(index);
            frameRate.onValueChanged.AddListener(OnFramerateChanged);

            renderMethod.SetValue(SettingManager.Ins.RenderMethod);
            renderMethod.onValueChanged.AddListener(OnRenderMethodChanged);

            resScale.SetValue(SettingManager.Ins.ResScaleIndex);
            resScale.onValueChanged.AddListener(OnResScaleChanged);

            // Fullscreen is read from Screen rather than SettingManager, and Update re-reads it
            // each frame.
            fullscreen.SetValue(Screen.fullScreen);
            fullscreen.onValueChanged.AddListener(OnFullscreenChanged);

            tvMode.SetValue(TVModeIndex);
            tvMode.onValueChanged.AddListener(OnTVModeChanged);

            tvBox.SetValue(SettingManager.Ins.TVBox);
            tvBox.onValueChanged.AddListener(OnTVBoxChanged);

            gamepadLabel.SetActive(false);

            // Builds the device list and gamepad options; Start calls it without a device.
            UpdateDevice();
        }

        /// <summary>
        /// When VRRuntime is changed, call this function to update UIs.
        /// </summary>
        public void AdjustRuntime()
        {
            // Mirror, control method, scale and VR help show when any runtime is chosen, and each
            // runtime shows its own hard-binding panel. Shadow, frame rate and skip-frame show
            // only when there is no runtime.
            mirror.gameObject.SetActive(SettingManager.Ins.VrRuntime != (int)VRRuntime.None);
            controlMethod.transform.parent.gameObject.SetActive(SettingManager.Ins.VrRuntime != (int)VRRuntime.None);
            scale.transform.parent.gameObject.SetActive(SettingManager.Ins.VrRuntime != (int)VRRuntime.None);
            oculusHardBinding.SetActive(SettingManager.Ins.VrRuntime == (int)VRRuntime.Oculus);
            steamHardBinding.SetActive(SettingManager.Ins.VrRuntime == (int)VRRuntime.OpenVR);
            helpVR.SetActive(SettingManager.Ins.VrRuntime != (int)VRRuntime.None);
            helpNoVR.SetActive(SettingManager.Ins.VrRuntime == (int)VRRuntime.None);
            shadow.gameObject.SetActive(SettingManager.Ins.VrRuntime == (int)VRRuntime.None);
            // The render method selector is offered only on Linux and macOS, in the editor or the
            // player.
            if (Application.platform == RuntimePlatform.LinuxEditor
                || Application.platform == RuntimePlatform.LinuxPlayer
                || Application.platform == RuntimePlatform.OSXEditor
                || Application.platform == RuntimePlatform.OSXPlayer)
            {
                renderMethod.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                renderMethod.transform.parent.gameObject.SetActive(false);
            }
            // Resolution scale needs both no VR runtime and render method 1; OnRenderMethodChanged
            // applies the same rule.
            resScale.transform.parent.gameObject.SetActive(SettingManager.Ins.VrRuntime == (int)VRRuntime.None && SettingManager.Ins.RenderMethod == 1);
            frameRate.transform.parent.gameObject.SetActive(SettingManager.Ins.VrRuntime == (int)VRRuntime.None);
            skipFrame.gameObject.SetActive(SettingManager.Ins.VrRuntime == (int)VRRuntime.None);
            
            // Forces the layout to recompute immediately now that rows have been shown or hidden.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }

        /// <summary>
        /// Reflects a setting changed elsewhere into its widget, keyed by the PropertyName
        /// SettingManager raises; names not listed are ignored. The conversions match Start, so
        /// both directions agree.
        /// </summary>
        void OnSettingChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "GraphicQuality")
            {
                quality.SetValue(SettingManager.Ins.GraphicQuality);
            }
            else if (args.PropertyName == "RenderModeId")
            {
                renderMode.SetValue((int)SettingManager.Ins.RenderMode);
            }
            else if (args.PropertyName == "Light.IntensityId")
            {
                intensity.SetValue((int)((SettingManager.Ins.Light.Intensity - 0.5f) * 100));
            }
            else if (args.PropertyName == "SkyboxId")
            {
                skybox.SetValue(SettingManager.Ins.Skybox + 1);
            }
            else if (args.PropertyName == "MirroringId")
            {
                mirror.SetValue(SettingManager.Ins.Mirroring);
            }
            else if (args.PropertyName == "ControlMethodId")
            {
                controlMethod.SetValue(SettingManager.Ins.ControlMethod);
            }
            else if (args.PropertyName == "VolumeId")
            {
                volume.SetValue((int)(SettingManager.Ins.Volume * 100));
            }
            else if (args.PropertyName == "VrRuntimeId")
            {
                runtime.SetValue(SettingManager.Ins.VrRuntime);
            }
            else if (args.PropertyName == "SceneScaleId")
            {
                scale.SetValue((int)SettingManager.Ins.SceneRatio);
            }
            else if (args.PropertyName == "GameSpeedId")
            {
                gameSpeed.SetValue(SettingManager.Ins.GameSpeed);
            }
            else if (args.PropertyName == "RenderMethodId")
            {
                renderMethod.SetValue(SettingManager.Ins.RenderMethod);
            }
            else if (args.PropertyName == "ResScaleId")
            {
                resScale.SetValue(SettingManager.Ins.ResScaleIndex);
            }
            else if (args.PropertyName == "ShadowId")
            {
                shadow.SetValue(SettingManager.Ins.Shadow);
            }
            else if (args.PropertyName == "FrameRateId")
            {
                // Index = (rate - 60) / 30 with integer division, so 60 gives 0, 90 gives 1 and
                // 120 gives 2.
                frameRate.SetValue((SettingManager.Ins.FrameRate - 60)/30);
            }
            else if (args.PropertyName == "SkipFrameId")
            {
                skipFrame.SetValue(SettingManager.Ins.SkipFrame);
            }
            else if (args.PropertyName == "BgMusicId")
            {
                bgMusic.SetValue(SettingManager.Ins.BGMusic);
            }
            else if (args.PropertyName == "AntiAliasId")
            {
                antiAlias.SetValue(antiAliasIndexInverse[SettingManager.Ins.AntiAlias]);
            }
            else if (args.PropertyName == "TVModeId")
            {
                tvMode.SetValue(TVModeIndex);
            }
            else if (args.PropertyName == "TVBoxId")
            {
                tvBox.SetValue(SettingManager.Ins.TVBox);
            }
        }

        /// <summary>
        /// This and the widget handlers below write their value into SettingManager and fire the
        /// ItemSelect sound.
        /// </summary>
        public void GraphicQualityChanged(int value)
        {
            SettingManager.Ins.GraphicQuality = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        public void IntensityChanged(float value)
        {
            // Inverse of the slider mapping in Start: a slider value of 70 becomes intensity 1.2.
            SettingManager.Ins.Light.Intensity = value / 100.0f + 0.5f;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        public void SoundSliderChanged(float value)
        {
            // A slider value of 75 becomes volume 0.75.
            SettingManager.Ins.Volume = value / 100.0f;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        public void ScaleSliderChanged(float value)
        {
            SettingManager.Ins.SceneRatio = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        public void RenderModeChanged(int value)
        {
            // The dropdown index is cast straight to RenderAlgo, so the option order must match
            // the enum order.
            SettingManager.Ins.RenderMode = (RenderAlgo)value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        public void RuntimeChanged(int value)
        {
            // Reads the dropdown's current value instead of the argument.
            SettingManager.Ins.VrRuntime = runtime.value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        public void ControlMethodChanged(int value)
        {
            SettingManager.Ins.ControlMethod = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        public void MirroringChanged(bool value)
        {
            SettingManager.Ins.Mirroring = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        public void SkyboxChanged(int value)
        {
            // Index 0 becomes skybox -1. The colour button appears only for setting 0 (dropdown
            // index 1), and the picker is closed on any change.
            SettingManager.Ins.Skybox = value - 1;
            
            if (SettingManager.Ins.Skybox == 0)
            {
                colorButton.gameObject.SetActive(true);
            }
            else
            {
                colorButton.gameObject.SetActive(false);
            }
            picker.transform.parent.gameObject.SetActive(false);
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// Unlike the other handlers, this one plays no select sound.
        /// </summary>
        public void SpeedSliderChanged(float value)
        {
            SettingManager.Ins.GameSpeed = value;
        }


        /// <summary>
        /// The device argument is ignored. On every attach or detach, the list is rebuilt from
        /// InputManager.Devices, keeping only devices Gamepads.IsNonVR accepts, and each option is
        /// labelled with the device's Meta.
        /// </summary>
        void UpdateDevice(InputDevice device = null)
        {
            devices = InputManager.Devices.Where(d => Gamepads.IsNonVR(d)).ToList();

            // Puts Null first so that dropdown index 0 means no device.
            devices.Insert(0, InputDevice.Null);
            gamepad.ClearOptions();
            gamepad.AddOptions(devices.Select(d => d.Meta).ToList());
        }

        /// <summary>
        /// Cancels any pending binding, then assigns devices[index] to the selected player; this
        /// relies on the list and the dropdown sharing indices.
        /// </summary>
        public void OnControllerChanged(int index)
        {
            inputIndex = -1;
            Gamepads.Ins.StopListen();
            Gamepads.Ins[player.value].Device = devices[index];
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// inputIndex is not reset here; UpdateInputPanel resets it once the selected player is no
        /// longer listening.
        /// </summary>
        public void OnPlayerChanged(int index)
        {
            Gamepads.Ins.StopListen();
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// Switching between keyboard and controller clears the pending row and cancels any binding
        /// in progress.
        /// </summary>
        public void OnInputTypeChanged(int index)
        {
            inputIndex = -1;
            Gamepads.Ins.StopListen();
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        public void OnEmuMenuChanged(bool value)
        {
            SettingManager.Ins.EmulatedMenuButton = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        public void OnRenderMethodChanged(int value)
        {
            SettingManager.Ins.RenderMethod = value;
            // Same rule as AdjustRuntime.
            resScale.transform.parent.gameObject.SetActive(SettingManager.Ins.VrRuntime == (int)VRRuntime.None && SettingManager.Ins.RenderMethod ==1);

            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }

        public void OnResScaleChanged(int value)
        {
            SettingManager.Ins.ResScaleIndex = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        /// <summary>
        /// Dropdown index to frame rate: 0 is 60, 1 is 90 and 2 is 120.
        /// </summary>
        static int[] FramerateArray = new[] {60, 90, 120};
        public void OnFramerateChanged(int value)  
        {
            SettingManager.Ins.FrameRate = FramerateArray[value];
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        public void OnShadowChanged(bool value)
        {
            SettingManager.Ins.Shadow = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        public void OnSkipFrameChanged(bool value)
        {
            SettingManager.Ins.SkipFrame = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        public void OnFullscreenChanged(bool value)
        {
            Screen.fullScreen = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        public void OnBGMusicChanged(bool value)
        {
            SettingManager.Ins.BGMusic = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
        }

        public void OnAntiAliasChanged(int value)
        {
           // Maps the dropdown index through antiAliasIndex before storing it.
           SettingManager.Ins.AntiAlias = antiAliasIndex[value];
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect); ;
        }

        void OnTVModeChanged(int value)
        {
            // Goes through TVModeIndex, so index 2 is stored as enum value 3.
            TVModeIndex = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect); ;
        }

        void OnTVBoxChanged(int value)
        {
            SettingManager.Ins.TVBox = value;
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect); ;
        }

        /// <summary>
        /// Matches the clicked object against each row's input object. On a match it records the
        /// row and asks Gamepads to listen for a new binding for the selected player, input type
        /// and action index. Clicks on anything else change nothing.
        /// </summary>
        private void OnClick(BaseEventData eventData)
        {
            var index = player.value;
            var type = inputType.value;
            
            for (int i=0; i<inputUIs.Length; i++)
            {
                if (inputUIs[i].input.gameObject == eventData.selectedObject)
                {
                    inputIndex = i;
                    Gamepads.Ins.Listen(index, type, inputIndex);
                    return;
                }
            }
        }

        /// <summary>
        /// Redraws the binding panel from Gamepads state; Update calls it every frame.
        /// </summary>
        private void UpdateInputPanel()
        {
            int index = player.value;
            int type = inputType.value;

            // The stop button shows only while Gamepads reports it is listening.
            stopBindingButton.gameObject.SetActive(Gamepads.Ins.IsListeningForBinding());

            if (type == (int)Gamepads.InputType.Controller)
            {
                gamepad.transform.parent.gameObject.SetActive(true);

                int i;
                // Looks for the player's current device in the list. If the device has been
                // detached and is no longer listed, the dropdown falls back to index 0, which is
                // no device.
                for (i = 0; i < devices.Count; ++i)
                {
                    if (devices[i] == Gamepads.Ins[index].Device)
                    {
                        break;
                    }
                }

                if (i == devices.Count)
                {
                    i = 0;
                }
                gamepad.SetValue(i);
            }
            else
            {
                gamepad.transform.parent.gameObject.SetActive(false);
            }
            // A finished or cancelled binding clears the pending row.
            if (!Gamepads.Ins[index].IsListeningForBinding)
            {
                inputIndex = -1;
            }
            string[] texts;
            if (type == (int)Gamepads.InputType.Controller)
            {
                // A controller player with no device shows blank labels instead of bindings.
                if (Gamepads.Ins[index].Device == InputDevice.Null)
                {
                    texts = emptyNames;
                }
                else
                {
                    texts = Gamepads.Ins[index].GetBindingTexts(Gamepads.InputType.Controller);
                }
            }
            else
            {
                texts = Gamepads.Ins[index].GetBindingTexts(Gamepads.InputType.Keyboard);
            }
            for (int i = 0; i < Gamepads.ActionNames.Length; ++i)
            {
                inputUIs[i].binding.text = texts[i];
                // While a binding is pending, every row is non-interactive, and the pending row is
                // drawn brighter and more opaque than the rest.
                inputUIs[i].input.interactable = inputIndex == -1;
                Color color = i != inputIndex ? new Color32(128, 128, 128, 128) : new Color32(255, 255, 255, 198);

                inputUIs[i].input.GetComponent<UnityEngine.UI.Image>().color = color;
            }
        }

        /// <summary>
        /// Render mode is locked while Engine is loading. Fullscreen is re-read each frame, so a
        /// change made outside the toggle shows up in it.
        /// </summary>
        private void Update()
        {
            renderMode.interactable = !Engine.Ins.IsLoading;
            fullscreen.SetValue(Screen.fullScreen);
            UpdateInputPanel();
        }
    }
}
