/*
 * Records and replays per-frame pad input as a list of packed ints, one entry per frame. While
 * recording, it stores the engine's current input after each frame through the end-of-frame event.
 * During playback, GetInputs serves the stored values. Load fills the list from an fm2 text file
 * or from the input log inside a bk2 archive. SaveState and LoadState carry the list inside
 * savestates through protobuf. SaveStateWrapper collects core, script, movie and camera data just
 * before serialization and hands it back to each owner right after deserialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using UnityEngine;

namespace DalvaRen {
    public class Movie : MonoBehaviour {
        public static Movie Ins;

        public SettingManager.MovieModeT mode => SettingManager.Ins.MovieMode;
        public bool IsPlayback => mode == SettingManager.MovieModeT.PLAYBACK;
        public bool IsRecording => mode == SettingManager.MovieModeT.RECORDING;

        private int FrameCounter => Engine.Ins.CoreFrameCounter;
        private int CurrentInput => Engine.Ins.currentInput;

        private const char separator = '|';
        /// <summary>
        /// A character other than '.' or ' ' in a pad field counts as a pressed button.
        /// </summary>
        private readonly char[] notPressed = {'.', ' '};

        /// <summary>
        /// Character position j in an 8-character pad field selects the button flag at index j;
        /// bk2Decode uses a different order for the same positions.
        /// </summary>
        private readonly NesButton[] fm2Decode = {
            NesButton.Right,
            NesButton.Left,
            NesButton.Down,
            NesButton.Up,
            NesButton.Start,
            NesButton.Select,
            NesButton.B,
            NesButton.A
        };

        private readonly NesButton[] bk2Decode = {
            NesButton.Up,
            NesButton.Down,
            NesButton.Left,
            NesButton.Right,
            NesButton.Start,
            NesButton.Select,
            NesButton.B,
            NesButton.A
        };

        /// <summary>
        /// Index is the frame number; bits 0–7 hold pad 1, bits 8–15 hold pad 2, and fm2 files add
        /// their command field from bit 16.
        /// </summary>
        private List<int> inputs;

        private void Start() {
            inputs = new List<int>();
            Ins = this;
            // Ins and inputs are only set here, so calls through Movie.Ins, such as those from
            // SaveStateWrapper, need Start to have run.
            Engine.Ins.onEndFrame += OnEndFrame;
        }

        private void OnEndFrame() {
            if (IsRecording) {
                // For example, a counter of 10 when the frame ends stores the input in slot 9.
                AddInput(FrameCounter - 1, CurrentInput);
            }
        }

        /// <summary>
        /// Pads the list with zero entries up to frame, then overwrites that slot; with Count 3 and
        /// frame 5, slots 3–5 are added and slot 5 is set. The list never shrinks here, and a
        /// negative frame throws.
        /// </summary>
        private void AddInput(int frame, int input) {
            for (var i = inputs.Count; i <= frame; i++) {
                inputs.Add(0);
            }

            inputs[frame] = input;
        }

        /// <summary>
        /// Scratch list shared by LoadState and SaveState, cleared at the start of each.
        /// </summary>
        private List<int> temp = new List<int>();

        /// <summary>
        /// index is the byte offset where the list begins; the returned stream position counts
        /// bytes read from that offset, and is 0 for null or empty data.
        /// </summary>
        public int LoadState(byte[] buffer, long index = 0) {
            if (buffer == null || buffer.Length - index <= 0) {
                Debug.Log("Savestate has empty input data");
                return 0;
            }

            using (var stream = new MemoryStream(buffer, (int) index, buffer.Length - (int) index)) {
                temp.Clear();
                Engine3D.ProtobufHelper.Serializer.Deserialize(stream, temp, typeof(List<int>));
                Debug.Log($"Savestate contains {temp.Count} input states");

                // Outside recording or playback the list is read and then dropped; otherwise
                // entries overwrite slots from frame 0, and slots past temp.Count keep their old
                // values.
                if (IsRecording || IsPlayback) {
                    if (temp != null) {
                        for (var i = 0; i < temp.Count; i++) {
                            AddInput(i, temp[i]);
                        }

                        Debug.Log("Load Input Count: " + temp.Count);
                        if (temp.Count < FrameCounter) {
                            Debug.LogWarning("Savestate doesn't have a valid input list");
                        }
                    }
                }

                return (int) stream.Position;
            }
        }

        public byte[] SaveState() {
            if (IsRecording || IsPlayback) {
                temp.Clear();
                using (var stream = new MemoryStream()) {
                    // Only frames before the current counter are saved, so inputs recorded past it
                    // stay out of the savestate.
                    for (int i = 0; i < Mathf.Min(FrameCounter, inputs.Count); i++) {
                        temp.Add(inputs[i]);
                    }

                    Engine3D.ProtobufHelper.Serializer.Serialize(stream, temp);
                    Debug.Log("Save Input Count: " + inputs.Count);
                    return stream.ToArray();
                }
            }

            // LoadState treats this empty array as having no input data.
            return new byte[] { };
        }

        public int GetInputs(int frame) {
            // Past the end of the list, or when not in playback, no buttons are reported.
            if (IsPlayback && frame < inputs.Count) {
                return inputs[frame];
            }

            return 0;
        }

        public bool IsEmpty => inputs.Count == 0;

        public void Load(string path) {
            Clear();
            var info = new FileInfo(path);
            if (info.Exists) {
                // The extension match is exact and case-sensitive; any other file leaves the list
                // empty after Clear.
                if (info.Extension.Equals(".fm2")) {
                    LoadFM2(info);
                }
                else if (info.Extension.Equals(".bk2")) {
                    LoadBK2(info);
                }

                Debug.Log("Load movie " + info.Name + " with " + inputs.Count + " frames.");
            }
        }

        public void Clear() {
            inputs.Clear();
        }

        private void LoadFM2(FileInfo info) {
            using StreamReader sr = info.OpenText();
            string line;
            var frames = 0;
            while ((line = sr.ReadLine()) != null) {
                // Only lines starting with '|' are frames; header lines are skipped.
                if (line.Length <= 0 || line[0] != separator) {
                    continue;
                }

                frames++;

                var button = 0;
                int commandInt;
                // payload[0] is the empty text before the leading '|', payload[1] the command, and
                // payload[2] and payload[3] the two pads; "|0|R.......|........|" yields Right in
                // the low byte.
                string[] payload = line.Split(separator);
                if (!int.TryParse(payload[1], out commandInt)) {
                    commandInt = 0;
                }

                button |= commandInt << 16;
                for (var i = 1; i <= 2; i++) {
                    var p = 0;
                    // A pad field that is not exactly 8 characters adds no buttons.
                    if (payload[i + 1].Length == 8) {
                        string s = payload[i + 1];
                        for (var j = 0; j < s.Length; j++) {
                            if (s[j] != notPressed[0] && s[j] != notPressed[1]) {
                                p |= (int) fm2Decode[j];
                            }
                        }
                    }

                    // i = 1 shifts by 0 and i = 2 shifts by 8.
                    button |= p << (i - 1) * 8;
                }

                inputs.Add(button);
            }
        }

        private void LoadBK2(FileInfo info) {
            var inputlog = new byte[0];
            // Pulls the "Input Log.txt" entry of the archive into inputlog.
            lzip.entry2Buffer(info.FullName, "Input Log.txt", ref inputlog, null, null);

            using StreamReader sr = new StreamReader(new MemoryStream(inputlog));
            string line;
            var frames = 0;
            while ((line = sr.ReadLine()) != null) {
                if (line.Length <= 0 || line[0] != separator) {
                    continue;
                }

                frames++;

                var button = 0;
                // Same field layout as fm2, but payload[1] is not parsed and bk2Decode sets the
                // bit order.
                string[] payload = line.Split(separator);
                for (var i = 1; i <= 2; i++) {
                    var p = 0;
                    if (payload[i + 1].Length == 8) {
                        string s = payload[i + 1];
                        for (var j = 0; j < s.Length; j++) {
                            if (s[j] != notPressed[0] && s[j] != notPressed[1]) {
                                p |= (int) bk2Decode[j];
                            }
                        }
                    }

                    button |= p << (i - 1) * 8;
                }

                inputs.Add(button);
            }
        }
    }

    [ProtoContract]
    public class SaveStateWrapper {
        public ICore Core => Engine.Ins.core;
        public string romName;

        [ProtoMember(1)] private byte[] CoreData;
        [ProtoMember(2)] private float[] ScriptingData;
        [ProtoMember(3)] private byte[] MovieData;
        [ProtoMember(4)] private byte[] CameraData;

        [ProtoBeforeSerialization]
        private void BeforeSer() {
            // Each subsystem is snapshotted at the moment protobuf starts writing.
            CoreData = Core.SaveState();
            ScriptingData = DalvaRen.Engine3D.ScriptManager.Ins.Data;
            MovieData = Movie.Ins.SaveState();
            CameraData = CameraControl.Ins.SaveState();
        }

        [ProtoAfterSerialization]
        [ProtoBeforeDeserialization]
        private void AfterSer() {
            // Runs after writing to release the arrays, and before reading so a member absent from
            // the stream stays null instead of keeping old data.
            CoreData = null;
            ScriptingData = null;
            MovieData = null;
            CameraData = null;
        }

        [ProtoAfterDeserialization]
        private void AfterDeser() {
            // The core is restored first and reports the rom name; a null MovieData makes
            // Movie.LoadState log and return 0.
            Core.LoadState(CoreData, out romName);
            DalvaRen.Engine3D.ScriptManager.Ins.Data = ScriptingData;
            Movie.Ins.LoadState(MovieData);
            CameraControl.Ins.LoadState(CameraData);
        }
    }
}
