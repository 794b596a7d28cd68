// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener, AudioSettings): sources keep their settings and play state;
// the sound itself is what PlayerLoopHost's audio pump pulls through OnAudioFilterRead.
using System;

namespace UnityEngine
{
    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6 }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public sealed class AudioClip : Object
    {
        float[] m_Data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency == 0 ? 0 : (float)samples / frequency;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_Data = new float[lengthSamples * channels] };
        public bool SetData(float[] data, int offsetSamples) { Array.Copy(data, 0, m_Data, offsetSamples * channels, Math.Min(data.Length, m_Data.Length - offsetSamples * channels)); return true; }
        public bool GetData(float[] data, int offsetSamples) { Array.Copy(m_Data, offsetSamples * channels, data, 0, Math.Min(data.Length, m_Data.Length - offsetSamples * channels)); return true; }
        public bool LoadAudioData() => true;
    }

    public sealed class AudioSource : Behaviour
    {
        float m_Started = -1f, m_Delay;
        bool m_Paused;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool bypassEffects { get; set; }
        public int priority { get; set; } = 128;
        public float time { get => m_Started < 0 ? 0 : Mathf.Max(0, Time.unscaledTime - m_Started - m_Delay); set { } }
        /// <summary>Playing from Play until Stop/Pause, or until a non-looping clip's length has passed.</summary>
        public bool isPlaying => m_Started >= 0 && !m_Paused && (loop || clip == null || Time.unscaledTime - m_Started - m_Delay < clip.length);
        public void Play() { m_Started = Time.unscaledTime; m_Delay = 0; m_Paused = false; }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { Play(); m_Delay = delay; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { m_Started = -1f; m_Paused = false; }
        public void Pause() { if (m_Started >= 0) m_Paused = true; }
        public void UnPause() => m_Paused = false;
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
        public int dspBufferSize, sampleRate, numRealVoices, numVirtualVoices;
    }

    public static class AudioSettings
    {
        internal static double s_Dsp;
        /// <summary>Frames per buffer pulled by the audio pump (2 channels).</summary>
        public static int bufferLength = 1024;
        public static int outputSampleRate { get; set; } = 48000;
        public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
        public static AudioSpeakerMode driverCapabilities => AudioSpeakerMode.Stereo;
        public static double dspTime => s_Dsp;
        public static void GetDSPBufferSize(out int length, out int numBuffers) { length = bufferLength; numBuffers = 4; }
        public static AudioConfiguration GetConfiguration() => new AudioConfiguration { speakerMode = speakerMode, dspBufferSize = bufferLength, sampleRate = outputSampleRate, numRealVoices = 32, numVirtualVoices = 512 };
        public static bool Reset(AudioConfiguration config) { bufferLength = config.dspBufferSize; outputSampleRate = config.sampleRate; OnAudioConfigurationChanged?.Invoke(true); return true; }
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);
        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;
    }
}
