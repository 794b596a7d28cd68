/*
 * Runs the emulator as a singleton that owns the list of emulation cores, picks the active one
 * from settings, and drives it on its own thread. A multimedia timer, or a call to Tick, sets an
 * AutoResetEvent. Each time the thread wakes, it turns elapsed stopwatch time into a count of
 * frames due, then calls ProcessOne until the frames run catch up and no command is pending. Other
 * code posts work through SetCmd into a single command slot, and the emulation thread consumes it
 * there. Those commands load ROMs, profiles, states and movies, switch core or render mode, pause,
 * reset or quit. A save state starts with a core-name header, and that header decides how the rest
 * of the file is read.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System;
using System.IO;
using System.Linq;
using ProtoBuf.Meta;
using DalvaRen.Utils;
using DalvaRen.Engine3D;
using DalvaRen.DefaultCore;
using System.Threading;
using DalvaRen.UI;
using UnityEngine;
using System.ComponentModel;
using System.Timers;
using MultimediaTimer = System.Timers.MultimediaTimer;
using Debug = UnityEngine.Debug;

namespace DalvaRen
{
    public class Engine
    {
        /// <summary>
        /// Replaces Ins with a new engine. The constructor has already started the emulation thread
        /// and the timer, so emulation is live as soon as this returns.
        /// </summary>
        public static Engine Init()
        {
            Ins = new Engine();
            return Ins;
        }
        /// <summary>
        /// Sets how far the count of frames due may run ahead of the frames actually run. Beyond
        /// this, due frames are dropped rather than caught up (see IncRefCounter).
        /// </summary>
        private const int MaxFrame = 5;
        /// <summary>
        /// Prefixed to the core name in a save header. It marks the protobuf layout (format 2),
        /// where a bare core name marks format 1 (see DetectCore).
        /// </summary>
        private const string CorePrefix = "__";
        /// <summary>
        /// Number of frames that one FastForward command runs at the faster speed.
        /// </summary>
        private const int MaxFastForward = 30;
        public event Action onStart;
        public event Action onEnd;
        public event Action onResume = delegate { };
        public event Action onLoad;
        public event Action onSave = delegate { };
        public bool Is2d { get { return currentGame != null ? currentGame.Is2D : false; } }
        /// <summary>
        /// Wakes the emulation thread. It is set by TickTimer and Tick, and waited on in Process.
        /// </summary>
        public AutoResetEvent signal { get; private set; }
        private List<ICore> cores;
        private ICore originCore;
        public ICore core;
        public static Engine Ins { get; private set; }
        public Game currentGame;
        public Game prevGame;
        public SaveConfig currentSave;
        public volatile bool quitting = false;
        public int CoreFrameCounter {
            get
            {
                return core.FrameCounter;
            }
        }

        /// <summary>
        /// frameCounter counts frames actually run. refFrameCounter counts frames due by the clock.
        /// The emulation loop runs frames while the first is below the second.
        /// </summary>
        public volatile int frameCounter = 0;
        public volatile int refFrameCounter = 0;
        public volatile bool IsLoading = false;
        private object frameLocker = new object();

        /// <summary>
        /// A single pending command. A newer SetCmd overwrites one not yet taken by ProcessOne.
        /// </summary>
        private volatile CMD cmd = CMD.None;
        private string param = string.Empty;
        const string PauseParam = "P";

        private int vsync = 0;
        private float currentTime = 0f;
        /// <summary>
        /// Seconds per emulated frame at the current speed.
        /// </summary>
        private float interval = 0f;
        private float speed = 0f;
        /// <summary>
        /// One timer period in seconds, subtracted from the next deadline so a tick landing just
        /// before it still counts.
        /// </summary>
        private float delta = 0f;
        /// <summary>
        /// Frames left to run at fast-forward speed. Zero means normal speed.
        /// </summary>
        private int fastForward = 0;
        private TVInfo regionInfo { get { return SettingManager.Ins.TVData; } }
        public int currentInput = 0;
        public STATE state { get; private set; }
        public float Progress { get { return PatternManager.Progress; } }
        public bool IsRunning { get { return state == STATE.Running; } }
        public bool IsPaused { get { return state == STATE.Pause; } }
        public bool IsStopped { get { return state == STATE.Stop; } }
        /// <summary>
        /// Timer period in milliseconds. It is used both for the multimedia timer and for delta.
        /// </summary>
        uint period = 1;

        public Stopwatch stopwatch;
        private MultimediaTimer timer;
        private SaveStateWrapper saveWrapper = new SaveStateWrapper();
        /// <summary>
        /// Seconds since the engine was built. It is the clock for all frame timing.
        /// </summary>
        public float time { get { return (float)stopwatch.Elapsed.TotalSeconds; } }

        private float defFre { get { return regionInfo.Fps; } }
        private float defInterval { get { return 1.0f / defFre; } }

        /// <summary>
        /// refClock is the ideal start time of the current frame. nextClock is the time at which
        /// the next frame becomes due.
        /// </summary>
        float refClock;
        float nextClock;

        public string RomPath
        {
            get { return Info.RomPath; }
            set { Info.RomPath = value; }
        }
        
        public string RomName
        {
            get { return Info.RomName; }
            set { Info.RomName = value; }
        }

        /// <summary>
        /// Maps a setting step to a multiplier. Steps at or above zero give value/4+1, so 0→1 and
        /// 4→2. Negative steps give 1/|value/4−1|, so −4→0.5.
        /// </summary>
        public float Speed
        {
            get { return speed; }
            set 
            {
                float multiplier;
                if (value >= 0f)
                    multiplier = (value/4) + 1;
                else
                    multiplier = 1f / Math.Abs((value/4) - 1);
                   
                // speed starts at 0 and a multiplier is never 0. So the first assignment always
                // recomputes timing and calls core.SetSpeed.
                if (multiplier != speed)
                {
                    speed = multiplier;
                    ResetFrameTiming();
                    core.SetSpeed(speed);
                }
            }
        }

        /// <summary>
        /// Example: 60 fps at speed 1 gives an interval of about 0.0167 s; at speed 2 it gives
        /// about 0.0083 s. With period 1, delta is 0.001 s.
        /// </summary>
        void ResetFrameTiming()
        {
            interval = 1.0f / (defFre * speed);
            delta = (float)period / 1000.0f;
        }

        /// <summary>
        /// Called by the multimedia timer. It only wakes the emulation thread, which decides from
        /// time itself whether a frame is due.
        /// </summary>
        public void TickTimer()
        {
            signal.Set();
        }

        /// <summary>
        /// Wakes the emulation thread the same way as TickTimer. It is for callers that drive the
        /// loop themselves.
        /// </summary>
        public void Tick()
        {
            Interlocked.Exchange(ref currentTime, time);
            Interlocked.Exchange(ref vsync, 1);
            signal.Set();
        }

        public event Action onReset = delegate { };
        public event Action onEndFrame = delegate { };
        public event Action onStartFrame = delegate { };
        public event Action onPause = delegate { };
        public VideoInfo info;
        public Thread thread;

        /// <summary>
        /// Order matters here. A core is chosen before Speed is set, because the setter calls
        /// core.SetSpeed. Speed and the stopwatch are set before ResetClock, which reads both
        /// interval and time.
        /// </summary>
        Engine()
        {
            info = default(VideoInfo);
            cores = new List<ICore>();
            // The list is built with the single built-in core. originCore keeps it as the fallback
            // for save states whose header names no known core.
            var builtInCores = new List<ICore>() { (originCore = new DalvaRen.DefaultCore.Core()) };
            cores.AddRange(builtInCores);

            foreach (var s in new List<ICore>(cores))
            {
                s.Init();
                s.SetRenderVideoCallback(Engine3D.Engine3D.RenderVideoCallback);
                s.SetInputStateCallback(Gamepads.Ins.GetInput);
                s.SetMousePosCallback(Gamepads.Ins.Zapper.GetMousePos);
                s.SetInputType(SettingManager.Ins.GetInputType(0), SettingManager.Ins.GetInputType(1));
            }
            // Wraps a stored core index into range, so an out-of-range setting picks a valid core
            // instead of throwing.
            SettingManager.Ins.Core = SettingManager.Ins.Core % cores.Count;
            core = cores[SettingManager.Ins.Core];

            core.GetVideoInfo(ref info);
            state = STATE.Stop;
            
            frameCounter = refFrameCounter = 0;
            cmd = CMD.None;
            Speed = SettingManager.Ins.GameSpeed;
            fastForward = 0;

            SettingManager.Ins.PropertyChanged += OnSettingChanged;
            stopwatch = new Stopwatch();
            stopwatch.Start();
            ResetClock();

            // Created signalled, so the thread's first WaitOne returns at once and processes any
            // pending command.
            signal = new AutoResetEvent(true);
            thread = new Thread(new ThreadStart(Process));
            thread.Start();

            // If the timer cannot be created, the engine keeps running with timer null. Frames
            // then advance only when something calls Tick or TickTimer.
            try
            {
                timer = new MultimediaTimer(period);
                timer.Elapsed = TickTimer;
                timer.Start();
            }
            catch (Exception)
            {
                timer = null;
                Debug.Log("Fail to initialize the multimedia timer");
            }
        }

        /// <summary>
        /// Speed, input type and TV mode are applied at once. Core, render mode and movie changes
        /// are posted from the main thread as commands, so the emulation thread carries them out
        /// between frames.
        /// </summary>
        void OnSettingChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "GameSpeedId")
            {
                Speed = SettingManager.Ins.GameSpeed;
                return;
            }
            if (args.PropertyName == "CoreId")
            {
                Misc.RunInMainThread(
                    delegate()
                    {
                        SetCmd(CMD.ChangeCore, SettingManager.Ins.Core.ToString());
                    }
                );
                return;
            }
            if (args.PropertyName == "RenderModeId")
            {
                Misc.RunInMainThread(
                    delegate()
                    {
                        SetCmd(CMD.ChangeRenderMode);
                    }
                );
                return;
            }
            if (args.PropertyName == "MovieModeId")
            {
                // Starting a recording resets the game with the "P" parameter, so the game stays
                // paused after the reset.
                if (SettingManager.Ins.MovieMode == SettingManager.MovieModeT.RECORDING)
                {
                    Misc.RunInMainThread(
                        delegate()
                        {
                            SetCmd(CMD.Reset, PauseParam);
                        }
                    );
                }
                return;
            }
            if (args.PropertyName == "InputTypeId")
            {
                core.SetInputType(SettingManager.Ins.GetInputType(0), SettingManager.Ins.GetInputType(1));
                return;
            }
            if (args.PropertyName == "TVModeId")
            {
                core.SetTVMode(SettingManager.Ins.TVMode);
                // The TV mode sets the region's frame rate, so interval must be recomputed.
                ResetFrameTiming();
            }
        }

        public int ReadAudioData(float[] data, bool stereo = false)
        {
            return core.ReadAudioData(data, stereo);
        }

        /// <summary>
        /// Moves both clocks forward by one frame. refFrameCounter stops at frameCounter+5.
        /// Example: if the thread wakes after 10 intervals with frameCounter at 100,
        /// refFrameCounter reaches only 105 and the other five frames are skipped.
        /// </summary>
        void IncRefCounter()
        {
            refClock += interval;
            nextClock += interval;
            if (refFrameCounter < frameCounter + MaxFrame)
                refFrameCounter++;
        }

        /// <summary>
        /// Re-bases timing on the current time with no backlog of due frames. This stops a pause or
        /// a load from being caught up as a burst of frames.
        /// </summary>
        void ResetClock()
        {
            refClock = time;
            nextClock = refClock + interval - delta;
            refFrameCounter = frameCounter;
        }

        /// <summary>
        /// Stops the timer and waits briefly for any tick already in flight. It then stops
        /// emulation and sets quitting, which ends the Process loop.
        /// </summary>
        public void Quit()
        {
            if (timer != null)
            {
                timer.Stop();
                Thread.Sleep(20);
            }
            Stop();
            quitting = true;
        }

        /// <summary>
        /// Drops the time spent away by re-basing the clock, so no frames pile up as due.
        /// </summary>
        public void Resume()
        {
            if (stopwatch != null)
            {
                ResetClock();
            }
        }

        public void SetCmd(CMD newCMD, string newParam = null)
        {
            cmd = newCMD;
            param = newParam;
        }

        /// <summary>
        /// Core display names, in the same order as the indexes used by SetCore and the Core
        /// setting.
        /// </summary>
        public IEnumerable<string> GetCores()
        {
            return from c in cores select c.Name;
        }

        /// <summary>
        /// The index is wrapped modulo the core count. Choosing the core already active does
        /// nothing. Otherwise the current game is stopped before the switch, and the input types
        /// are applied again to the new core.
        /// </summary>
        public void SetCore(int index)
        {
            index %= cores.Count;
            if (core == cores[index])
                return;

            Stop();

            core = cores[index];
            core.SetInputType(SettingManager.Ins.GetInputType(0), SettingManager.Ins.GetInputType(1));
        }

        public void RenderTask(float endTime)
        {
            
                Engine3D.Engine3D.Process(endTime);
            
        }

        /// <summary>
        /// A one-pass version of the loop that runs on the caller's thread without waiting on
        /// signal. Gamepads are polled only when not running or when a frame is due, so a pending
        /// command alone does not poll input while running.
        /// </summary>
        void SingleProcess()
        {
            UpdateFrameCounter();
            while (!quitting && (frameCounter < refFrameCounter || cmd != CMD.None))
            {

                if ((!IsRunning) || (frameCounter < refFrameCounter))
                    Gamepads.Ins.Process();

                ProcessOne();
            }
            return;
        }

         /// <summary>
         /// Body of the emulation thread. It sleeps until signalled, then runs due frames and
         /// pending commands, refreshing the due count after each so a long frame can pull in more
         /// work.
         /// </summary>
         void Process()
        {
            while (!quitting)
            {
                signal.WaitOne();
                UpdateFrameCounter();
                while (!quitting && (frameCounter < refFrameCounter || cmd != CMD.None))
                {
                    Gamepads.Ins.Process();
                    ProcessOne();
                    UpdateFrameCounter();
                }
            }
            Debug.Log("Emulation thread exits");
            // Once the loop ends, the application is asked to quit on the main thread.
            Misc.RunInMainThread(
                delegate ()
                {
                    UnityEngine.Application.Quit();
                });
        }

        /// <summary>
        /// Counts frames due only while running. While paused or stopped, the due count changes
        /// only through ResetClock or IncreaseFrame.
        /// </summary>
        void UpdateFrameCounter()
         {
            while (IsRunning && time >= nextClock)
                IncRefCounter();
        }

        /// <summary>
        /// Returns at once while IsLoading is set, which keeps frames and commands out during a
        /// load.
        /// </summary>
        public void ProcessOne()
        {
            if (IsLoading) return;
            
            // The command is cleared before dispatch. A command posted while the handler runs
            // therefore stays pending for the next pass.
            CMD oldCmd = cmd;
            cmd = CMD.None;
            switch (oldCmd)
            {
                case CMD.None: RunFrame(); break;
                case CMD.RollBack: Rollback(HistoryManager.Ins.Rollback); break;
                // A new FastForward while one is already running does not extend it.
                case CMD.FastForward:
                    if (fastForward == 0)
                        fastForward = MaxFastForward;
                    break;
                case CMD.Play: Play(); break;
                case CMD.Pause: Pause(); break;
                case CMD.Reset: Reset(); break;
                case CMD.Stop: Stop(true); break;
                case CMD.LoadRom: LoadRom(); break;
                case CMD.LoadState: LoadState(param); break;
                case CMD.SaveState: SaveState(param); break;
                case CMD.QuickLoad: QuickLoad(); break;
                case CMD.QuickSave: QuickSave(); break;
                case CMD.Save3dn: Save3DData(); break;
                case CMD.Quit: Quit(); break;
                case CMD.LoadGameProfile: LoadGameProfile(); break;
                case CMD.LoadStateProfile: LoadStateProfile(); break;
                case CMD.SaveStateProfile: SaveStateProfile(); break;
                case CMD.ChangeRenderMode:ChangeRenderMode();break;
                case CMD.ChangeCore:ChangeCore();break;
                case CMD.Rollback:Rollback(HistoryManager.Ins.RollbackTo);break;
                case CMD.LoadMovie:LoadMovie();break;
                case CMD.UnLoadMovie:UnLoadMovie();break;
            }
        }
        
        /// <summary>
        /// Adds frames due directly. RunFrame checks only for Stop, so this advances emulation even
        /// while paused.
        /// </summary>
        public void IncreaseFrame(int count)
        {
            refFrameCounter += count;
        }
        
        /// <summary>
        /// Runs one frame unless stopped. It picks the speed, raises onStartFrame, feeds the
        /// combined input to the core, and raises onEndFrame.
        /// </summary>
        public void RunFrame()
        {
            if (IsStopped)
                return;
            try
            {
                // Speed=2 maps to a multiplier of 2/4+1=1.5.
                if (fastForward > 0)
                {
                    Speed = 2;
                    fastForward--;
                }
                else
                    Speed = SettingManager.Ins.GameSpeed;
                frameCounter++;
                onStartFrame();
                // Player 1's pad fills the low byte and player 2's pad fills bits 8–15, both ORed
                // with movie input for the core's frame. Example: pad 0 = 0x01 and pad 1 = 0x02
                // give 0x0201.
                currentInput = Movie.Ins.GetInputs(core.FrameCounter) | (Gamepads.Ins.GetInput(0) | (Gamepads.Ins.GetInput(1) << 8));
                core.RunFrame(currentInput);
                onEndFrame();
            }
            catch (Exception e)
            {
                Stop();
                Debug.Log(e);
            }
        }

        void ChangeCore()
        {
            SetCore(int.Parse(param));
        }

        void Rollback(Func<int, byte[]> restore)
        {
            // Param holds, as text, the snapshots to go back (RollBack) or the history index, 0 = oldest
            // (Rollback). int.Parse throws if it is not a number.
            var index = int.Parse(param);
            // The restore delegate is HistoryManager.Rollback for RollBack and RollbackTo for
            // Rollback. If it returns null, nothing is loaded, but Play still resumes a paused
            // game.
            var data = restore(index);
            if (data != null)
            {
                string romName;
                core.LoadState(data, out romName, 0);
            }
            Play();
        }

        /// <summary>
        /// Loads the movie named by param. While recording, the game is reset so the movie starts
        /// from power-on. Both movie paths leave emulation paused.
        /// </summary>
        void LoadMovie()
        {
            Movie.Ins.Load(param);
            if (Movie.Ins.IsRecording)
            {
                Reset();
            }
            Pause();
        }

        void UnLoadMovie()
        {
            Movie.Ins.Clear();
            if (Movie.Ins.IsRecording)
            {
                Reset();
            }
            Pause();
        }

        /// <summary>
        /// Does nothing until 3D patterns are ready. IsLoading holds off frames while the mode
        /// changes, and ResetClock drops the time the change took.
        /// </summary>
        void ChangeRenderMode()
        {
            if (PatternManager.readyPattern3DCount > 0)
            {
                IsLoading = true;
                PatternManager.ChangeRenderMode();
                WaitLoading();
                ResetClock();
                IsLoading = false;
            }
        }

        /// <summary>
        /// Commands taken by ProcessOne. Rollback and RollBack are separate values: Rollback
        /// restores a history index through RollbackTo, and RollBack goes back a number of steps
        /// through Rollback.
        /// </summary>
        public enum CMD
        {
            None = 0,
            Play,
            Pause,
            Reset,
            LoadRom,
            LoadState,
            SaveState,
            QuickLoad,
            QuickSave,
            Save3dn,
            Quit,
            LoadGameProfile,
            LoadStateProfile,
            SaveStateProfile,
            ChangeRenderMode,
            ChangeCore,
            Rollback,
            LoadMovie,
            UnLoadMovie,
            Stop,
            RollBack,
            FastForward
        }
        /// <summary>
        /// Stop is 0, so a new engine starts stopped.
        /// </summary>
        public enum STATE
        {
            Stop = 0,
            Running,
            Pause
        }

        /// <summary>
        /// Only a running game can be paused.
        /// </summary>
        void Pause()
        {
            if (IsRunning)
            {
                state = STATE.Pause;
                onPause();
            }
        }

        /// <summary>
        /// Only a paused game is resumed. The clock is re-based first, so the paused time is not
        /// run as backlog.
        /// </summary>
        void Play()
        {
            if (IsPaused)
            {
                ResetClock();
                state = STATE.Running;
                onResume();
            }
        }

        /// <summary>
        /// Does nothing when stopped. That is why the load paths set state to Pause before calling
        /// it. The game stays paused only when param is "P"; any other param runs it.
        /// </summary>
        void Reset()
        {
            if (IsStopped) return;
            
            core.Reset();
            ResetClock();
            if (PauseParam.Equals(param))
                state = STATE.Pause;
            else
                state = STATE.Running;

            onReset();
        }

        /// <summary>
        /// Only CMD.Stop passes permanent=true. In profile mode, that also forgets the current
        /// game.
        /// </summary>
        public void Stop(bool permanent = false)
        {
            if (state != STATE.Stop)
            {
                if (SettingManager.IsProfileMode && permanent)
                {
                    currentGame = null;
                }
                state = STATE.Stop;
                core.CloseRom();
                onEnd();
            }
        }
        /// <summary>
        /// For .zip and .7z files, only the first archive entry is decompressed and RomName takes
        /// an .nes extension. The extension test is case-sensitive, so ".ZIP" is read as a plain
        /// ROM file. Any failure throws to the caller.
        /// </summary>
        public void LoadRom(string _romPath)
        {
            byte[] data = null;
            RomPath = _romPath;
            string ext = Path.GetExtension(RomPath);
            if (ext == ".zip")
            {
                RomName = Path.ChangeExtension(Path.GetFileName(RomPath), "nes");
                if (lzip.getFileInfo(RomPath, null) < 0)
                    throw new Exception("Corrupted zip file");
                if (lzip.entry2Buffer(RomPath, lzip.ninfo[0], ref data, null, null) < 0)
                    throw new Exception("Uncompression is not successful");
            }
            else if (ext == ".7z")
            {
                RomName = Path.ChangeExtension(Path.GetFileName(RomPath), "nes");
                if (lzma.get7zInfo(RomPath, null) < 0)
                    throw new Exception("Corrupted zip file");
                data = lzma.decode2Buffer(RomPath, lzma.ninfo[0], null);
                if (data == null)
                    throw new Exception("Uncompression is not successful");
            }
            else
            {
                RomName = Path.GetFileName(RomPath);
                data = File.ReadAllBytes(RomPath);
            }

            TVType type = TVType.NTSC;
            if (!core.LoadRom(data, RomName, out type))
                throw new Exception("Invalid rom file.");
            // With automatic TV mode on, the region the core reports for the ROM replaces the user
            // setting.
            if (SettingManager.Ins.AutoTVMode)
            {
                SettingManager.Ins.TVMode = type;
            }

            // The TV mode is applied and timing recomputed, because the region sets the frame
            // rate.
            core.SetTVMode(SettingManager.Ins.TVMode);
            ResetFrameTiming();
        }

        void Save3DData()
        {
            if (state != STATE.Stop)
            {
                Engine3D.Engine3D.Save3DN();
            }
        }

        /// <summary>
        /// Blocks the emulation thread, polling every 100 ms, until pattern loading reports full
        /// progress. It then clears cmd, so any command posted during the load is dropped.
        /// </summary>
        void WaitLoading()
        {
            while (PatternManager.Progress < 1f)
                Thread.Sleep(100);
            GCCollect();
            cmd = CMD.None;
        }

        /// <summary>
        /// Requests a blocking, compacting collection. In Optimized mode the runtime may decide a
        /// collection is not worth doing.
        /// </summary>
        public static void GCCollect()
        {
            System.GC.Collect(10, GCCollectionMode.Optimized, true, true);
        }

        /// <summary>
        /// Loads the game whose profile id is in param, keeping the previous game in prevGame. On
        /// any failure it shows the error, forgets the game and stops.
        /// </summary>
        void LoadGameProfile()
        {
            try
            {
                prevGame = currentGame;
                currentGame = GameDB.Ins[param];
                Stop();
                IsLoading = true;
                LoadRom(currentGame.romPath);
                onStart();
                // Pause is set so the following Reset, which ignores a stopped engine, resets and
                // starts the game.
                state = STATE.Pause;
                WaitLoading();
                Reset();
                IsLoading = false;
            }
            catch (Exception e)
            {
                NotificationManager.Show(e.Message, NotificationManager.MsgType.Error);
                Debug.Log(e.Message);
                IsLoading = false;
                currentGame = null;
                Stop();
            }
        }

        /// <summary>
        /// param is a save-state id. The save names its game, and a missing game profile aborts the
        /// load with an error.
        /// </summary>
        void LoadStateProfile()
        {
            try
            {
                IsLoading = true;
                prevGame = currentGame;
                currentSave = SaveStateDB.Ins[param];
                currentGame = GameDB.Ins[currentSave.gameId];
                if (currentGame == null)
                {
                    throw new Exception("The game profile doesn't exist anymore.");
                }
                Stop();
                LoadState(File.ReadAllBytes(currentSave.path));
                onLoad();
                WaitLoading();
                // Pause is set first because Play resumes only from Pause. Play then re-bases the
                // clock and starts running.
                state = STATE.Pause;
                Play();
                IsLoading = false;
            }
            catch (Exception e)
            {
                NotificationManager.Show(e.Message, NotificationManager.MsgType.Error);
                Debug.Log(e.Message);
                currentGame = null;
                currentSave = null;
                Stop();
                IsLoading = false;
            }
        }

        /// <summary>
        /// Overwrites the file of the save-state profile last loaded through LoadStateProfile.
        /// </summary>
        void SaveStateProfile()
        {
            SaveState(currentSave.path);
        }

        /// <summary>
        /// param is a ROM path. After loading, Reset runs the game, because the path is not "P".
        /// </summary>
        public void LoadRom()
        {
            try
            {
                IsLoading = true;
                Stop();
                LoadRom(param);
                onStart();
                WaitLoading();
                state = STATE.Pause;
                Reset();
                IsLoading = false;
            }
            catch (Exception e)
            {
                NotificationManager.Show(e.Message, NotificationManager.MsgType.Error);
                Debug.Log(e);
                IsLoading = false;
                Stop();
            }
        }

        /// <summary>
        /// Does nothing when stopped. Quick saves always use the same file, so each one overwrites
        /// the last.
        /// </summary>
        public void QuickSave()
        {
            if (state != STATE.Stop)
            {
                var savePath = Path.Combine(Info.PathQuickSav, "quick.sav");
                SaveState(savePath);
            }
        }

        /// <summary>
        /// A missing quick save is only logged; the running game is left as it is.
        /// </summary>
        public void QuickLoad()
        {
            var loadPath = Path.Combine(Info.PathQuickSav, "quick.sav");

            if (File.Exists(loadPath))
            {
                LoadState(loadPath);
            }
            else
            {
                Debug.Log("quick.sav not found");
            }
        }

        /// <summary>
        /// Writes "__" plus the core name as a length-prefixed string, then the protobuf-serialized
        /// saveWrapper. onSave is raised before anything is written. Afterwards, RomPath is set to
        /// the save's path.
        /// </summary>
        public void SaveState(string path)
        {
            if (state != STATE.Stop)
            {
                onSave();
                using (var fs = File.Create(path))
                {
                    var bw = new BinaryWriter(fs);
                    bw.Write(CorePrefix + core.Name);                    
                    Engine3D.ProtobufHelper.Serializer.Serialize(fs, saveWrapper);
                }
                RomPath = path;
            }
        }

        /// <summary>
        /// Reads the leading string of a save. An exact core name means format 1, and "__"+name
        /// means format 2. index is the offset just past that header.
        /// </summary>
        ICore DetectCore(byte[] buffer, out long index, out int format)
        {
            format = 1;
            string name;
            using (var reader = new BinaryReader(new MemoryStream(buffer)))
            {
                name = reader.ReadString();
                index = reader.BaseStream.Position;
            }

            foreach (var c in cores)
            {
                if (c.Name.Equals(name))
                {
                    format = 1;
                    return c;
                }
                else if (name.Equals(CorePrefix + c.Name))
                {
                    format = 2;
                    return c;
                }
            }
                        
            // With no matching name, the built-in core reads the whole buffer from offset 0 as
            // format 1.
            index = 0;
            return originCore;
        }

        /// <summary>
        /// Loads a save into the matching core. A save from another core is rejected unless it
        /// falls back to the built-in core, in which case the active core and the Core setting
        /// switch to it.
        /// </summary>
        private void LoadState(byte[] buffer)
        {
            string romName = string.Empty;
            long index = 0;
            int format;
            ICore newCore = DetectCore(buffer, out index, out format);
            
            Debug.Log("Save state was created with " + newCore.Name + " core and with format " + format);

            try
            {
                if (core != newCore && newCore != originCore)
                {
                    throw new Exception("Save state used a different core.");
                }

                if (core != newCore)
                {
                    SettingManager.Ins.Core = cores.FindIndex(x => x == newCore);
                }
                core = newCore;

                // Format 1 is three sections read back to back: core state, 3D scripting data, and
                // movie state. Each LoadState returns the bytes it used, and that moves index to
                // the next section.
                if (format == 1)
                { 
                    int size = core.LoadState(buffer, out romName, index);
                    Debug.Log("State is loaded with size " + size);
                    index += size;

                    size = Engine3D.Engine3D.LoadState(buffer, index);
                    Debug.Log("Scripting persistent data is loaded with size " + size);
                    index += size;

                    size = Movie.Ins.LoadState(buffer, index);
                }
                else
                {
                    // Format 2 deserializes everything after the header into saveWrapper. Only
                    // romName is read back here.
                    Engine3D.ProtobufHelper.Serializer.Deserialize(new MemoryStream(buffer, (int)index, buffer.Length - (int)index), saveWrapper, typeof(SaveStateWrapper));
                    romName = saveWrapper.romName;
                }

                // Only in ROM mode, and only when the save names a ROM, does the save's ROM name
                // replace the current one.
                if (SettingManager.IsRomMode)
                {
                    if (!romName.Equals(string.Empty))
                    {
                        RomName = romName;
                    }
                    Debug.Log(romName);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                NotificationManager.Show(e.Message, NotificationManager.MsgType.Error);
                Stop();
                // Rethrown so the caller does not go on to play a game that was not loaded.
                throw;
            }
        }

        /// <summary>
        /// Loads a save from a file. After the scripts finish loading, it starts the game running
        /// with a fresh clock. On failure it shows the error and stays stopped.
        /// </summary>
        public void LoadState(string path)
        {
            try
            {
                IsLoading = true;
                Stop();
                LoadState(File.ReadAllBytes(path));

                onLoad();
                WaitLoading();
                state = STATE.Pause;
                Play();
                IsLoading = false;
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                NotificationManager.Show(e.Message, NotificationManager.MsgType.Error);
                Stop();
                IsLoading = false;
            }
        }
    }
}
