/*
 * Plays a repeating speech bubble. Start loads the letter sprites and runs the sequence once, and
 * Update restarts it every interval seconds. Each run waits delay, clears the four letter
 * renderers and scales Y up. It then fires the "magic" trigger if an Animator is set, and fills
 * the letters 0.2 s apart with the fixed letter or a random loaded sprite. Finally it holds for 5
 * s and scales Y back to 0.
 */
using DG.Tweening;
using UnityEngine;

public class UIChat : MonoBehaviour
{
    public SpriteRenderer letter0, letter1, letter2, letter3;

    //显示指定字母
    public Sprite letter;
    public float delay = 2f; // 延时时间
    public Animator magic;
    private Sprite[] letterSprites; // 存储字母贴图的数组
    private float interval = 15;
    private float timer = 0f; // 用于计时的变量
    private float letterDelay = 0.2f; // 每个字母显示的延时时间
    private float scaleDuration = 0.2f; // 物体缩放动画的时长

    void Start()
    {
        letterSprites = Resources.LoadAll<Sprite>($"Sprites/NPC_5_Letter");
        StartCoroutine(ShowLettersSequentially());
    }

    void Update()
    {
        // 更新计时器
        timer += Time.deltaTime;

        // 如果计时器达到指定的延时时间，则重新显示字母
        if (timer >= interval)
        {
            // With the defaults one run waits 2 + 0.2 + 0.6 + 5 = 7.8 s, which is below the 15 s
            // interval, so a new run starts only after the previous one has finished waiting.
            StartCoroutine(ShowLettersSequentially());
            // 重置计时器
            timer = 0f;
        }
    }
    private System.Collections.IEnumerator ShowLettersSequentially()
    {
        yield return new WaitForSeconds(delay);
        // 初始化所有字母为空
        letter0.sprite = null;
        letter1.sprite = null;
        letter2.sprite = null;
        letter3.sprite = null;
        // 物体缩放到 Y 轴 1 的动画效果
        transform.DOScaleY(1f, scaleDuration);
        yield return new WaitForSeconds(scaleDuration);

        // 如果存在魔法动画，则播放魔法动画
        if (magic != null)
        {
            magic.SetTrigger("magic");
        }

        // 显示第一个字母
        letter0.sprite = letter ? letter : letterSprites[Random.Range(0, letterSprites.Length)];
        yield return new WaitForSeconds(letterDelay);

        // 显示第二个字母
        letter1.sprite = letter ? letter : letterSprites[Random.Range(0, letterSprites.Length)];
        yield return new WaitForSeconds(letterDelay);

        // 显示第三个字母
        letter2.sprite = letter ? letter : letterSprites[Random.Range(0, letterSprites.Length)];
        yield return new WaitForSeconds(letterDelay);

        // 显示第四个字母
        letter3.sprite = letter ? letter : letterSprites[Random.Range(0, letterSprites.Length)];

        yield return new WaitForSeconds(5);
        //物体缩放到 Y 轴 0 的动画效果
        transform.DOScaleY(0f, scaleDuration);
    }

}
