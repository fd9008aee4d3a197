// Stand-in for the Unity engine (not Unity): audio clips as sample buffers and audio sources that play along Time.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] m_Data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public float length
        {
            get { return (float)samples / frequency; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            clip.m_Data = new float[lengthSamples * channels];
            return clip;
        }

        /// <summary>
        /// Reading past the end of the clip stops at its last sample here, where Unity wraps around
        /// to the clip's start for the rest.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(m_Data, start, data, 0, Math.Min(data.Length, m_Data.Length - start));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(data, 0, m_Data, start, Math.Min(data.Length, m_Data.Length - start));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1.0f;
        public float pitch = 1.0f;
        public float panStereo;
        public bool loop;

        private bool m_Playing;
        private double m_StartTime;

        private float Elapsed()
        {
            return (float)Math.Max(0.0, Scene.ms_Time - m_StartTime) * pitch;
        }

        public bool isPlaying
        {
            get
            {
                if (m_Playing && !loop && null != clip && Elapsed() >= clip.length)
                {
                    m_Playing = false;
                }
                return m_Playing;
            }
        }

        // Playback position in the clip, in seconds.
        public float time
        {
            get
            {
                if (!isPlaying)
                {
                    return 0.0f;
                }
                float elapsed = Elapsed();
                return loop && null != clip && clip.length > 0.0f ? elapsed % clip.length : elapsed;
            }
        }

        public void Play()
        {
            PlayDelayed(0.0f);
        }

        public void PlayDelayed(float delay)
        {
            m_Playing = true;
            m_StartTime = Scene.ms_Time + delay;
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }
}
