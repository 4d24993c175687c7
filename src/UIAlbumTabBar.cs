/*
 * Represents one album tab button. Unless the tab is locked, a pointer click is reported through
 * onSelected. Setting IsSelect swaps the title color and background sprite, and setting IsLock
 * shows or hides the lock image.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class UIAlbumTabBar : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private GameObject highlightBox;
    [SerializeField] private List<Sprite> bgSprites = new List<Sprite>();
    [SerializeField] private List<Color> titleColors = new List<Color>();
    [SerializeField] private GameObject imgLock;
    public TextMeshProUGUI txtTitle;
    public Image bgImage;
    public int index;
    public System.Action<UIAlbumTabBar> onSelected;
    private bool isSelect;
    private bool isLock;

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only pointer clicks are blocked by the lock. Callers that invoke the album's tab
        // handling directly bypass this check.
        if (isLock)
        {
            return;
        }
        
        
        onSelected?.Invoke(this);
    }


    public bool IsSelect
    {
        get { return isSelect; }
        set
        {
            isSelect = value;
            if (isSelect)
            {
                highlightBox.SetActive(true);
                // Entry 0 is the normal look and entry 1 is the selected look, so both lists need
                // at least two entries.
                txtTitle.color = titleColors[1];
                bgImage.sprite = bgSprites[1];
            }
            else
            {
                highlightBox.SetActive(false);
                txtTitle.color = titleColors[0];
                bgImage.sprite = bgSprites[0];
            }
        }
    }

    public bool IsLock
    {
        get { return isLock; }
        set
        {
            isLock = value;
            if (isLock)
            {
                imgLock.SetActive(true);
            }
            else
            {
                imgLock.SetActive(false);
            }
        }
    }
    void Start()
    {
        // Starts an endless pulse on the highlight box that keeps running when the time scale is
        // 0. IsSelect only toggles the box's visibility, so the pulse plays whenever the box is
        // shown.
        highlightBox.transform.DOScale(1.05f, 0.3f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetUpdate(true);
    }

    void Update()
    {
    }
}
