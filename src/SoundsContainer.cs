/*
 * Plays a random clip variant through AudioManager, as music or as SFX, and ignores calls that
 * arrive within the cooldown of the last play, measured in unscaled time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

[System.Serializable]
public class SoundsContainer
{
    [Tooltip("The minimum interval between sounds")]
    [SerializeField,FormerlySerializedAs("coodlown"), Range(0, 1)]
    private float cooldown = 0;
    public List<AudioClipData> audioClips;
    private float lastTimePlayed = 0;
    public void Init()
    {
        lastTimePlayed = -1 ;
    }
    public AudioSource Play(bool music = false)
    {
        AudioSource audioSource = null;
        // After Init, lastTimePlayed is −1, so the first call plays; for example, with a cooldown
        // of 0.2 and a play at 3.0, calls are ignored until after 3.2.
        if (lastTimePlayed == 0 || Time.unscaledTime > lastTimePlayed + cooldown)
        {
            var random = audioClips[Random.Range(0, audioClips.Count)];
            if (music)
            {
                audioSource = AudioManager.Instance.PlayMusic(random);
            }
            else
            {
                audioSource = AudioManager.Instance.PlaySound(random);
            }
            lastTimePlayed = Time.unscaledTime;
        }
        return audioSource;
    }
}
