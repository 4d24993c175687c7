/*
 * Draws a talent-tree connector line that is collapsed to zero width until its parent talent has
 * save data, then grows back to its authored width over 1.5 seconds with a linear DOTween tween.
 * Start records the authored width before any collapse happens, and UpdateData uses that width as
 * the tween target, so UpdateData has to run after Start.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LineScript : MonoBehaviour
{
    public Image line;

    public int parentTalentId;

    private float width;

    private TalentSaveItem saveItem;

    private bool isActive;

    void Start()
    {
        if (line != null)
        {
            RectTransform rt = line.rectTransform;
            width = rt.sizeDelta.x;

            saveItem = TalentManager.LoadTalentSaveDataById(parentTalentId);
            if (saveItem != null)
            {
                isActive = true;
            }
            else
            {
                rt.sizeDelta = new Vector2(0, rt.sizeDelta.y);
                isActive = false;
            }
        }
    }

    void Update()
    {
        
    }

    void playAnim()
    {
        RectTransform rt = line.rectTransform;

        // SetUpdate(true) makes the tween ignore Time.timeScale, so the line still grows while the
        // game is paused.
        rt.DOSizeDelta(new Vector2(width, rt.sizeDelta.y), 1.5f).SetEase(Ease.Linear).SetUpdate(true);
    }

    public void UpdateData()
    {
        if (line == null)
        {
            return;
        }

        RectTransform rt = line.rectTransform;

        saveItem = TalentManager.LoadTalentSaveDataById(parentTalentId);
        if (saveItem != null)
        {
            if (!isActive)
            {
                playAnim();
            }
        }
        else
        {
            rt.sizeDelta = new Vector2(0, rt.sizeDelta.y);
            isActive = false;
        }
    }
}
