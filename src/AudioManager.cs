/* 
  Audio pooling & mixer
  按需扩容 + 上限保护 + BGM 音量压平(ducking)支持
*/
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

/// <summary>
/// Persistent singleton owning the mixer volume controls, a growable pool of SFX sources, and two
/// music sources that swap roles for cross-fades.
/// </summary>
public class AudioManager : MonoBehaviour
{
    // ============ Singleton ============
    public static AudioManager Instance { get; private set; }

    // ============ Mixer & DB ============
    [Header("Mixer Groups")]
    [SerializeField] private AudioMixerGroup masterGroup;
    [SerializeField] private AudioMixerGroup musicGroup;
    [SerializeField] private AudioMixerGroup sfxGroup;

    public AudioDatabase db;
    
    // ============ Pool ============
    [Header("Pool")]
    [SerializeField] private int initialPoolSize = 16;   // 预热数量
    [SerializeField] private int maxPoolSize     = 48;   // 上限
    /// <summary>
    /// Round-robin cursor used only when the pool is full and every source is playing; it picks
    /// which source to cut off next.
    /// </summary>
    private int poolIndex = 0;                           // 兜底轮询

    // ============ Music ============
    [Header("Music")]
    [SerializeField] private float defaultFadeTime = 1f;

    /// <summary>
    /// Keyed by each SoundContainer's Name.GetHashCode(), the same value the AudioHash fields hold.
    /// </summary>
    private Dictionary<int, SoundContainer> soundHashMap = new Dictionary<int, SoundContainer>();
    private readonly List<AudioSource> pool      = new();
    /// <summary>
    /// Idle SFX sources: a source is queued when it is created and again once RecycleWhenDone sees
    /// it stop, and it leaves the queue when GetPooledSource hands it out.
    /// </summary>
    private readonly Queue<AudioSource> recyclable = new();
    /// <summary>
    /// musicA and musicB swap roles on each PlayMusic call, and activeMusic points at the one most
    /// recently started.
    /// </summary>
    private AudioSource musicA, musicB, activeMusic;
    private Coroutine  musicFadeCo;
    
    private bool musicDucked;
    // ==== 音量状态 ====
    private float musicUserVolume01   = 0.5f;   // 用户设置（0-1线性）
    /// <summary>
    /// While ducked, the effective music level is musicUserVolume01 times this factor; for example
    /// 0.5 × 0.2 = 0.1, which is −20 dB after Lin2dB.
    /// </summary>
    private float activeDuckMultiplier = 1f;    // 非压平=1，压平=目标倍率
    
    // =====================================================

