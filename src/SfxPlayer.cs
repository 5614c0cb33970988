/*
 * Plays the app's UI sound effects and background music from one persistent object. Awake keeps
 * the first instance alive across scene loads and exposes it through the static field, which every
 * static helper and click listener reads. setupSounds attaches hover and click listeners to a
 * GameObject's EventTrigger, and each listener plays its clip from a short-lived positioned
 * AudioSource. Background music fades in or out over two seconds through LeanTween.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class SfxPlayer : MonoBehaviour {
    private float maxVolume = 0.6f;
    public static SfxPlayer instance;

    public AudioClip tap;
    public AudioClip hover;
    public AudioSource bgm;

    private void Awake()
    {
        // A second copy, for example one placed in a later scene, is destroyed at once so only the
        // first instance ever plays sounds.
        if (instance)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
    }

    /// <summary>
    /// Requires Awake to have set the instance and a tap clip to be assigned.
    /// </summary>
    public static float getTapLength()
    {
        return instance.tap.length;
    }

    public void startBgm()
    {
        if (bgm.isPlaying)
            return;
        // The fade starts from silence, so volume is zeroed before Play to avoid a one-frame burst
        // at full volume.
        bgm.volume = 0;
        bgm.Play();
        fadeBgm(maxVolume);
    }

    public void stopBgm()
    {
        if (!bgm.isPlaying)
            return;
        fadeBgm(0);
    }

    private void fadeBgm(float toVolume)
    {
        // The start value is derived rather than read from the source: fading to 0.6 runs 0 to
        // 0.6, and fading to 0 runs 0.6 to 0, over 2 seconds.
        LeanTween.value(maxVolume - toVolume, toVolume, 2f).setOnUpdate(((val) => {
            bgm.volume = val;
        })).setOnComplete((() => {
            // Only a fade that ends at zero stops playback, so a completed fade-in leaves the
            // music playing.
            if (bgm.volume == 0)
            {
                bgm.Stop();
            }
        }));
    }

    private void playAtPoint(AudioClip clip, GameObject caller)
    {
        AudioSource source = new GameObject().AddComponent<AudioSource>();
        source.transform.position = caller.transform.position;
        // A blend of 0.9 makes the sound mostly 3D, heard from the caller's position.
        source.spatialBlend = 0.9f;
        source.PlayOneShot(clip, 1f);
        // The coroutine runs on this persistent object, so the temporary source is removed after
        // the clip length even if the caller is destroyed.
        StartCoroutine(destroyWhenDone(clip, source));
    }

    private IEnumerator destroyWhenDone(AudioClip clip, AudioSource src)
    {
        yield return new WaitForSeconds(clip.length);
        Destroy(src.gameObject);
    }

    public static void setupSounds(GameObject source)
    {
        SfxPlayer.setupSoundOnHover(source);
        SfxPlayer.setupSoundOnClick(source);
    }

    private static void setupSoundOnHover(GameObject source)
    {
        SfxPlayer.setupSound(SfxPlayer.instance.hover, EventTriggerType.PointerEnter, source);
    }

    private static void setupSoundOnClick(GameObject source)
    {
        SfxPlayer.setupSound(SfxPlayer.instance.tap, EventTriggerType.PointerClick, source);
    }

    /// <summary>
    /// Each call appends a new entry, so calling setupSounds twice on one object makes every hover
    /// or click play twice.
    /// </summary>
    private static void setupSound(AudioClip clip, EventTriggerType ett, GameObject source)
    {
        EventTrigger trigger = source.GetComponent<EventTrigger>();

        if (trigger == null)
        {
            trigger = source.AddComponent<EventTrigger>();
        }

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = ett;
        entry.callback.AddListener((eventData) => { SfxPlayer.instance.playAtPoint(clip, source); });

        trigger.triggers.Add(entry);
    }

}
