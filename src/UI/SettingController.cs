/*
 * Binds the general settings panel to SettingManager in both directions. Start loads every widget
 * and attaches some listeners in code. It also fills the core dropdown from Engine.GetCores, and
 * only then subscribes to PropertyChanged. OnSettingChanged refreshes the widget whose property
 * name arrives, and the public callbacks store widget edits. Number fields store a value only when
 * the text parses.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DalvaRen.Engine3D;
using DalvaRen.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DalvaRen.UI
{
    public class SettingController : MonoBehaviour
    {
        public Dropdown cores, vrMode, vSync;
        public InputField framerate, tolerance;
        public Slider gameSpeed, volume;
        public Toggle sameBgPalette, sameSpPalette, autoLayering, skipFrame;
        public Dropdown scanDirection;
        public Dropdown movieMode;
        public Dropdown skybox;

        private void Start()
        {
            vrMode.SetValue(SettingManager.Ins.VrRuntime);
            vSync.SetValue(SettingManager.Ins.VSync);
            framerate.SetValue(SettingManager.Ins.FrameRate.ToString());
            // The frame-rate row is shown only when the VSync setting is 0.
            framerate.transform.parent.gameObject.SetActive(SettingManager.Ins.VSync == 0);
            gameSpeed.SetValue(SettingManager.Ins.GameSpeed);
            volume.SetValue(SettingManager.Ins.Volume);
            sameBgPalette.SetValue(SettingManager.Ins.SameBgPalette);
            // The listener is added after the initial SetValue, so loading the saved value does
            // not call it.
            sameBgPalette.onValueChanged.AddListener(SameBgPaletteChanged);
            sameSpPalette.SetValue(SettingManager.Ins.SameSpPalette);
            sameSpPalette.onValueChanged.AddListener(SameSpPaletteChanged);
            tolerance.SetValue(SettingManager.Ins.SpriteTolerance.ToString());
            autoLayering.SetValue(SettingManager.Ins.Layer.Auto);
            scanDirection.SetValue(SettingManager.Ins.ScanDirection);
            movieMode.SetValue((int)SettingManager.Ins.MovieMode);
            // The stored skybox is one lower than the dropdown index. Setting -1 shows option 0,
            // and SkyboxChanged subtracts the 1 again.
            skybox.SetValue(SettingManager.Ins.Skybox + 1);
            skybox.onValueChanged.AddListener(SkyboxChanged);
            skipFrame.SetValue(SettingManager.Ins.SkipFrame);
            skipFrame.onValueChanged.AddListener(SkipFrameChanged);

            // Core names become options in the order GetCores returns them, and the Core setting
            // is used as an index into that list.
            List<Dropdown.OptionData> coreData = new List<Dropdown.OptionData>();
            foreach (var core in Engine.Ins.GetCores())
            {
                coreData.Add(new Dropdown.OptionData(core));
            }
            cores.AddOptions(coreData);
            // The saved index is applied only after the options exist, so it refers to a filled
            // list.
            cores.SetValue(SettingManager.Ins.Core);

            // The subscription and the core listener are attached after all widgets are loaded.
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
            cores.onValueChanged.AddListener(index => SettingManager.Ins.Core = index);
        }

        private void SkipFrameChanged(bool value)
        {
            SettingManager.Ins.SkipFrame = value;
        }

        private void OnSettingChanged(object sender, PropertyChangedEventArgs args)
        { //双向数据绑定
            if (args.PropertyName == "VrRuntimeId")
            {
                vrMode.SetValue(SettingManager.Ins.VrRuntime);
            }
            else if (args.PropertyName == "VSyncId")
            {
                vSync.SetValue(SettingManager.Ins.VSync);
                // Unlike the other branches, the row's visibility change is posted through
                // Misc.RunInMainThread.
                Misc.RunInMainThread(() =>
                {
                    framerate.transform.parent.gameObject.SetActive(SettingManager.Ins.VSync == 0);
                });
            }
            else if (args.PropertyName == "FrameRateId")
            {
                framerate.SetValue(SettingManager.Ins.FrameRate.ToString());
            }
            else if (args.PropertyName == "GameSpeedId")
            {
                gameSpeed.SetValue(SettingManager.Ins.GameSpeed);
            }
            else if (args.PropertyName == "VolumeId")
            {
                volume.SetValue(SettingManager.Ins.Volume);
            }
            else if (args.PropertyName == "SameBgPaletteId")
            {
                sameBgPalette.SetValue(SettingManager.Ins.SameBgPalette);
            }
            else if (args.PropertyName == "SameSpPaletteId")
            {
                sameSpPalette.SetValue(SettingManager.Ins.SameSpPalette);
            }
            else if (args.PropertyName == "SpriteToleranceId")
            {
                tolerance.SetValue(SettingManager.Ins.SpriteTolerance.ToString());
            }
            else if (args.PropertyName == "Layer.Auto")
            {
                autoLayering.SetValue(SettingManager.Ins.Layer.Auto);
            }
            else if (args.PropertyName == "ScanDirectionId")
            {
                scanDirection.SetValue(SettingManager.Ins.ScanDirection);
            }
            else if (args.PropertyName == "CoreId")
            {
                cores.SetValue(SettingManager.Ins.Core);
            }else if(args.PropertyName == "MovieModeId")
            {
                movieMode.SetValue((int)SettingManager.Ins.MovieMode);
            }else if(args.PropertyName == "SkyboxId")
            {
                skybox.SetValue(SettingManager.Ins.Skybox + 1);
            }else if(args.PropertyName == "SkipFrameId")
            {
                skipFrame.SetValue(SettingManager.Ins.SkipFrame);
            }
        }

        #region 公共回调
        public void SkyboxChanged(int value)
        {
            // Option 0 stores -1 and option 3 stores 2.
            SettingManager.Ins.Skybox = value - 1;
        }

        public void GraphicQualityChanged(int value)
        {
            SettingManager.Ins.GraphicQuality = value;
        }
        public void FrameRateChanged(string value)
        {
            int v;
            // Text that does not parse leaves the frame rate unchanged.
            if (int.TryParse(value, out v))
            {
                SettingManager.Ins.FrameRate = v;
            }
        }

        public void VSyncChanged(int value)
        {
            SettingManager.Ins.VSync = value;
        }
        public void SoundSliderChanged(float value)
        {
            SettingManager.Ins.Volume = value;
        }
        public void SpeedSliderChanged(float value)
        {
            SettingManager.Ins.GameSpeed = value;
        }
        public void VRDropdownChanged(int value)
        {
            SettingManager.Ins.VrRuntime = value;
        }
        public void SameBgPaletteChanged(bool value)
        {
            SettingManager.Ins.SameBgPalette = value;
        }
        public void SameSpPaletteChanged(bool value)
        {
            SettingManager.Ins.SameSpPalette = value;
        }
        public void ToleranceChanged(string value)
        {
            int v;
            if (int.TryParse(value, out v))
            {
                // A negative entry is stored as its magnitude, so -3 becomes 3.
                SettingManager.Ins.SpriteTolerance = Mathf.Abs(v);
            }
        }
        public void AutoLayeringChanged(bool value)
        {
            SettingManager.Ins.Layer.Auto = value;
        }
        public void ScanDirectionChanged(int value)
        {
            SettingManager.Ins.ScanDirection = value;
        }
        public void MovieModeChanged(int value)
        {
            // The dropdown index is cast straight to MovieModeT, so the option order must match
            // the enum order.
            SettingManager.Ins.MovieMode = (SettingManager.MovieModeT)value;
        }
        #endregion
    }
}
