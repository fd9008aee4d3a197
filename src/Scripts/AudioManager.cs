/*
 * Collects every AudioSource under this object at startup and plays them by GameObject name, with
 * fades, tagged channels, distance fades, timed loop rings and volume ramps. Awake wraps each
 * GameObject's sources in an AudioSourceInfo keyed by name. The public methods look that entry up
 * and either act on it at once or queue a record in one of the lists that Update advances each
 * frame. A sound's output volume is its start volume times a volume factor times a fade
 * coefficient, and the queued records change only the last two. A tag names a channel that holds
 * one sound at a time, so starting a new sound on a tag replaces or cross-fades the old one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it holds the most recently awakened instance; other scripts reach the
    /// manager through it.
    /// </summary>
    public static AudioManager ms_Instance = null;

    /// <summary>
    /// When true, starts, stops and fades are written to the Unity console.
    /// </summary>
    public bool m_EnableDebugLog = false;

    /// <summary>
    /// Maps a sound name to its AudioSourceInfo and is filled once in Awake. A missing name yields
    /// null, and the methods that look names up then skip the call or return false.
    /// </summary>
    Hashtable m_SoundTable = new Hashtable();
    /// <summary>
    /// Maps a tag to the AudioSourceInfo it currently holds; StopSoundWithTag sets the entry back
    /// to null.
    /// </summary>
    Hashtable m_SoundTagTable = new Hashtable();

    /// <summary>
    /// Running fades as FadeInfo records; a sound's m_FadingOut or m_FadingIn flag is set when a
    /// record for it is added here.
    /// </summary>
    ArrayList m_FadeOut = new ArrayList();
    ArrayList m_FadeIn = new ArrayList();

    /// <summary>
    /// DistFadeInfo records, which are recomputed every frame.
    /// </summary>
    ArrayList m_FadeDist = new ArrayList();
    /// <summary>
    /// The head LoopInfo of each running ring.
    /// </summary>
    ArrayList m_Loops = new ArrayList();
    /// <summary>
    /// Running volume-factor ramps.
    /// </summary>
    ArrayList m_VolumeFactorUpdate = new ArrayList();
    /// <summary>
    /// Entries with more than one source, which need Update each frame to chain their clips.
    /// </summary>
    ArrayList m_UpdateList = new ArrayList();

    /// <summary>
    /// Treats all AudioSources on one GameObject as a single sound. With several sources they play
    /// one after another in array order, wrapping back to the first, and may overlap by
    /// m_CrossFading seconds.
    /// </summary>
    class AudioSourceInfo
    {
        AudioSource[] m_AudioSources;

        public string m_Name;
        public float m_StartVolume;
        public bool m_FadingIn;
        public bool m_FadingOut;
        
        /// <summary>
        /// Is -1 when stopped; otherwise it is the index of the source now heard. Play sets it to 0
        /// and Update advances it.
        /// </summary>
        int m_CurrentAudioIndex = -1;

        /// <summary>
        /// m_VolumeCoeff is the factor set through SetVolumeFactor and m_FadeCoeff is the fade
        /// coefficient; both multiply m_StartVolume.
        /// </summary>
        public float m_VolumeCoeff = 1.0f;
        public float m_FadeCoeff = 1.0f;

        /// <summary>
        /// Overlap in seconds between consecutive sources; zero or less means no overlap. Awake
        /// copies it from an AudioSettings component.
        /// </summary>
        public float m_CrossFading = -1.0f;

        /// <summary>
        /// Requires a non-empty array: the first source supplies the start volume set in the
        /// inspector and the GameObject name.
        /// </summary>
        public AudioSourceInfo(AudioSource[] audioSources)
        {
            m_AudioSources = audioSources;
            m_StartVolume = audioSources[0].volume;
            m_Name = audioSources[0].gameObject.name;
        }

        /// <summary>
        /// Schedules the next source to start silently when the current clip ends, or m_CrossFading
        /// seconds earlier. It then hands over once the current clip has finished, or splits the
        /// volume between the two inside the overlap window. Example: a 10 s clip with
        /// m_CrossFading 2, at time 4, schedules the next source 10 - 4 - 2 = 4 s later; at time 9
        /// the coefficient is (9 - 8) / 2 = 0.5, so both play at half volume.
        /// </summary>
        public void Update()
        {
            if(m_AudioSources.Length <= 1)
                return;

            if (m_CurrentAudioIndex == -1)
                return;

            AudioSource current = m_AudioSources[m_CurrentAudioIndex];

            // A looping current source never ends, so the chain stays on it.
            if (current.loop)
                return;

            int nextAudioIndex = m_CurrentAudioIndex + 1;
            if (nextAudioIndex >= m_AudioSources.Length)
                nextAudioIndex = 0;

            float time = current.time;
            float clipLength = current.clip.length;

            AudioSource next = m_AudioSources[nextAudioIndex];

            // Schedules the next source only while it is idle, so a source that is already running
            // keeps its position.
            if (!next.isPlaying)
            {
                float delay = clipLength - time;

                if (m_CrossFading > 0.0f)
                    delay -= m_CrossFading;

                next.volume = 0;
                next.PlayDelayed(delay);
            }

            // Hand over: silence and stop the finished source, and give the next one the full
            // product volume.
            if (!current.isPlaying || time >= clipLength)
            {
                current.Stop();
                current.volume = 0.0f;

                m_CurrentAudioIndex = nextAudioIndex;
                next.volume = m_StartVolume * m_VolumeCoeff * m_FadeCoeff;
            }
            else if (m_CrossFading > 0.0f)
            {
                // The window opens m_CrossFading seconds before the clip's end. Before that the
                // coefficient is negative and nothing changes; the coefficient is capped at 1.
                float crossFadingTime = clipLength - m_CrossFading;
                float crossFadingCoeff = Mathf.Min((time - crossFadingTime) / m_CrossFading, 1.0f);
                if (crossFadingCoeff > 0.0f)
                {
                    float currentCoeff = 1.0f - crossFadingCoeff;

                     current.volume = m_StartVolume * m_VolumeCoeff * m_FadeCoeff * currentCoeff;
                     next.volume = m_StartVolume * m_VolumeCoeff * m_FadeCoeff * crossFadingCoeff;
                }
            }
        }

        /// <summary>
        /// Always restarts from the first source, at the volume the current coefficients give. A
        /// caller that first sets the fade coefficient to 0 gets a silent start for a fade-in.
        /// </summary>
        public void Play()
        {            
            m_AudioSources[0].volume = m_FadeCoeff * m_VolumeCoeff * m_StartVolume;
            m_AudioSources[0].Play();
            m_CurrentAudioIndex = 0;
        }

        /// <summary>
        /// Silences and stops every source and marks the entry as stopped. Until the next Play,
        /// SetFadeCoeff and SetVolumeFactor then change no source's volume.
        /// </summary>
        public void Stop()
        {
            foreach (AudioSource audioSource in m_AudioSources)
            {
                audioSource.volume = 0.0f;
                audioSource.Stop();
            }
            m_CurrentAudioIndex = -1;
        }

        /// <summary>
        /// Gives the position in the whole sequence: the clip lengths of the sources before the
        /// first playing one, plus that one's time. Example: clips of 5 s and 7 s with the second
        /// at 2 s give 7; with nothing playing it returns the sum of all lengths.
        /// </summary>
        public float GetTime()
        {
            float time = 0.0f;
            foreach (AudioSource audioSource in m_AudioSources)
            {
                if (audioSource.isPlaying)
                {
                    time += audioSource.time;
                    break;
                }

                time += audioSource.clip.length;
            }
            return time;
        }

        /// <summary>
        /// Reads only the first source's loop flag; the loop-ring step in Update uses it to detect
        /// a sound that never ends.
        /// </summary>
        public bool IsLoop()
        {
            return m_AudioSources[0].loop;
        }

        public bool IsPlaying()
        {
            foreach (AudioSource audioSource in m_AudioSources)
            {
                if (audioSource.isPlaying)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates only the current source; the others get their volume when Update hands over or
        /// when Play runs.
        /// </summary>
        public void SetFadeCoeff(float value)
        {
            m_FadeCoeff = value;

            if (m_CurrentAudioIndex > -1)
                m_AudioSources[m_CurrentAudioIndex].volume = m_FadeCoeff * m_VolumeCoeff * m_StartVolume;
        }

        public void SetVolumeFactor(float value)
        {
            m_VolumeCoeff = value;

            if (m_CurrentAudioIndex > -1)
                m_AudioSources[m_CurrentAudioIndex].volume = m_FadeCoeff * m_VolumeCoeff * m_StartVolume;
        }

        /// <summary>
        /// Pitch and pan go to every source, so the next clip in the sequence keeps them.
        /// </summary>
        public void SetPitch(float value)
        {
            foreach (AudioSource audioSource in m_AudioSources)
            {
                audioSource.pitch = value;
            }
        }

        public void SetStereoPan(float value)
        {
            foreach (AudioSource audioSource in m_AudioSources)
            {
                audioSource.panStereo = value;
            }
        }
    }

    /// <summary>
    /// One running fade. m_FadeCurrent moves between 0 and 1 at m_FadeSpeed per second, where
    /// m_FadeSpeed is 1 divided by the fade time, so a 2 s fade uses 0.5.
    /// </summary>
    class FadeInfo
    {
        public AudioSourceInfo m_AudioSourceInfo;
        public float m_FadeCurrent;
        public float m_FadeSpeed;
    }    

    /// <summary>
    /// Makes the sound's fade coefficient follow the distance between two transforms: full at
    /// m_DistMin or closer, silent at m_DistMax or farther.
    /// </summary>
    class DistFadeInfo
    {
        public AudioSourceInfo m_AudioSourceInfo;
        public Transform m_TransformSource;
        public Transform m_TransformTarget;
        public float m_DistMin;
        public float m_DistMax;
    }

    /// <summary>
    /// A node of a circular list of sounds played in turn; m_NextTime is the sequence time at which
    /// this node hands over. Only the first node, stored in m_Loops, uses m_Current and m_Name,
    /// which hold the node now playing and the tag.
    /// </summary>
    class LoopInfo
    {
        public AudioSourceInfo m_AudioSourceInfo;
        public float m_NextTime;
        public LoopInfo m_NextInLoop;
        public LoopInfo m_Current;
        public string m_Name;
        public float m_CrossFading = -1.0f;
    }

    /// <summary>
    /// A linear ramp of a volume factor from start to end over m_Duration seconds; m_Time counts up
    /// from 0.
    /// </summary>
    class VolumeFactorInfo
    {
        public AudioSourceInfo m_AudioSourceInfo;
        public float m_VolumeFactorStart;
        public float m_VolumeFactorEnd;
        public float m_Time;
        public float m_Duration;
    }

    /// <summary>
    /// GetComponentsInChildren includes this object itself. Each GameObject that carries
    /// AudioSources becomes one entry keyed by its name. Hashtable.Add throws on a duplicate key,
    /// so those names must be unique under this object.
    /// </summary>
    void Awake()
    {
        ms_Instance = this;

        Transform[] transforms = GetComponentsInChildren<Transform>();
        foreach(Transform transform in transforms)
        {
            AudioSource[] audios = transform.GetComponents<AudioSource>();
            if (null != audios && audios.Length > 0)
            {
                AudioSourceInfo audioSourceInfo = new AudioSourceInfo(audios);

                // An optional AudioSettings on the same object sets the overlap between its
                // sources.
                AudioSettings audioSettings = transform.GetComponent<AudioSettings>();
                if(null != audioSettings)
                {
                    audioSourceInfo.m_CrossFading = audioSettings.m_CrossFadeTime;
                }

                m_SoundTable.Add(transform.gameObject.name, audioSourceInfo);
                // Single-source entries need no per-frame chaining.
                if (audios.Length > 1)
                    m_UpdateList.Add(audioSourceInfo);
            }                
        }
    }

    /// <summary>
    /// Does nothing while the sound is already playing or fading in, so repeated calls don't
    /// restart it.
    /// </summary>
    public void PlaySound(string name)
    {
        AudioSourceInfo audioSourceInfo = m_SoundTable[name] as AudioSourceInfo;
        if (null != audioSourceInfo && !audioSourceInfo.IsPlaying() && !audioSourceInfo.m_FadingIn)
        {
            if (m_EnableDebugLog)
            {
                Debug.LogFormat("[AudioManager] Starting '{0}'", name);
            }

            audioSourceInfo.Play();
        }
    }

    /// <summary>
    /// Puts the named sound on the tag. An empty tag just starts it. If the tag already holds this
    /// same sound, nothing happens, whether or not that sound is still playing. A different sound
    /// is replaced: it is stopped at once, or, when crossFadeTime is above zero, it fades out while
    /// the new one fades in over that many seconds.
    /// </summary>
    public void PlaySoundWithTag(string name, string tag, float crossFadeTime = -1.0f)
    {
        AudioSourceInfo audioSourceInfo = m_SoundTable[name] as AudioSourceInfo;
        if (null != audioSourceInfo)
        {
            AudioSourceInfo tagAudioSourceInfo = m_SoundTagTable[tag] as AudioSourceInfo;
            if (null == tagAudioSourceInfo)
            {
                m_SoundTagTable[tag] = audioSourceInfo;

                if (m_EnableDebugLog)
                {
                    Debug.LogFormat("[AudioManager] Starting tag '{0}': '{1}'", tag, name);
                }

                audioSourceInfo.Play();
            }
            else if (tagAudioSourceInfo != audioSourceInfo)
            {
                m_SoundTagTable[tag] = audioSourceInfo;
                
                if (crossFadeTime > 0.0f)
                {
                    // The outgoing sound fades from full whatever its present coefficient. If that
                    // sound is itself still fading in, Update holds this fade-out until the
                    // fade-in ends.
                    FadeInfo fadeOutInfo = new FadeInfo();
                    fadeOutInfo.m_AudioSourceInfo = tagAudioSourceInfo;
                    fadeOutInfo.m_FadeCurrent = 1.0f;
                    fadeOutInfo.m_FadeSpeed = 1.0f / crossFadeTime;
                    tagAudioSourceInfo.m_FadingOut = true;
                    m_FadeOut.Add(fadeOutInfo);

                    FadeInfo fadeInInfo = new FadeInfo();
                    fadeInInfo.m_AudioSourceInfo = audioSourceInfo;
                    fadeInInfo.m_FadeCurrent = 0.0f;
                    fadeInInfo.m_FadeSpeed = 1.0f / crossFadeTime;
                    // Zero fade before Play, so the new sound starts silent.
                    audioSourceInfo.SetFadeCoeff(0.0f);
                    audioSourceInfo.m_FadingIn = true;
                    m_FadeIn.Add(fadeInInfo);
                }
                else
                {
                    tagAudioSourceInfo.Stop();
                }
                
                if (m_EnableDebugLog)
                {
                    if (crossFadeTime > 0.0f)
                    {
                        Debug.LogFormat("[AudioManager] Starting tag '{0}: '{1}' - cross-fading  with '{2}' ({3})", tag, name, tagAudioSourceInfo.m_Name, crossFadeTime);
                    }
                    else
                    {
                        Debug.LogFormat("[AudioManager] Starting tag '{0}: '{1}' - replacing '{2}'", tag, name, tagAudioSourceInfo.m_Name);
                    }
                }

                audioSourceInfo.Play();
            }
        }
    }

    /// <summary>
    /// Clears any pending fade records and their flags first; a leftover fade-in flag would make
    /// IsPlaying report the stopped sound as playing.
    /// </summary>
    public void StopSound(string name)
    {
        AudioSourceInfo audioSourceInfo = m_SoundTable[name] as AudioSourceInfo;
        if (null != audioSourceInfo)
        {
            if (audioSourceInfo.IsPlaying() || audioSourceInfo.m_FadingIn)
            {
                RemoveFromFadeIn(audioSourceInfo);
                RemoveFromFadeOut(audioSourceInfo);

                if (m_EnableDebugLog)
                {
                    Debug.LogFormat("[AudioManager] Stopping '{0}'", name);
                }

                audioSourceInfo.Stop();
            }
        }
    }

    /// <summary>
    /// Stops the sound the tag holds and empties the tag even if that sound had already ended, so
    /// the next PlaySoundWithTag starts fresh.
    /// </summary>
    public void StopSoundWithTag(string tag)
    {
        AudioSourceInfo tagAudioSourceInfo = m_SoundTagTable[tag] as AudioSourceInfo;
        if (null != tagAudioSourceInfo)
        {
            if (tagAudioSourceInfo.IsPlaying() || tagAudioSourceInfo.m_FadingIn)
            {
                RemoveFromFadeIn(tagAudioSourceInfo);
                RemoveFromFadeOut(tagAudioSourceInfo);

                if (m_EnableDebugLog)
                {
                    Debug.LogFormat("[AudioManager] Stopping tag '{0}': '{1}'", tag, tagAudioSourceInfo.m_Name);
                }

                tagAudioSourceInfo.Stop();
            }

            m_SoundTagTable[tag] = null;
        }        
    }

    /// <summary>
    /// Always restarts the sound from the beginning, stopping it first if it is playing or fading
    /// in. With time above zero it starts silent and rises to full over that many seconds;
    /// otherwise it starts at whatever fade coefficient it holds.
    /// </summary>
    public void FadeIn(string name, float time)
    {
        AudioSourceInfo audioSourceInfo = m_SoundTable[name] as AudioSourceInfo;
        if (null != audioSourceInfo)
        {
            if (audioSourceInfo.IsPlaying() || audioSourceInfo.m_FadingIn)
            {
                RemoveFromFadeIn(audioSourceInfo);
                RemoveFromFadeOut(audioSourceInfo);
                audioSourceInfo.Stop();
            }

            if (time > 0.0f)
            {
                FadeInfo fadeInInfo = new FadeInfo();
                fadeInInfo.m_AudioSourceInfo = audioSourceInfo;
                fadeInInfo.m_FadeCurrent = 0.0f;
                fadeInInfo.m_FadeSpeed = 1.0f / time;
                audioSourceInfo.SetFadeCoeff(0.0f);
                audioSourceInfo.m_FadingIn = true;
                m_FadeIn.Add(fadeInInfo);
            }

            if (m_EnableDebugLog)
            {
                Debug.LogFormat("[AudioManager] Starting '{0}' - fade in ({1})", name, time);
            }

            audioSourceInfo.Play();
        }
    }

    /// <summary>
    /// Works like FadeIn, but on the sound the tag currently holds; an empty tag does nothing.
    /// </summary>
    public void FadeInWithTag(string tag, float time)
    {
        AudioSourceInfo tagAudioSourceInfo = m_SoundTagTable[tag] as AudioSourceInfo;
        if (null != tagAudioSourceInfo)
        {
            if (tagAudioSourceInfo.IsPlaying() || tagAudioSourceInfo.m_FadingIn)
            {
                RemoveFromFadeIn(tagAudioSourceInfo);
                RemoveFromFadeOut(tagAudioSourceInfo);
                tagAudioSourceInfo.Stop();
            }

            if (time > 0.0f)
            {
                FadeInfo fadeInInfo = new FadeInfo();
                fadeInInfo.m_AudioSourceInfo = tagAudioSourceInfo;
                fadeInInfo.m_FadeCurrent = 0.0f;
                fadeInInfo.m_FadeSpeed = 1.0f / time;
                tagAudioSourceInfo.SetFadeCoeff(0.0f);
                tagAudioSourceInfo.m_FadingIn = true;
                m_FadeIn.Add(fadeInInfo);
            }

            if (m_EnableDebugLog)
            {
                Debug.LogFormat("[AudioManager] Starting tag '{0}': '{1}' - fade in ({2})", tag, tagAudioSourceInfo.m_Name, time);
            }

            tagAudioSourceInfo.Play();
        }
    }

    /// <summary>
    /// Acts only on a sound that is playing or fading in. Any existing fade-out is replaced by one
    /// that starts again from full. A fade-in in progress is kept, and Update postpones the
    /// fade-out until it finishes. A time of zero or less only cancels the previous fade-out.
    /// </summary>
    public void FadeOut(string name, float time)
    {
        AudioSourceInfo audioSourceInfo = m_SoundTable[name] as AudioSourceInfo;
        if (null != audioSourceInfo)
        {
            if (audioSourceInfo.IsPlaying() || audioSourceInfo.m_FadingIn)
            {
                RemoveFromFadeOut(audioSourceInfo);

                if (time > 0.0f)
                {
                    FadeInfo fadeOutInfo = new FadeInfo();
                    fadeOutInfo.m_AudioSourceInfo = audioSourceInfo;
                    fadeOutInfo.m_FadeCurrent = 1.0f;
                    fadeOutInfo.m_FadeSpeed = 1.0f / time;
                    audioSourceInfo.m_FadingOut = true;
                    m_FadeOut.Add(fadeOutInfo);

                    if (m_EnableDebugLog)
                    {
                        Debug.LogFormat("[AudioManager] Stopping '{0}' - fade out ({1})", name, time);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tag form of FadeOut, acting on the sound the tag holds; the tag entry itself is kept.
    /// </summary>
    public void FadeOutWithTag(string tag, float time)
    {
        AudioSourceInfo tagAudioSourceInfo = m_SoundTagTable[tag] as AudioSourceInfo;
        if (null != tagAudioSourceInfo)
        {
            if (tagAudioSourceInfo.IsPlaying() || tagAudioSourceInfo.m_FadingIn)
            {
                RemoveFromFadeOut(tagAudioSourceInfo);
                
                if (time > 0.0f)
                {
                    FadeInfo fadeOutInfo = new FadeInfo();
                    fadeOutInfo.m_AudioSourceInfo = tagAudioSourceInfo;
                    fadeOutInfo.m_FadeCurrent = 1.0f;
                    fadeOutInfo.m_FadeSpeed = 1.0f / time;
                    tagAudioSourceInfo.m_FadingOut = true;
                    m_FadeOut.Add(fadeOutInfo);

                    if (m_EnableDebugLog)
                    {
                        Debug.LogFormat("[AudioManager] Stopping tag '{0}': '{1}' - fade out ({2})", tag, tagAudioSourceInfo.m_Name, time);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does not start the sound. Each call adds another record and nothing in this class removes
    /// them; with several records for one sound, the last one added sets the coefficient each
    /// frame.
    /// </summary>
    public void FadeFromDistance(string name, Transform source, Transform target, float distMin, float distMax)
    {
        AudioSourceInfo audioSourceInfo = m_SoundTable[name] as AudioSourceInfo;
        if (null != audioSourceInfo)
        {
            DistFadeInfo distFadeInfo = new DistFadeInfo();
            distFadeInfo.m_AudioSourceInfo = audioSourceInfo;
            distFadeInfo.m_TransformSource = source;
            distFadeInfo.m_TransformTarget = target;
            distFadeInfo.m_DistMin = distMin;
            distFadeInfo.m_DistMax = distMax;
            m_FadeDist.Add(distFadeInfo);

            if (m_EnableDebugLog)
            {
                Debug.LogFormat("[AudioManager] Distance fade '{0}' - '{1}'/'{2}'", name, source.name, target.name);
            }
        }
    }

    /// <summary>
    /// Builds a ring from the names found in the table, skipping unknown ones, and starts the first
    /// sound. times is read at the same index as names and gives, for each sound, the sequence time
    /// after which Update moves on. A crossFade above zero overlaps the two sounds for that many
    /// seconds. Calling it again with the same tag adds a second ring.
    /// </summary>
    public void LoopSounds(string tag, string[] names, float[] times, float crossFade = -1.0f)
    {
        LoopInfo first = null;
        LoopInfo previous = null;

        for (int cptLoop = 0; cptLoop < names.Length; cptLoop++)
        {
            string name = names[cptLoop];

            AudioSourceInfo audioSourceInfo = m_SoundTable[name] as AudioSourceInfo;
            if (null != audioSourceInfo)
            {
                LoopInfo loopInfo = new LoopInfo();
                loopInfo.m_AudioSourceInfo = audioSourceInfo;
                loopInfo.m_NextTime = times[cptLoop];
                loopInfo.m_CrossFading = crossFade;

                if (previous != null)
                {
                    previous.m_NextInLoop = loopInfo;
                }

                if(first == null)
                {
                    first = loopInfo;
                    first.m_Current = first;
                    first.m_Name = tag;
                }

                previous = loopInfo;
            }
        }

        if(first != null)
        {            
            // Closes the ring, so the last sound found points back to the first.
            previous.m_NextInLoop = first;            
            m_Loops.Add(first);
            first.m_AudioSourceInfo.Play();
        }
    }

    /// <summary>
    /// Removes only the first ring with this tag and stops no audio, so the sound now playing
    /// continues but no further switching happens.
    /// </summary>
    public void StopLoopSounds(string tag)
    {
        for (int cptSound = 0; cptSound < m_Loops.Count; cptSound++)
        {
            LoopInfo info = m_Loops[cptSound] as LoopInfo;
            if(info.m_Name == tag)
            {
                m_Loops.RemoveAt(cptSound);
                break;
            }
        }
    }

    /// <summary>
    /// Finishes any ramp already running for this sound by jumping to its end value, so a new ramp
    /// starts from there. A value equal to the current factor does nothing. With delay above zero
    /// the factor ramps linearly over that many seconds; otherwise it is set at once.
    /// </summary>
    public void SetVolumeFactor(string name, float value, float delay = -1.0f)
    {
        AudioSourceInfo audioSourceInfo = m_SoundTable[name] as AudioSourceInfo;
        if (null != audioSourceInfo)
        {
            for (int cptVolume = 0; cptVolume < m_VolumeFactorUpdate.Count; cptVolume++)
            {
                VolumeFactorInfo fade = m_VolumeFactorUpdate[cptVolume] as VolumeFactorInfo;
                if (fade.m_AudioSourceInfo == audioSourceInfo)
                {
                    fade.m_AudioSourceInfo.SetVolumeFactor(fade.m_VolumeFactorEnd);
                    m_VolumeFactorUpdate.RemoveAt(cptVolume);
                    --cptVolume;
                    break;
                }
            }

            if (value != audioSourceInfo.m_VolumeCoeff)
            {
                if (delay > 0.0f)
                {
                    VolumeFactorInfo volumeFactorInfo = new VolumeFactorInfo();
                    volumeFactorInfo.m_AudioSourceInfo = audioSourceInfo;
                    volumeFactorInfo.m_VolumeFactorStart = audioSourceInfo.m_VolumeCoeff;
                    volumeFactorInfo.m_VolumeFactorEnd = value;
                    volumeFactorInfo.m_Duration = delay;

                    m_VolumeFactorUpdate.Add(volumeFactorInfo);
                }
                else
                {
                    audioSourceInfo.SetVolumeFactor(value);
                }
            }
        }
    }

    public void SetPitch(string name, float value)
    {
        AudioSourceInfo audioSourceInfo = m_SoundTable[name] as AudioSourceInfo;
        if (null != audioSourceInfo)
        {
            audioSourceInfo.SetPitch(value);
        }
    }

    public void SetStereoPan(string name, float value)
    {
        AudioSourceInfo audioSourceInfo = m_SoundTable[name] as AudioSourceInfo;
        if (null != audioSourceInfo)
        {
            audioSourceInfo.SetStereoPan(value);
        }
    }

    /// <summary>
    /// Counts a sound with a fade-in in progress as playing, in line with the checks in the other
    /// methods.
    /// </summary>
    public bool IsPlaying(string name)
    {
        AudioSourceInfo audioSourceInfo = m_SoundTable[name] as AudioSourceInfo;
        if (null != audioSourceInfo)
        {
            return audioSourceInfo.m_FadingIn || audioSourceInfo.IsPlaying();
        }

        return false;
    }

    public bool IsPlayingWithTag(string tag)
    {
        AudioSourceInfo audioSourceInfo = m_SoundTagTable[tag] as AudioSourceInfo;
        if (null != audioSourceInfo)
        {
            return audioSourceInfo.m_FadingIn || audioSourceInfo.IsPlaying();
        }

        return false;
    }

    /// <summary>
    /// Advances the queued work in a fixed order: fade-ins, fade-outs, distance fades, loop rings,
    /// volume ramps, then multi-source chaining. A later step overwrites a fade coefficient set
    /// earlier in the same frame, so a distance fade wins over a fade-in or fade-out on the same
    /// sound.
    /// </summary>
    void Update()
    {
        int cptFadeIn = 0;
        while (cptFadeIn < m_FadeIn.Count)
        {
            FadeInfo fadeInfo = m_FadeIn[cptFadeIn] as FadeInfo;
            AudioSourceInfo audioSourceInfo = fadeInfo.m_AudioSourceInfo;
            
            fadeInfo.m_FadeCurrent += fadeInfo.m_FadeSpeed * Time.deltaTime;
            // Capped at 1 so the last step does not overshoot.
            audioSourceInfo.SetFadeCoeff(Mathf.Min(1.0f, fadeInfo.m_FadeCurrent));

            // The index advances only when nothing was removed, because RemoveAt shifts the next
            // record into this slot.
            if (fadeInfo.m_FadeCurrent >= 1.0f)
            {
                m_FadeIn.RemoveAt(cptFadeIn);
                audioSourceInfo.m_FadingIn = false;
            }
            else
                ++cptFadeIn;
        }

        int cptFadeOut = 0;
        while (cptFadeOut < m_FadeOut.Count)
        {
            FadeInfo fadeInfo = m_FadeOut[cptFadeOut] as FadeInfo;
            AudioSourceInfo audioSourceInfo = fadeInfo.m_AudioSourceInfo;

            // A sound still fading in keeps its fade-out waiting, so the two fades never both
            // change its coefficient in one frame.
            if (audioSourceInfo.m_FadingIn)
            {
                ++cptFadeOut;
                continue;
            }
            
            fadeInfo.m_FadeCurrent -= fadeInfo.m_FadeSpeed * Time.deltaTime;
            audioSourceInfo.SetFadeCoeff(Mathf.Max(0.0f, fadeInfo.m_FadeCurrent));

            // At zero the sound is stopped and its coefficient is reset to 1, so a later plain
            // Play is heard at full volume.
            if (fadeInfo.m_FadeCurrent <= 0.0f)
            {
                audioSourceInfo.Stop();
                audioSourceInfo.SetFadeCoeff(1.0f);
                m_FadeOut.RemoveAt(cptFadeOut);
                audioSourceInfo.m_FadingOut = false;
            }
            else
                ++cptFadeOut;
        }

        for (int i = 0; i < m_FadeDist.Count; i++)
        {
            DistFadeInfo fadeInfo = (DistFadeInfo)m_FadeDist[i];
            AudioSourceInfo audioSourceInfo = fadeInfo.m_AudioSourceInfo;

            float dist = Vector3.Distance(fadeInfo.m_TransformSource.position, fadeInfo.m_TransformTarget.position);

            // Example: m_DistMin 2, m_DistMax 10 and a distance of 6 give (6 - 2) / 8 = 0.5, so
            // the coefficient is 0.5; a distance of 2 or less gives 1, and 10 or more gives 0.
            float distFade = (dist - fadeInfo.m_DistMin) / (fadeInfo.m_DistMax - fadeInfo.m_DistMin);
            float distFadeInv = 1.0f - Mathf.Clamp01(distFade);

            audioSourceInfo.SetFadeCoeff(distFadeInv); 
        }

        // Each ring switches to its next node once the current sound has stopped or its sequence
        // time reaches that node's m_NextTime.
        for(int i = 0; i < m_Loops.Count; i++)
        {
            LoopInfo loopInfo = (LoopInfo)m_Loops[i];
            LoopInfo current = loopInfo.m_Current;

            float time = current.m_AudioSourceInfo.GetTime();

            if (!current.m_AudioSourceInfo.IsPlaying() || time >= current.m_NextTime)
            {
                loopInfo.m_Current.m_AudioSourceInfo.Stop();
                loopInfo.m_Current.m_AudioSourceInfo.SetFadeCoeff(1.0f);

                loopInfo.m_Current = current.m_NextInLoop;
                loopInfo.m_Current.m_AudioSourceInfo.SetFadeCoeff(1.0f);

                // The next sound may already be running from the cross-fade below; in that case it
                // continues from its current position.
                if (!loopInfo.m_Current.m_AudioSourceInfo.IsPlaying())
                {
                    loopInfo.m_Current.m_AudioSourceInfo.Play();
                }

                // Reaching a looping sound ends the ring: it stays on that sound and is dropped
                // from m_Loops.
                if (loopInfo.m_Current.m_AudioSourceInfo.IsLoop())
                {
                    m_Loops.RemoveAt(i);
                    --i;
                }
            }
            else if (loopInfo.m_CrossFading > 0.0f)
            {
                // Example: m_NextTime 10 and a cross-fade of 2 start the overlap at 8; at time 9
                // the current sound drops to coefficient 0.5 and the next one, started here if
                // idle, plays at 0.5.
                float crossFadingTime = current.m_NextTime - loopInfo.m_CrossFading;
                float crossFadingCoeff = Mathf.Min((time - crossFadingTime) / loopInfo.m_CrossFading, 1.0f);
                if (crossFadingCoeff > 0.0f)
                {
                    float currentCoeff = 1.0f - crossFadingCoeff;

                    current.m_AudioSourceInfo.SetFadeCoeff(currentCoeff);

                    LoopInfo next = current.m_NextInLoop;
                    next.m_AudioSourceInfo.SetFadeCoeff(crossFadingCoeff);
                    if (!next.m_AudioSourceInfo.IsPlaying())
                        next.m_AudioSourceInfo.Play();
                }
            }
        }

        for(int i = 0; i < m_VolumeFactorUpdate.Count; i++)
        {
            VolumeFactorInfo info = (VolumeFactorInfo)m_VolumeFactorUpdate[i];

            info.m_Time += Time.deltaTime;

            if(info.m_Time >= info.m_Duration)
            {
                info.m_AudioSourceInfo.SetVolumeFactor(info.m_VolumeFactorEnd);
                m_VolumeFactorUpdate.RemoveAt(i);
                --i;
            }
            else
            {
                // Example: a ramp from 1 to 0.5 over 2 s gives 0.75 after 1 s.
                float volumeFactor = Mathf.Lerp(info.m_VolumeFactorStart, info.m_VolumeFactorEnd, info.m_Time / info.m_Duration);
                info.m_AudioSourceInfo.SetVolumeFactor(volumeFactor);
            }
        }

        foreach(AudioSourceInfo audioSourceInfo in m_UpdateList)
            audioSourceInfo.Update();
    }

    private void RemoveFromFadeIn(AudioSourceInfo audioSourceInfo)
    {
        if (audioSourceInfo.m_FadingIn)
        {
            RemoveFromFadeList(audioSourceInfo, m_FadeIn);
            audioSourceInfo.m_FadingIn = false;
        }
    }

    private void RemoveFromFadeOut(AudioSourceInfo audioSourceInfo)
    {
        if (audioSourceInfo.m_FadingOut)
        {
            RemoveFromFadeList(audioSourceInfo, m_FadeOut);
            audioSourceInfo.m_FadingOut = false;
        }
    }

    /// <summary>
    /// Removes only the first record for this sound.
    /// </summary>
    private void RemoveFromFadeList(AudioSourceInfo audioSourceInfo, ArrayList fadeList)
    {
        for (int cptItem = 0; cptItem < fadeList.Count; cptItem++)
        {
            FadeInfo info = fadeList[cptItem] as FadeInfo;
            if (info.m_AudioSourceInfo == audioSourceInfo)
            {
                fadeList.RemoveAt(cptItem);
                break;
            }
        }
    }

    /// <summary>
    /// Joins the sample data of the non-null clips into one new clip, using the channel count and
    /// frequency of the first non-null clip. Returns null when no clips are given, or when all of
    /// them are null or empty.
    /// </summary>
    private static AudioClip CombineAudioClips(string name, params AudioClip[] clips)
    {
        if (clips == null || clips.Length == 0)
        {
            return null;
        }

        int length = 0;

        int channels = -1;
        int dataSamples = -1;
        int frequency = -1;

        foreach (AudioClip clip in clips)
        {
            if (clip != null)
            {
                // length counts interleaved floats, that is samples times channels.
                length += clip.samples * clip.channels;

                if (channels == -1)
                {
                    channels = clip.channels;
                    dataSamples = clip.samples;
                    frequency = clip.frequency;
                }
            }
        }

        if (length == 0)
        {
            return null;
        }

        float[] data = new float[dataSamples * channels];
        float[] combinedData = new float[length];
        length = 0;
        foreach (AudioClip clip in clips)
        {
            if (clip != null)
            {
                // The buffer is resized to each clip's size before GetData fills it.
                Array.Resize(ref data, clip.samples * clip.channels);
                clip.GetData(data, 0);
                data.CopyTo(combinedData, length);
                length += data.Length;
            }
        }

        // AudioClip.Create takes samples per channel, hence the division. Example: stereo clips of
        // 100 and 50 samples give 300 floats and a 150-sample clip.
        AudioClip combinedClip = AudioClip.Create(name, length / channels, channels, frequency, false);

        combinedClip.SetData(combinedData, 0);
        return combinedClip;
    }
}
