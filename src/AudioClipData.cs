/*
 * Pairs a clip with volume and pitch ranges; each read of Volume or Pitch draws a fresh random
 * value between x and y.
 */
using UnityEngine;

[System.Serializable]
public class AudioClipData
{
    [SerializeField] private AudioClip audioClip;

    public AudioClip AudioClip => audioClip;
    public float Volume => Random.Range(volume.x, volume.y);
    public float Pitch => Random.Range(pitch.x, pitch.y);
    [SerializeField] private Vector2 volume = Vector2.one;
    [SerializeField] private Vector2 pitch = Vector2.one;
}
