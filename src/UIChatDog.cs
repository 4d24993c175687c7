/*
 * Shows a one-letter bubble on demand: ShowChat starts a coroutine that scales Y to 1, sets the
 * fixed letter after the 0.2 s tween, waits 5 s and scales Y back to 0.
 */
using DG.Tweening;
using UnityEngine;

public class UIChatDog : MonoBehaviour
{
    public SpriteRenderer letter0;

    //显示指定字母
    public Sprite letter;
    private float interval = 10;
    private float timer = 0f; // 用于计时的变量
    private float letterDelay = 0.2f; // 每个字母显示的延时时间
    private float scaleDuration = 0.2f; // 物体缩放动画的时长

    void Start()
    {
    }

    void Update()
    {
    }
    public void ShowChat()
    {
        StartCoroutine(ShowLettersSequentially());
    }
    private System.Collections.IEnumerator ShowLettersSequentially()
    {
        // 物体缩放到 Y 轴 1 的动画效果
        transform.DOScaleY(1f, scaleDuration);
        yield return new WaitForSeconds(scaleDuration);


        // 显示第一个字母
        letter0.sprite = letter;
      

        yield return new WaitForSeconds(5);
        //物体缩放到 Y 轴 0 的动画效果
        transform.DOScaleY(0f, scaleDuration);
    }

}
