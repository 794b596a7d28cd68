/*
 * Plays interface sound effects and background music through two AudioSources on the same object.
 * Start uses the first source for sounds and the second for music, starts a random track at volume
 * zero and fades it in. Each frame, Update fades the music out while the engine reports it is
 * running, fades it back in when it stops, and starts a new random track when the current one
 * ends. Each volume is its channel field scaled by the master volume setting, and OnSettingChanged
 * pushes setting changes to the players.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using DalvaRen.Utils;

namespace DalvaRen
{
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager Ins;

        public AudioSource soundPlayer;
        public AudioSource musicPlayer;
        bool musicEnable;
        AudioSource[] players;

        public AudioClip[] sounds;
        public AudioClip[] musics;

        public float musicVolume, soundVolume;

        /// <summary>
        /// Whenever background music is turned off in settings this is zero, so fades aim at zero
        /// too.
        /// </summary>
        private float MusicVolume
        {
            get
            {
                if (!SettingManager.Ins.BGMusic)
                    return 0;
                else
                    return musicVolume * SettingManager.Ins.Volume;
            }
        }

        private float SoundVolume => soundVolume * SettingManager.Ins.Volume;

        private void Awake()
        {
            Ins = this;
        }

        // Start is called before the first frame update
        void Start()
        {
            SettingManager.Ins.PropertyChanged += OnSettingChanged;

            // Component order matters: the object needs at least two AudioSources, the first for
            // sounds and the second for music.
            players = GetComponents<AudioSource>();
            soundPlayer = players[0];
            musicPlayer = players[1];

            soundPlayer.volume = SoundVolume;
            // Music starts silent, and the FadeIn started below raises it to MusicVolume.
            musicPlayer.volume = 0;

            // The seed is the current minute, 0 to 59, so the first track varies between launches.
            Random.InitState(System.DateTime.Now.Minute);

            PlayRandom();
            StartCoroutine(FadeIn());
        }

        void OnSettingChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "VolumeId")
            {
                DalvaRen.Utils.Misc.RunInMainThread(
                    () =>
                    {
                        soundPlayer.volume = SoundVolume;
                        // Music volume is reapplied only while music is enabled, so a volume
                        // change does not undo a fade-out in progress.
                        if (musicEnable) musicPlayer.volume = MusicVolume;
                    }
                    );
            }
            else if (args.PropertyName == "BgMusicId")
            {
                DalvaRen.Utils.Misc.RunInMainThread(
                    () =>
                    {
                        musicPlayer.volume = MusicVolume;
                    }
                    );
            }
        }

        /// <summary>
        /// Only one sound plays at a time, because a new sound cuts off one still playing. The
        /// index must be valid for sounds.
        /// </summary>
        public void PlaySound(int index)
        {
            if (soundPlayer == null) return;
            if (soundPlayer.isPlaying) soundPlayer.Stop();
            soundPlayer.clip = sounds[index];
            soundPlayer.PlayDelayed(0.01f);
        }

        int musicIndex = -1;
        /// <summary>
        /// With more than one track the draw repeats until it differs from the last track; with a
        /// single track, index 0 plays again.
        /// </summary>
        private void PlayRandom()
        {
            int ridx;
            do
            {
                ridx = Random.Range(0, musics.Length);
            } while (ridx == musicIndex && musics.Length > 1);
            musicIndex = ridx;
            PlayMusic(musicIndex);
        }

        private void PlayMusic(int index)
        {
            musicPlayer.clip = musics[index];
            musicPlayer.Play();
        }

        IEnumerator FadeOut()
        {
            musicEnable = false;
            // Each frame lowers the volume by at most 0.001, so a fade from 0.5 takes at least 500
            // frames. At zero the player is paused, not stopped.
            float step = Mathf.Min(MusicVolume / 200, 0.001f);
            while (musicPlayer.volume > 0)
            {
                musicPlayer.volume = Mathf.Max(musicPlayer.volume - step, 0);
                yield return null;
            }
            musicPlayer.Pause();
        }

        IEnumerator FadeIn()
        {
            musicEnable = true;
            musicPlayer.Play();
            float step = Mathf.Min(MusicVolume / 200, 0.001f);
            while (musicPlayer.volume < MusicVolume)
            {
                musicPlayer.volume = Mathf.Min(musicPlayer.volume + step, MusicVolume);
                yield return null;
            }
        }

        /// <summary>
        /// Stopping all coroutines first keeps a fade-in and a fade-out from running against each
        /// other.
        /// </summary>
        public void MusicFadeOut()
        {
            StopAllCoroutines();
            StartCoroutine(FadeOut());
        }

        public void MusicFadeIn()
        {
            StopAllCoroutines();
            StartCoroutine(FadeIn());
        }

        public void FireEvent(SoundEvent e)
        {
            switch (e)
            {
                case SoundEvent.TabSelect:
                    PlaySound(0);
                    break;
                case SoundEvent.PageSelect:
                    PlaySound(1);
                    break;
                case SoundEvent.ItemHover:
                    PlaySound(2);
                    break;
                case SoundEvent.ItemSelect:
                    PlaySound(3);
                    break;
                default:
                    break;
            }
        }

        // Update is called once per frame
        void Update()
        {
            // The fade coroutines set musicEnable, so each fade starts only once per change of
            // engine state.
            if (!Engine.Ins.IsRunning)
            {
                if (!musicEnable)
                    MusicFadeIn();
            }
            else
            {
                if (musicEnable)
                    MusicFadeOut();
            }
            // A track that has ended is replaced by another random one. A player paused by FadeOut
            // is skipped, because musicEnable is then false.
            if (musicEnable && !musicPlayer.isPlaying)
                PlayRandom();
        }
    }
}
