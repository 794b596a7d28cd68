/*
 * Acts as the scene-facing front end of the emulator: UI and input call its public methods, and
 * each one becomes a command queued on the engine through SetCmd rather than acting directly.
 * Awake publishes the singleton, hooks the quit request and loads settings. Start then builds the
 * engine and initialises the 3D renderer, video and frame exporter from the engine's info, so
 * engine is usable only after Start. Each Update computes a deadline from the engine's time plus
 * the target time per frame, and OnRenderObject hands that deadline to the engine's render task.
 * While the engine is not yet quitting, a quit request is refused and a Quit command is queued
 * instead.
 */
using System.IO;
using UnityEngine;

namespace DalvaRen
{
    public class Emulator : MonoBehaviour
    {
        public Engine engine;
        public Speaker speaker;
        public Video3D video;
        public LightControl lightControl;

        float endFrame;
        Engine.STATE state;
        public static Emulator Ins { get; private set; }
        public Game CurrentGame { get => engine.currentGame; set => engine.currentGame = value; }
        public SaveConfig CurrentSave { get => engine.currentSave; set => engine.currentSave = value; }
        public bool Pirated { get; set; }
        void Awake()
        {
            Ins = this;
            Application.wantsToQuit += WantsToQuit;
            SettingManager.Ins.Load();
        }
        void Start()
        {
            Zapper.Ins.CheckEnable();
            MouseZapper.Ins.CheckEnable();
            engine = Engine.Init();
            Engine3D.Engine3D.Init(engine.info);
            video.Init(engine.info);
            Engine3D.FrameExporter.Init();
            // When the VR system menu opens under the Oculus runtime, emulation is paused and
            // audio is silenced; closing the menu restores audio but does not resume play.
            OpenVRAgent.Ins.OnStartMenu += () =>
            {
                if(SettingManager.Ins.VrRuntime==(int)VRRuntime.Oculus)
                {
                    engine?.SetCmd(Engine.CMD.Pause);
                    AudioManager.Ins.enabled = false;
                    AudioManager.Ins.MusicFadeOut();
                    AudioManager.Ins.soundPlayer.volume = 0f;
                }
            };
            OpenVRAgent.Ins.OnQuitMenu += () =>
            {
                if(SettingManager.Ins.VrRuntime==(int)VRRuntime.Oculus)
                {
                    AudioManager.Ins.enabled = true;
                    AudioManager.Ins.MusicFadeIn();
                    AudioManager.Ins.soundPlayer.volume = AudioManager.Ins.soundVolume;
                }
            };
        }
        public void Pause()
        {
            engine.SetCmd(Engine.CMD.Pause);
        }
        public void Play()
        {
            engine.SetCmd(Engine.CMD.Play);
        }
        public void Quit()
        {
            engine.SetCmd(Engine.CMD.Quit);
        }
        public void Stop()
        {
            engine.SetCmd(Engine.CMD.Stop);
        }
        public void TogglePlayPause()
        {
            // Toggles only between running and paused; in any other engine state the call does
            // nothing.
            if (engine.IsRunning)
            {
                engine.SetCmd(Engine.CMD.Pause);
            }
            else if (engine.IsPaused)
            {
                engine.SetCmd(Engine.CMD.Play);
            }
        }
        public void Open(string path)
        {
            // Chooses by extension: ".sav" loads a state, anything else (no extension too) is
            // treated as a ROM.
            if (Path.GetExtension(path) == ".sav")
            {
                engine.SetCmd(Engine.CMD.LoadState, path);
            }
            else
            {
                engine.SetCmd(Engine.CMD.LoadRom, path);
            }
        }
        public void Save3DN()
        {
            engine.SetCmd(Engine.CMD.Save3dn);
        }
        public void LoadState(string path)
        {
            engine.SetCmd(Engine.CMD.LoadState, path);
        }
        public void SaveState(string path)
        {
            // Forces the sav extension so that Open later treats the file as a state rather than a
            // ROM; for example "slot1.bin" becomes "slot1.sav".
            path = Path.ChangeExtension(path, "sav");
            engine.SetCmd(Engine.CMD.SaveState, path);
        }
        public void QuickLoad()
        {
            AudioManager.Ins?.FireEvent(SoundEvent.ItemSelect);
            engine.SetCmd(Engine.CMD.QuickLoad, string.Empty);
        }
        public void QuickSave()
        {
            AudioManager.Ins?.FireEvent(SoundEvent.ItemSelect);
            engine.SetCmd(Engine.CMD.QuickSave, string.Empty);
        }
        public void OpenGame(Game game)
        {
            if (game == null)
                return;
            // Stamps the last-played time in Unix seconds before asking the engine to load the
            // profile by its Id.
            game.lastTime = System.DateTimeOffset.Now.ToUnixTimeSeconds();
            engine.SetCmd(Engine.CMD.LoadGameProfile, game.Id);
        }
        public void LoadStateProfile(SaveConfig save)
        {
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
            engine.SetCmd(Engine.CMD.LoadStateProfile, save.Id);
        }
        public void AssignGameGraphic(Texture2D tex)
        { 
            if (CurrentGame != null)
            {
                AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
                CurrentGame.AssignGraphic(tex);
            }
        }
        /// <summary>
        /// Does nothing without a current game; otherwise the save becomes current, is tied to the
        /// game, gets the screenshot and time, and the save database is written before the engine
        /// is asked to store the state.
        /// </summary>
        public void SaveStateProfile(SaveConfig save, Texture2D tex=null)
        {
            if (CurrentGame != null)
            {
                AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
                CurrentSave = save;
                CurrentSave.gameId = CurrentGame.Id;
                CurrentSave.AssignSS(tex);
                CurrentSave.lastTime = System.DateTimeOffset.Now.ToUnixTimeSeconds();
                SaveStateDB.Ins.SaveConfig();
                engine.SetCmd(Engine.CMD.SaveStateProfile);
            }
        }
        /// <summary>
        /// Remembers the engine state at pause, so that on resume play restarts only if it was
        /// running before; a game the user had paused stays paused.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                state = engine.state;
                engine?.SetCmd(Engine.CMD.Pause);
            }
            else if (state == Engine.STATE.Running)
            {
                engine?.SetCmd(Engine.CMD.Play);
            }
        }
        public void Reset()
        {
            engine.SetCmd(Engine.CMD.Reset);
        }
        public void RunFrame(int n)
        {
            engine.IncreaseFrame(n);
        }
        public void FastForward()
        {
            engine?.SetCmd(Engine.CMD.FastForward);
        }
        public void RollBack()
        {
            engine?.SetCmd(Engine.CMD.RollBack, "2");
        }
        void Update()
        {
            // Sets the deadline that the render task in OnRenderObject works against: the engine's
            // current time plus one frame's budget from the settings.
            endFrame = engine.time + SettingManager.Ins.TargetTimePerFrame;
        }

        public void ExportScene()
        {
            AudioManager.Ins.FireEvent(SoundEvent.ItemSelect);
            StartCoroutine(Engine3D.FrameExporter.Export(Info.ExportPath,"scene"));
        }

        void OnRenderObject()
        {
            engine.RenderTask(endFrame);
        }
        /// <summary>
        /// Registered on Application.wantsToQuit, so returning false cancels the quit; settings are
        /// saved only on the call where the engine is already quitting.
        /// </summary>
        static bool WantsToQuit()
        {
            if(!Engine.Ins.quitting)
            {
                Ins.engine.SetCmd(Engine.CMD.Quit, string.Empty);
                return false;
            }
            SettingManager.Ins.Save();
            Debug.Log("Main thread exits");
            return true;
        }
    }
}
