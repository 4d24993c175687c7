/*
 * Plays two guide animations with DOTween. PlayButtonAnimation shakes and pulses the button, then
 * fades its "Lock" child, and afterwards unlocks reforging, saves, and opens reforge.
 * PlaceWeaponAtSmelt moves the current guide weapon onto the target and swaps it for a new item in
 * the reforge grid. Awake records the button's scale, which the animations later reset to.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GuideAnimator6 : MonoBehaviour
{
    /// <summary>
    /// Needs a child named "Lock" with an Image, plus a ChoicesButton component.
    /// </summary>
    [SerializeField] private Transform button;
    [SerializeField] private Transform target;
    private Sequence mainSequence;
    private Vector3 originalButtonScale; // 原始缩放保存

    private void Awake()
    {
        // 在第一帧初始化保存原始缩放
        if (button != null)
        {
            originalButtonScale = button.localScale;
        }
       
    }
    public void Show()
    {
        gameObject.SetActive(true);
    }
    public void PlayButtonAnimation()
    {
        Transform lockObj = button.Find("Lock");
        Image lockImage = lockObj.GetComponent<Image>();

        // 停止之前的动画
        if (mainSequence != null && mainSequence.IsActive())
        {
            // Kill without completing skips OnComplete, so an interrupted run never unlocks or
            // saves.
            mainSequence.Kill();
        }

        // 初始化状态
        lockImage.color = new Color(lockImage.color.r, lockImage.color.g, lockImage.color.b, 1f);
        lockObj.gameObject.SetActive(true);
        button.localScale = originalButtonScale;

        // 创建主动画序列
        mainSequence = DOTween.Sequence();

        // The shake and the joined 4 × 0.3s yoyo both take 1.2s, and an even loop count ends at
        // the original scale. The 0.8s fade then follows, for 2.0s in total.
        mainSequence.Append(button.DOShakePosition(1.2f, 15f, 20, 90, false, true))
                    .Join(button.DOScale(originalButtonScale * 1.15f, 0.3f)
                        .SetLoops(4, LoopType.Yoyo)
                        .SetEase(Ease.InOutSine))
                    .Append(lockImage.DOFade(0, 0.8f).SetEase(Ease.OutCubic))
                    .OnComplete(() =>
                    {
                        button.localScale = originalButtonScale;


                        lockObj.gameObject.SetActive(false);
                        button.GetComponent<ChoicesButton>().SetLock(false);
                        AppData.saveData.isForgeReforgeUnlock = true;
                        AppData.SaveData();
                        UISingleton<UIForge>.Instance.OnClickReforge();
                    });

    }

    public void PlaceWeaponAtSmelt()
    {
        BagItem item = AppData.guideCurForgeWeapon;
        item.transform.DOMove(target.transform.position, 1).OnComplete(() =>
        {
            // A fresh item is built from the same base, then the moved one is removed and
            // destroyed.
            BagItem bagItemNew = ForgeReforgeBagGrid.Instance.AddItem(item.BagItemBase);
            AudioManager.Instance.PlaySound(AudioHash.Item_Place);
            item.curBagGrid.RemoveItem(item);
            Destroy(item.gameObject);
            // Six 0.3s yoyo loops take 1.8s, and the scale is then forced back to one.
            bagItemNew.transform.DOScale(1.2f, 0.3f).SetEase(Ease.InOutSine).SetLoops(6, LoopType.Yoyo).OnComplete(() =>
            {
                bagItemNew.transform.localScale = Vector3.one;
            });
        });
    }
    public void FreeMoney()
    {
    }
}
