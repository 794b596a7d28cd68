// Stand-in for Unity's audio (AudioSource, AudioClip, AudioSettings): sources keep their settings and play state;
// the sound itself is what PlayerLoopHost's audio pump pulls through OnAudioFilterRead.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency == 0 ? 0 : (float)samples / frequency;
        /// <summary>A silent clip of that length (the player's placeholder for a sound asset).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public sealed class AudioSource : Behaviour
    {
        float m_Started = -1f, m_Delay;
        bool m_Paused;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float time { get => m_Started < 0 ? 0 : Mathf.Max(0, Time.unscaledTime - m_Started - m_Delay); set { } }
        /// <summary>Playing from Play until Stop/Pause, or until a non-looping clip's length has passed.</summary>
        public bool isPlaying => m_Started >= 0 && !m_Paused && (loop || clip == null || Time.unscaledTime - m_Started - m_Delay < clip.length);
        public void Play() { m_Started = Time.unscaledTime; m_Delay = 0; m_Paused = false; }
        public void PlayDelayed(float delay) { Play(); m_Delay = delay; }
        public void Stop() { m_Started = -1f; m_Paused = false; }
        public void Pause() { if (m_Started >= 0) m_Paused = true; }
    }

    public static class AudioSettings
    {
        internal static double s_Dsp;
        /// <summary>Frames per buffer pulled by the audio pump (2 channels).</summary>
        public static int bufferLength = 1024;
        public static int outputSampleRate { get; set; } = 48000;
        public static double dspTime => s_Dsp;
    }
}
