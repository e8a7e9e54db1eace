using UnityEngine;

public class BGMusicController : MonoBehaviour
{
    public float startingVol;
    private AudioSource music;
    private bool fading;
    private float fadeFrom, fadeTo, fadeDuration, fadeTime;

    void Start()
    {
        music = GetComponent<AudioSource>();
        startingVol = music.volume;
    }

    // Unscaled time, so the fade is not slowed by the hit slow-motion.
    void Update()
    {
        if (fading) {
            fadeTime += Time.unscaledDeltaTime;
            music.volume = Mathf.Lerp(fadeFrom, fadeTo, fadeTime / fadeDuration);
            fading = fadeTime < fadeDuration;
        }
    }

    public void setVolume(float vol)
    {
        music.volume = vol;
    }

    // Called every frame by Player: a fade already running, or one already done, is left alone.
    public void fadeVol(float from, float to, float duration)
    {
        if (fading || music.volume == to) return;
        fading = true;
        fadeFrom = from;
        fadeTo = to;
        fadeDuration = duration;
        fadeTime = 0;
    }

    public void setFading(bool fade)
    {
        fading = fade;
    }
}
