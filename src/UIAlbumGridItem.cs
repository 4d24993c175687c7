/*
 * Represents one album grid cell. It holds the icon, display name and position index, and reports
 * pointer clicks and submit events through onSelected. Selection shows a pulsing frame, and
 * gamepad or keyboard selection shares the same IsSelect state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class UIAlbumGridItem : MonoBehaviour, IPointerClickHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
{
    [SerializeField] private GameObject selectImg;
    public Image iconLock;
    public Image icon;
    public string locName;
    public int index;
    public System.Action<UIAlbumGridItem> onSelected;
    private bool isSelect;

    public void OnPointerClick(PointerEventData eventData)
    {
        onSelected?.Invoke(this);
    }

    public bool IsSelect
    {
        get { return isSelect; }
        set
        {
            isSelect = value;
            // DOKill stops any earlier pulse first, so tweens don't stack. SetUpdate(true) keeps
            // the loop running when the time scale is 0.
            if (isSelect)
            {   
                selectImg.SetActive(true);
                selectImg.transform.DOKill();
                selectImg.transform.DOScale(1.05f, 0.3f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine)
					.SetUpdate(true);
            }
            else
            {
                selectImg.transform.DOKill();
                selectImg.SetActive(false);
			}
        }
    }

    // 手柄/键盘导航：EventSystem 走到这里时视觉高亮，与单击共用同一份 IsSelect 状态
    public void OnSelect(BaseEventData eventData)
    {
        // Changes only the highlight. Unlike click and submit, it does not invoke onSelected.
        IsSelect = true;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        IsSelect = false;
    }

    public void OnSubmit(BaseEventData eventData)
    {
        onSelected?.Invoke(this);
    }

    public void InitData(Sprite sp, string name)
    {
        icon.sprite = sp;
        locName = name;
    }

    void Start()
    {
    }

    void Update()
    {
    }

    public void UpdateSize()
    {
        // Uses a 42-pixel threshold. A 32×32 sprite is shown at native size, while a 64×32 sprite
        // keeps its aspect ratio inside the existing rect.
        if (icon == null || icon.sprite == null)
        {
            return;
        }

        float spriteWidth = icon.sprite.rect.width;
        float spriteHeight = icon.sprite.rect.height;

        // 设置目标显示尺寸
        float targetDisplayWidth = 42;
        float targetDisplayHeight = 42;

        // 如果原图尺寸大于目标尺寸，设置 preserveAspect 为 true 并返回
        if (spriteWidth > targetDisplayWidth || spriteHeight > targetDisplayHeight)
        {
            icon.preserveAspect = true;

            return;
        }

        icon.preserveAspect = false;

        icon.SetNativeSize();
    }
}
