using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores all sounds and music in the game. You can then access them using their name.
/// </summary>
[CreateAssetMenu(fileName = "AudioDatabase", menuName = "Data/Audio Database")]
public class AudioDatabase : ScriptableObject
{
    [SerializeField]
    private List<SoundContainer> sounds;

    [Header("Music")]
    [SerializeField]
    private SoundsContainer music;

    /// <summary>
    /// A list of all the sound containers and their AudioClips.
    /// </summary>
    public List<SoundContainer> Sounds{get{return sounds;}}
    
    /// <summary>
    /// Container of all the music clips.
    /// </summary>
    public SoundsContainer Music{get{return music;}}

    /// <summary>
    /// Initializes the AudioDatabase.
    /// </summary>
    public void Init()
    {
        // Only the music container is initialised here. The entries in sounds need their own Init
        // calls.
        music.Init();
    }

}
