/*
 * Shows one node of the talent tree: its icon, lit level pips, a pulsing highlight for
 * disable-type talents, a closed state when a listed conflicting talent is owned, and a lock in
 * demo mode for talents outside the demo list. Start loads the static talent data once and calls
 * UpdateData, which re-reads the save entry and is what refreshes the node after talents change.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;


public class TalentItemScript : MonoBehaviour
{
    public UITalent talentScript;
    public int talentId;
    public TalentType type;
    public Image activeImage;
    public Image icon;
    public GameObject talentSelect;
    public Image[] active;
    public int[] unlockIds;
    /// <summary>
    /// 锁的图标
    /// </summary>
    public Image lockImage;
    TalentEffectData item;
    TalentSaveItem saveItem;
    /// <summary>
    /// Set by UpdateData when any talent in ClosedTalentIds has a save entry; keeps its previous
    /// value when that list is empty.
    /// </summary>
    bool isClosed = false;

    void Start()
    {
        // A talentId of 0 leaves the node unconfigured: no data is loaded and UpdateData is not
        // called from here.
        if (talentId != 0)
        {
            item = TalentManager.GetTalentEffectData(talentId);
            icon.sprite = item.icon;

            if (type == TalentType.Normal || type == TalentType.Enable)
            {
                for (int i = 0; i < item.talentEffectLevels.Length; i++)
                {
                    // Reveals one level slot per configured level, named Level1 through LevelN
                    // under LevelBox.
                    transform.Find("LevelBox/Level" + (i + 1)).gameObject.SetActive(true);
                }

            }

            UpdateData();
        }

    }

    void Update()
    {
        
    }

    public void SetSelected(bool val)
    {
        talentSelect.SetActive(val);
    }

    public bool IsClosed()
    {
        return isClosed;
    }

    public void UpdateData()
    {
        saveItem = TalentManager.LoadTalentSaveDataById(talentId);
        if (saveItem != null)
        {
            if (type == TalentType.Disable)
            {
                activeImage.gameObject.SetActive(true);

                // Loops forever (-1): fade in over 1 s, hold 3 s, fade out over 1 s, on unscaled
                // time so it keeps pulsing while paused.
                Sequence seq = DOTween.Sequence();
                seq.Append(activeImage.DOFade(1f, 1f));
                seq.AppendInterval(3f);
                seq.Append(activeImage.DOFade(0f, 1f));
                seq.SetLoops(-1);
                seq.SetUpdate(true);
                seq.Play();
            }
            else
            {
                // Lights one pip per learned level, so active needs at least as many entries as
                // the saved level.
                for (int i = 0; i < saveItem.level; i++)
                {
                    active[i].gameObject.SetActive(true);
                }
            }
        }
        else
        {
            if (type == TalentType.Disable)
            {
                activeImage.gameObject.SetActive(false);
            }
            // With no save entry every pip is switched off, which also clears pips lit before a
            // reset.
            for (int i = 0; i < active.Length; i++)
            {
                active[i].gameObject.SetActive(false);
            }
        }
        if (item.ClosedTalentIds != null && item.ClosedTalentIds.Count > 0)
        {
            isClosed = false;
            for (int i = 0; i < item.ClosedTalentIds.Count; i++)
            {
                //禁止配置一个天赋ID在头像上，肯定会导致这个天赋图标永久关闭
                if (TalentManager.LoadTalentSaveDataById(item.ClosedTalentIds[i]) != null)
                {
                    isClosed = true;
                }
            }

            // A closed talent hides the highlight whether or not it is owned; otherwise the
            // highlight follows whether a save entry exists.
            if (isClosed)
            {
                activeImage.gameObject.SetActive(false);
            }
            else
            {
                if (saveItem != null)
                {
                    activeImage.gameObject.SetActive(true);
                }
                else
                {
                    activeImage.gameObject.SetActive(false);
                }
            }
        }

        // Outside demo mode the lock is always hidden; lockImage may be unassigned, hence the null
        // checks on each branch.
        if (AppData.isDemo)
        {
            //头像不在可解锁的范围内（演示模式），则属于限制
            if (Array.IndexOf(AppData.demoUnLockIds, talentId) < 0 && lockImage != null)
            {
                lockImage.gameObject.SetActive(true);
            }
            else if (lockImage != null)
            {
                lockImage.gameObject.SetActive(false);
            }
        }
        else
        {
            if(lockImage != null)
            {
                lockImage.gameObject.SetActive(false);
            }
        }
    }

}
