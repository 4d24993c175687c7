/*
 * Controls one selectable mode tile on the level selection screen, with index as the tile's slot
 * on the map. The background sprite is loaded from Resources by map index and slot. Update reloads
 * it whenever AppData.curMapIndex differs from the map it last loaded. The boss icon shows when
 * the map level entry for this slot's level, at that level's saved disease level, has a boss.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISelectLevelBoard : UISingleton<UISelectLevelBoard>,IPointerEnterHandler,IPointerExitHandler
{
    [SerializeField]
    private GameObject select;
    [SerializeField]
    private GameObject mask;
    [SerializeField]
    private int index;
    [SerializeField]
    private UISelectLevel uISelectLevel;
    [SerializeField]
    private GameObject bossIcon;
    [SerializeField]
    private Image map;

    private int _lastMapIndex = int.MinValue;

    private void OnEnable()
    {
        _lastMapIndex = int.MinValue;
        RefreshMapSprite();
        RefreshBossIconVisibility();
    }

    private void Update()
    {
        // Polled each frame. RefreshMapSprite stores the map it loaded for, so a map change
        // triggers one load.
        if (AppData.curMapIndex != _lastMapIndex)
        {
            RefreshMapSprite();
        }
    }

    public void RefreshMapSprite()
    {
        if (map == null) return;
        _lastMapIndex = AppData.curMapIndex;
        // Map 1, slot 2 loads "Sprites/bg_map1_2"; if no such sprite exists, the previous one
        // stays.
        string spriteName = $"bg_map{AppData.curMapIndex}_{index}";
        Sprite sprite = Resources.Load<Sprite>("Sprites/" + spriteName);
        if (sprite != null)
        {
            map.sprite = sprite;
        }
    }

    public void SetActive(bool active)
    {
        select.SetActive(active);
        mask.SetActive(active);
    }

    private int GetLevelIdForThisDifficultyMode()
    {
        // Returns a zero-based level: the slot itself on map 0 and slot + 3 on map 1. On map 2 the
        // result is -1, which hides the boss icon. Callers add 1 to get the level id.
        int mapIndex = AppData.curMapIndex;
        if (mapIndex == 0)
            return index;
        if (mapIndex == 1)
            return index + 3;
        if (mapIndex == 3)
            return index + 7;
        return -1;
    }

    private int ComputeDiseaseLevel(int levelId)
    {
        // Same band lookup as the selection screen's per-level computation, on the saved factors
        // of level levelId + 1: the first band whose Exp exceeds the total, or the last band on an
        // exact match.
        LastPlayInfo lastPlayInfo = AppData.GetLastPlayInfo(levelId + 1);
        int totalUpgrade = lastPlayInfo.curEnemyAttack + lastPlayInfo.curEnemyHp
            + lastPlayInfo.curExpReduce + lastPlayInfo.curDamageReduce + lastPlayInfo.curHpReduce;

        if (Singleton<DataSource>.Instance == null || Singleton<DataSource>.Instance.mapLevelStageDatabase == null)
            return 0;

        MapLevelStageData data = Singleton<DataSource>.Instance.mapLevelStageDatabase.GetData(levelId + 1);
        int result = 0;

        for (int i = 0; i < data.LevelStageExps.Count; i++)
        {
            if (totalUpgrade == 0)
                break;

            if (totalUpgrade < data.LevelStageExps[i].Exp)
            {
                result = data.LevelStageExps[i].Level;
                break;
            }
            if (i == data.LevelStageExps.Count - 1 && totalUpgrade == data.LevelStageExps[i].Exp)
            {
                result = data.LevelStageExps[i].Level;
                break;
            }
        }
        return result;
    }

    public void RefreshBossIconVisibility()
    {
        if (bossIcon == null) return;
        if (Singleton<DataSource>.Instance == null || Singleton<DataSource>.Instance.mapLevelDatabase == null)
        {
            bossIcon.SetActive(false);
            return;
        }
        int levelId = GetLevelIdForThisDifficultyMode();
        if (levelId < 0)
        {
            bossIcon.SetActive(false);
            return;
        }
        int diseaseLevel = ComputeDiseaseLevel(levelId);
        MapLevelData data = null;
        // A level and disease pair missing from the database is caught and treated as having no
        // boss.
        try
        {
            data = Singleton<DataSource>.Instance.mapLevelDatabase.GetData(levelId + 1, diseaseLevel);
        }
        catch (System.Collections.Generic.KeyNotFoundException)
        {
            data = null;
        }
        bossIcon.SetActive(data != null && data.HasBoss);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
       
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }
}