    private void Awake()
    {
        // This overwrites the serialized cap on every Awake, so the Inspector value of maxPoolSize
        // is replaced by 128.
        maxPoolSize = 128;
        if (Instance)
        {
            // A duplicate destroys itself before subscribing or creating sources; its OnDestroy
            // then skips unsubscribing because it never became Instance.
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        gameObject.AddComponent<AudioListener>();
        SceneManager.sceneLoaded += OnSceneLoaded;
        Init();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Each scene load clears any ducking but keeps the user's music volume.
        musicDucked = false;
        activeDuckMultiplier = 1f;
        ApplyMusicMixerVolume();
    }
    /* ---------- Init ---------- */

    public void Init()
    {
        // Each call rebuilds the map and adds initialPoolSize more pooled sources plus two new
        // music sources.
        db.Init();
        soundHashMap.Clear();
        foreach (var soundc in db.Sounds)
        {
            soundc.Init();
            // When two names produce the same hash, the first sound is kept; the later one is only
            // logged and cannot be played by hash.
            int soundHash = soundc.Name.GetHashCode();
            if (!soundHashMap.ContainsKey(soundHash))
            {
                soundHashMap.Add(soundHash, soundc);
            }
            else
            {
                Debug.LogWarning($"Duplicate sound hash: {soundHash} from name {soundc.Name}");
            }
        }
        for (int i = 0; i < initialPoolSize; i++)
            CreatePooledSource($"SFX_{i}");

        musicA = CreateMusicSource("Music_A");
        musicB = CreateMusicSource("Music_B");
        activeMusic = musicA;
    }

    /* ---------- SFX ---------- */
    public SoundContainer GetSoundByHash(int soundHash)
    {
        if (soundHashMap.TryGetValue(soundHash, out var container))
            return container;
        return null;
    }
    /// <summary>
    /// 播放音效
    /// </summary>
    /// <param name="soundHash">音效ID </param>
    /// <param name="volumeMul">音量乘数</param>
    /// <param name="pitchMul">音高乘数 两个乘数会跟音量的一起相乘</param>
    /// <returns></returns>
    public AudioSource PlaySound(int soundHash, float volumeMul = 1, float pitchMul = 1)
    {
        if (soundHashMap.TryGetValue(soundHash, out var container))
            return container.Play(false,volumeMul,pitchMul);
        return null;
    }

    public AudioSource PlaySound(string soundName, float volumeMul = 1, float pitchMul = 1)
    {
        // The name is hashed the same way as in Init, so this finds the same container as
        // PlaySound(AudioHash.X) for that name.
        int soundHash = soundName.GetHashCode();
        if (soundHashMap.TryGetValue(soundHash, out var container))
            return container.Play(false, volumeMul, pitchMul);
        return null;
    }
    public AudioSource PlaySound(AudioClipData clipData, float volMul = 1, float pitchMul = 1)
    {
        var src = GetPooledSource();
        src.clip        = clipData.AudioClip;
        src.volume      = clipData.Volume * volMul;
        src.pitch       = clipData.Pitch * pitchMul;
        src.loop        = false;
        src.Play();
        // Requeues the source once it stops; loop is forced off above, so that moment does come.
        StartCoroutine(RecycleWhenDone(src));
        return src;
    }

    /* ---------- Music ---------- */

    public AudioSource PlayMusic(AudioClipData clipData, float fadeTime = -1f, bool loop = true)
    {
        // A negative value selects defaultFadeTime while 0 is kept. With 0, CrossFade skips its
        // loop, the old track stops at once, and the new one keeps its clip volume.
        fadeTime = fadeTime < 0 ? defaultFadeTime : fadeTime;

        var next = (activeMusic == musicA) ? musicB : musicA;
        next.clip   = clipData.AudioClip;
        next.loop   = loop;
        next.volume = clipData.Volume;
        next.pitch = clipData.Pitch;
        next.Play();

        // A fade still running is cancelled; its fading-out source is the one just reused as next,
        // so it is not left playing half-faded.
        if (musicFadeCo != null) StopCoroutine(musicFadeCo);
        musicFadeCo = StartCoroutine(CrossFade(activeMusic, next, fadeTime));
        activeMusic = next;
        return next;
    }

    public void StopMusic(float fadeTime = 0.5f)
    {
        if (musicFadeCo != null) StopCoroutine(musicFadeCo);
        var other = (activeMusic == musicA) ? musicB : musicA;
        // Fades out both sources when a cross-fade was cut short, because stopping the coroutine
        // would otherwise leave the outgoing source playing.
        if (other.isPlaying) StartCoroutine(FadeOutAndStop(other, fadeTime));
        StartCoroutine(FadeOutAndStop(activeMusic, fadeTime));
    }
    
    //最小播放音量
    public void MinMusicVolume(float volume)
    {
        musicDucked = true;
        // Stays in force until RestoreMusicVolume or the next scene load; a later SetMusicVolume
        // keeps the duck factor applied.
        activeDuckMultiplier = Mathf.Clamp01(volume); // 0.1f ~ 0.3f 推荐
        ApplyMusicMixerVolume();

    }
    // —— 还原 —— //
    public void RestoreMusicVolume()
    {
        musicDucked = false;
        activeDuckMultiplier = 1f;
        ApplyMusicMixerVolume();

    }

    //设置总音量
    public void SetMasterVolume(float linear01)
    {
        masterGroup.audioMixer.SetFloat("MasterVolume", Lin2dB(linear01));
    }
    // 设置音乐音量
    public void SetMusicVolume(float linear01)
    {
        musicUserVolume01 = Mathf.Clamp01(linear01);
        ApplyMusicMixerVolume();

    }
    
    //设置音效音量
    public void SetSFXVolume(float linear01)
    {
        sfxGroup.audioMixer.SetFloat("SFXVolume", Lin2dB(linear01));
    }

    // ---------------------------------------------------

    private void ApplyMusicMixerVolume()
    {
        float v = musicUserVolume01 * (musicDucked ? activeDuckMultiplier : 1f);
        musicGroup.audioMixer.SetFloat("BGMVolume", Lin2dB(v));
    }
    // 线性(0-1) → dB (-80 ~ 0)
    private static float Lin2dB(float linear)
    {
        // Clamping to 0.0001 maps 0 to −80 dB, the mixer's floor, instead of log10(0); a value of
        // 1 maps to 0 dB.
        return Mathf.Log10(Mathf.Clamp(linear, 0.0001f, 1f)) * 20f;
    }

    /* ---------- Pool ---------- */
    // 初始普通音效
    private AudioSource CreatePooledSource(string goName)
    {
        var go  = new GameObject(goName) { transform = { parent = transform } };
        var src = go.AddComponent<AudioSource>();
        src.playOnAwake = false;
        src.outputAudioMixerGroup = sfxGroup;
        pool.Add(src);
        recyclable.Enqueue(src);
        return src;
    }
    //音乐
    private AudioSource CreateMusicSource(string goName)
    {
        var go  = new GameObject(goName) { transform = { parent = transform } };
        var src = go.AddComponent<AudioSource>();
        src.playOnAwake = false;
        src.loop = true;
        src.outputAudioMixerGroup = musicGroup;
        return src;
    }
    //获取普通音效
    private AudioSource GetPooledSource()
    {
        /* 1. 优先走空闲队列 */
        if (recyclable.Count > 0) return recyclable.Dequeue();

        /* 2. 按需创建 */
        if (pool.Count < maxPoolSize)
            return CreatePooledSource($"SFX_{pool.Count}");

        /* 3. 已达上限：找任意一个“未在播放”的直接复用，避免卡顿 */
        foreach (var s in pool)
            if (!s.isPlaying) return s;          // 若有已停止的，最好

        // 全都在播——强制顶替
        var toSteal   = pool[poolIndex];
        // Reached only when the pool holds maxPoolSize sources and all of them are playing. The
        // cursor cycles through 0…Count−1 and wraps, so successive steals hit different sources.
        poolIndex     = (poolIndex + 1) % pool.Count;
        toSteal.Stop();
        return toSteal;
    }

    private IEnumerator RecycleWhenDone(AudioSource src)
    {
        yield return new WaitWhile(() => src.isPlaying);
        recyclable.Enqueue(src);
    }

    /* ---------- Music Helper ---------- */

    private IEnumerator CrossFade(AudioSource from, AudioSource to, float time)
    {
        var t = 0f;
        // tv is the clip's target volume. The incoming source rises with the elapsed fraction a
        // and is capped at tv; for example, with tv 0.6 over 1 s it reaches 0.6 at 0.6 s.
        var tv = to.volume;
        while (t < time)
        {
            t += Time.unscaledDeltaTime; // 忽略暂停
            var a = t / time;
            // The outgoing level is 1 − a whatever its starting volume; once a reaches 1 it is 0
            // and the loop ends.
            from.volume = 1f - a;
            if (a > tv)
            {
                to.volume = tv;
            }
            else
            {
                to.volume = a;
            }

            yield return null;
        }
        from.Stop();
    }

    private IEnumerator FadeOutAndStop(AudioSource src, float time)
    {
        // Lerps down from the current volume, so a source at 0.3 reaches 0 after exactly time
        // seconds; with a time of 0 it stops at once.
        var startVol = src.volume;
        var t = 0f;
        while (t < time)
        {
            t += Time.unscaledDeltaTime; // 忽略暂停
            src.volume = Mathf.Lerp(startVol, 0f, t / time);
            yield return null;
        }
        src.Stop();
    }
}
