using UnityEngine;
using UnityEngine.Serialization;

//Stores a list of sounds and the settings for them
[System.Serializable]
public class SoundContainer
{
    /// <summary>
    /// The name that is used to access the sound or sound container.
    /// </summary>
    public string Name{get{return name;}}

    [SerializeField]
    private string name;

    /// <summary>
    /// The renamed field keeps values serialized under its old name.
    /// </summary>
    [Tooltip("The minimum interval between sounds")]
    [FormerlySerializedAs("coodlown")]
    [SerializeField, Range(0.0f, 1.0f)]
    private float cooldown;

    [SerializeField]
    public AudioClipData audioClip;

    private float lastTimePlayed;

    public void Init()
    {
        // Makes sure the first Play passes the cooldown check.
        lastTimePlayed = -1;
    }

    /// <summary>
    /// Plays the sound. You can also optionally supply a volume and pitch multiplier.
    /// </summary>
    public AudioSource Play(bool music = false, float volume = 1, float pitch = 1)
    {
        AudioSource returnSource = null;
        // Uses unscaled time, so the cooldown still runs during pause. When blocked, the method
        // returns null.
        if (cooldown == 0 || Time.unscaledTime > lastTimePlayed + cooldown)
        {
            lastTimePlayed = Time.unscaledTime;
            if (music)
            {
                returnSource = AudioManager.Instance.PlayMusic(audioClip, -1f, true);
            }
            else
            {
                returnSource = AudioManager.Instance.PlaySound(audioClip, volume, pitch);
            }
        }
        return returnSource;
    }

}
