/*
 * Builds an AudioManager whose child objects each carry an AudioSource with a generated mono clip,
 * then drives it with TestScene.Frames and reads back each source's volume, pitch, pan and playing
 * state. The constructor creates every sound before the manager's object is activated. Source
 * looks sources up by child name and component index, so each of the two sources of the Steps
 * sound can be checked. The frame counts assume steps of about 0.02 s: 25 frames reach the middle
 * of a 1 s fade.
 */
using UnityEngine;
using Xunit;

// AudioManager over sources with silent clips.
public class AudioTests
{
    private AudioManager m_Audio;

    public AudioTests()
    {
        TestScene.Reset();
        GameObject root = new GameObject("Audio");
        // Kept inactive while the sounds are added, so AudioManager's Awake runs only once the
        // root is activated at the end, with all child sources in place.
        root.SetActive(false);
        m_Audio = root.AddComponent<AudioManager>();
        Sound("A", 4.0f, true);
        Sound("B", 4.0f, true);
        Sound("Intro", 2.0f, false);
        Sound("Hit", 0.2f, false);
        AudioSource first = Sound("Steps", 1.0f, false);
        // Steps gets a second source with the same clip and a 0.2 s cross-fade, which makes it the
        // one sound with two clips.
        first.gameObject.AddComponent<AudioSource>().clip = first.clip;
        first.gameObject.AddComponent<AudioSettings>().m_CrossFadeTime = 0.2f;
        root.SetActive(true);
    }

    private AudioSource Sound(string name, float length, bool loop)
    {
        AudioSource source = TestScene.Make<AudioSource>(name, m_Audio.transform);
        // length * 100 samples at 100 Hz make a clip of length seconds; for example, 0.2 gives 20
        // samples, which is 0.2 s.
        source.clip = AudioClip.Create(name, Mathf.RoundToInt(length * 100), 1, 100, false);
        source.loop = loop;
        return source;
    }

    private AudioSource Source(string name, int index = 0)
    {
        // index picks among the AudioSource components on the child with that name; Steps has two
        // and the other sounds have one.
        return m_Audio.transform.Find(name).GetComponents<AudioSource>()[index];
    }

    [Fact]
    public void TaggedMusicCrossFadesAndNamedSoundsPlayOnce()
    {
        m_Audio.PlaySoundWithTag("A", "Music");
        Assert.True(m_Audio.IsPlayingWithTag("Music"));
        Assert.Equal(1.0f, Source("A").volume);

        // B takes the Music tag from A with a 0.5 s cross-fade. Thirteen frames are about 0.26 s,
        // near halfway, so both volumes sit near 0.5; 13 more frames end the fade with A stopped.
        m_Audio.PlaySoundWithTag("B", "Music", 0.5f);
        TestScene.Frames(13);
        Assert.InRange(Source("A").volume, 0.4f, 0.6f);
        Assert.InRange(Source("B").volume, 0.4f, 0.6f);
        TestScene.Frames(13);
        Assert.False(m_Audio.IsPlaying("A"));
        Assert.Equal(1.0f, Source("B").volume);

        m_Audio.PlaySound("Hit");
        Assert.True(m_Audio.IsPlaying("Hit"));
        // Hit's clip is 0.2 s and does not loop, so 11 frames, about 0.22 s, outlast it.
        TestScene.Frames(11);
        Assert.False(m_Audio.IsPlaying("Hit"));

        m_Audio.StopSoundWithTag("Music");
        Assert.False(m_Audio.IsPlayingWithTag("Music"));
        Assert.False(m_Audio.IsPlaying("B"));
    }

    [Fact]
    public void FadesAndVolumeFactorRamp()
    {
        m_Audio.FadeIn("A", 1.0f);
        TestScene.Frames(25);
        Assert.InRange(Source("A").volume, 0.45f, 0.55f);
        TestScene.Frames(25);
        Assert.Equal(1.0f, Source("A").volume, 3);

        // Ramps A's volume factor to 0 over 1 s, so halfway through its volume is near 0.5.
        m_Audio.SetVolumeFactor("A", 0.0f, 1.0f);
        TestScene.Frames(25);
        Assert.InRange(Source("A").volume, 0.45f, 0.55f);
        m_Audio.SetVolumeFactor("A", 0.2f); // ends the running ramp first
        Assert.Equal(0.2f, Source("A").volume, 3);

        m_Audio.FadeOut("A", 0.5f);
        // Twenty-six frames, about 0.52 s, pass the 0.5 s fade-out, after which A no longer plays.
        TestScene.Frames(26);
        Assert.False(m_Audio.IsPlaying("A"));
    }

    [Fact]
    public void MultiClipSoundPlaysItsClipsInTurnWithCrossFade()
    {
        m_Audio.PlaySound("Steps");
        // Forty-five frames, about 0.9 s, into the 1 s clip, the 0.2 s cross-fade to the second
        // source is half done.
        TestScene.Frames(45);
        Assert.True(Source("Steps", 1).isPlaying);
        Assert.InRange(Source("Steps", 0).volume, 0.4f, 0.6f);
        Assert.InRange(Source("Steps", 1).volume, 0.4f, 0.6f);

        TestScene.Frames(10);
        Assert.Equal(0.0f, Source("Steps", 0).volume); // stopped, then queued again after the second clip
        Assert.Equal(1.0f, Source("Steps", 1).volume);
    }

    [Fact]
    public void LoopSoundsChainUntilALoopingSound()
    {
        // Intro plays first, and 51 frames, about 1.02 s, pass its 1 s entry, so A follows. A
        // loops, so 250 more frames, about 5 s, still find A playing and Intro not back.
        m_Audio.LoopSounds("Music", new string[] { "Intro", "A" }, new float[] { 1.0f, 4.0f }, -1.0f);
        Assert.True(m_Audio.IsPlaying("Intro"));

        TestScene.Frames(51);
        Assert.False(m_Audio.IsPlaying("Intro"));
        Assert.True(m_Audio.IsPlaying("A"));

        TestScene.Frames(250);
        Assert.True(m_Audio.IsPlaying("A"));
        Assert.False(m_Audio.IsPlaying("Intro"));
    }

    [Fact]
    public void DistanceFadePitchAndPan()
    {
        Transform listener = new GameObject("Listener").transform;
        Transform emitter = new GameObject("Emitter").transform;
        emitter.position = new Vector3(2.0f, 0.0f, 0.0f);
        m_Audio.PlaySound("A");
        // The emitter is 2 units from the listener, between the 1 and 3 passed here; the asserted
        // 0.5 is (3 − 2) / (3 − 1).
        m_Audio.FadeFromDistance("A", listener, emitter, 1.0f, 3.0f);
        m_Audio.SetPitch("Steps", 1.5f);
        m_Audio.SetStereoPan("Steps", -1.0f);

        TestScene.Frames(1);

        Assert.Equal(0.5f, Source("A").volume, 3);
        // Pitch and pan are read on Steps' second source, which shows the setting reaches beyond
        // the first.
        Assert.Equal(1.5f, Source("Steps", 1).pitch);
        Assert.Equal(-1.0f, Source("Steps", 1).panStereo);
    }
}
