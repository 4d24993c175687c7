using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 引导动画控制器 - 锻造界面
/// 包含按钮抖动、缩放、锁图标淡出等动画效果
/// </summary>
public class GuideAnimator5 : MonoBehaviour
{
    [Header("组件引用")]
    [SerializeField] private Transform button;

    [Header("动画参数")]
    [SerializeField] private Transform target;

    // 动画组合
    private Sequence mainSequence;
    // 按钮的原始缩放
    private Vector3 originalButtonScale;

    private void Awake()
    {
        // 保存初始状态
        if (button != null)
        {
            originalButtonScale = button.localScale;
        }
    }

    // 显示引导
    public void Show()
    {
        this.gameObject.SetActive(true);
    }
    /// <summary>
    /// 播放按钮动画效果
    /// </summary>
    public void PlayButtonAnimation()
    {
        // The button needs a direct child named Lock that carries an Image, because both are
        // looked up on every play.
        var lockObj = button.Find("Lock");
        var lockImage = lockObj.GetComponent<Image>();
        // 停止之前的动画
        if (mainSequence != null && mainSequence.IsActive())
        {
            // Killing the earlier sequence stops two sequences from driving the same button, and a
            // plain Kill does not fire its OnComplete, so the unlock does not run twice.
            mainSequence.Kill();
        }

        // 重置初始状态
        Color lockImageColor = lockImage.color;
        // Alpha goes back to 1 because a finished run faded the lock to 0.
        lockImageColor.a = 1.0f;
        lockImage.color = lockImageColor;
        lockObj.gameObject.SetActive(true);
        // Timeline: the shake lasts 1.2s, and the joined scale runs 4 yoyo loops of 0.3s, also
        // 1.2s. So the 0.8s fade starts at 1.2s and ends at 2.0s.
        button.localScale = originalButtonScale;


        // 创建动画组合
        mainSequence = DOTween.Sequence();

        // 第一个效果：改变局部位置模拟震动
        mainSequence.Append(button.DOShakePosition(1.2f, 15, 20, 90, false));

        // 同时启动第二个动画：缩放动画（放大到原始大小的1.15倍）
        mainSequence.Join(button.DOScale(originalButtonScale * 1.15f, 0.3f).SetLoops(4, LoopType.Yoyo).SetEase(Ease.InOutSine));
        // 锁图标淡出
        mainSequence.Append(lockImage.DOFade(0f, 0.8f).SetEase(Ease.OutCubic));

        // 动画完成后解锁
        mainSequence.OnComplete(() =>
        {

            //  恢复初始状态
            button.localScale = originalButtonScale;

            // 隐藏锁图标
            lockObj.gameObject.SetActive(false);

            // 解锁按钮
            button.GetComponent<ChoicesButton>().SetLock(false);

            // 保存解锁状态
            AppData.saveData.isForgeSmeltUnlock = true;
            // The unlock flag is set before saving so that the write keeps it.
            AppData.SaveData();


            // The smelt action opens only after the unlock is saved.
            UISingleton<UIForge>.Instance.OnClickSmelt();
        });
    }

    // 摆放武器
    public void PlaceWeaponAtSmelt()
    {

    }

    // 赠送金钱
    public void FreeMoney()
    {
        ForgeSmeltBagGrid.Instance.SetFreeOnce();
    }
}
