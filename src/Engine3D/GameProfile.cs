/*
 * Defines the protobuf contract for a saved game profile and moves global state in and out of it.
 * Before writing, it fills its lists and setting field from PatternManager, ScriptManager and
 * SettingManager.Ins, and it empties them afterwards. When loading, the Type and Ver setters check
 * the header. AfterDeser then merges the loaded settings with values kept from the live
 * SettingManager, runs each pattern's AfterDeser, sorts the scripts and empties the lists.
 */
using ProtoBuf;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using DalvaRen.Utils;
using DalvaRen;
using System;
using System.Text.RegularExpressions;

namespace DalvaRen.Engine3D{
    [ProtoContract]
    public class GameProfile
    {
        public bool IsV2Format { get; set; }

        /// <summary>
        /// Defaults to 3dn so a new profile passes its own setter check; loading a file whose field
        /// 1 holds anything else throws.
        /// </summary>
        private string type = "3dn";
        [ProtoMember(1)]
        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                if (!value.Equals("3dn"))
                {
                    throw new Exception("This file is not a 3dn file");
                }
                type = value;
            }
        }
        private string ver = "3";
        // Format version
        [ProtoMember(2)]
        public string Ver
        {
            get
            {
                return ver;
            }
            set
            {
                // Remove illegal characters
                ver = Regex.Replace(value, "[^$0-9.]", "");
                // Only digits, dots and the dollar sign survive the cleanup. So "v2" becomes "2"
                // and sets IsV2Format, while "2.0" leaves it false; "1" is stored first and then
                // rejected.
                IsV2Format = ver.Equals("2");
                if (ver.Equals("1"))
                {
                    throw new Exception("3dn format version " + Regex.Replace(value, "[^$0-9.]", "") + "  is not supported");
                }
            }
        }
        // Index
        [ProtoMember(3, OverwriteList = true)]
        public List<Script> scripts = new List<Script>();
        // Pattern
        [ProtoMember(4, AsReference = true, OverwriteList = true)]
        public List<Pattern> patterns = new List<Pattern>();
        // Temp Pattern
        [ProtoMember(5, AsReference = true, OverwriteList = true)]
        public List<Pattern> tempPatterns = new List<Pattern>();
        // AdvSetting.
        [ProtoMember(6)]
        private SettingManager setting;
        // Game ID
        [ProtoMember(7)]
        public string Id { get; private set; } = string.Empty;

        // Game name
        [ProtoMember(8)]
        public string Title { get; set; }
        // 制作者
        [ProtoMember(9)]
        public string Maker { get; set; }
        // 文案开发
        [ProtoMember(10)]
        public string GameDev { get; set; }
        // 描述
        [ProtoMember(11)]
        public string Des { get; set; }

        //清除配置数据
        public void Reset()
        {
            Id = string.Empty;
        }

        public void RenewId()
        {
            Id = IdGenerator.CreateID(IdLength);
        }

        private const int IdLength = 12;

        [ProtoBeforeSerialization]
        private void BeforeSer()
        {
            // A profile without an ID gets a fresh 12-character one here, and an empty title,
            // though not a null one, becomes the ROM file name.
            if (Id == string.Empty)
            {
                RenewId();
            }
            if (Title == string.Empty)
            {
                Title = Path.GetFileName(Info.RomName);
            }
            setting = SettingManager.Ins;
            // The lists are filled only just before writing; AddRange appends, so they must start
            // empty, which AfterSer ensures after each save.
            patterns.AddRange(PatternManager.patterns);
            tempPatterns.AddRange(PatternManager.tempPatterns);
            scripts.AddRange(ScriptManager.Ins.Scripts);
        }

        [ProtoAfterSerialization]
        private void AfterSer()
        {
            // Emptying the lists and dropping setting keeps manager data out of the profile
            // between saves and stops a second save from writing every entry twice.
            patterns.Clear();
            tempPatterns.Clear();
            scripts.Clear();
            setting = null;
        }

        [ProtoBeforeDeserialization]
        private void BeforeDeser()
        {
            // Clearing setting first makes the deserializer build a new SettingManager for field 6
            // instead of merging into one left on this object.
            setting = null;
        }

        [ProtoAfterDeserialization]
        private void AfterDeser()
        {
            //Record some properties that should not be replaced
            setting.Light.Intensity = SettingManager.Ins.Light.Intensity;
            // These live values overwrite the loaded ones before the merge, so display, audio,
            // control and similar device preferences stay unchanged when a profile loads.
            setting.RenderMode = SettingManager.Ins.RenderMode;
            setting.VrRuntime = SettingManager.Ins.VrRuntime;
            setting.Skybox = SettingManager.Ins.Skybox;
            setting.Core = SettingManager.Ins.Core;
            setting.GameSpeed = SettingManager.Ins.GameSpeed;
            setting.Shadow = SettingManager.Ins.Shadow;
            setting.Volume = SettingManager.Ins.Volume;
            setting.MovieMode = SettingManager.Ins.MovieMode;
            setting.FrameRate = SettingManager.Ins.FrameRate;
            setting.VSync = SettingManager.Ins.VSync;
            setting.ControlMethod = SettingManager.Ins.ControlMethod;
            setting.SceneRatio = SettingManager.Ins.SceneRatio;
            setting.EmulatedMenuButton = SettingManager.Ins.EmulatedMenuButton;
            setting.RenderMethod = SettingManager.Ins.RenderMethod;
            setting.ResScaleIndex = SettingManager.Ins.ResScaleIndex;
            setting.SkipFrame = SettingManager.Ins.SkipFrame;
            setting.BGMusic = SettingManager.Ins.BGMusic;
            setting.AntiAlias = SettingManager.Ins.AntiAlias;
            setting.Mirroring = SettingManager.Ins.Mirroring;
            setting.AutoTVMode = SettingManager.Ins.AutoTVMode;
            setting.TVBox = SettingManager.Ins.TVBox;
            setting.SortOption=SettingManager.Ins.SortOption;
            setting.CustomBgColor=SettingManager.Ins.CustomBgColor;
            // The background colour flag is switched on regardless of both the file and the
            // current setting.
            setting.BgColor = true;
            // Must run after the overrides above; the merged object and the live
            // SettingManager.Ins both go to ProtobufHelper.DeepCopy.
            ProtobufHelper.DeepCopy(setting, SettingManager.Ins);
            setting = null;
            // Temporary patterns join the main list so the count and the AfterDeser loop cover
            // both; for example, 5 patterns and 2 temporary ones give totalPattern3DCount 7.
            patterns.AddRange(tempPatterns);
            PatternManager.totalPattern3DCount = patterns.Count;
            foreach (var pattern in patterns)
            {
                pattern.AfterDeser();
            }
            ScriptManager.Ins.Sort();
            patterns.Clear();
            tempPatterns.Clear();
            scripts.Clear();
        }
    }
}
