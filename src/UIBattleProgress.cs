/*
 * Drives a battle progress bar. SetProgress sets the fill and slides the arrow, and through
 * UpdateMineCartsAndBoss it places cart and boss markers at fractions of the bar width. Crossing a
 * marker's fraction plays that marker's exit tween once and spawns a mine cart building near the
 * player. Start picks the marker set before its own first SetProgress call: three fractions with a
 * boss, four without one (adding a cart cloned from the second), and a boss-only tutorial layout
 * while the first guide is unfinished. Reaching 1 sets ScenePlayerData.isTimerFinished, then
 * either runs a guide block or shows the exit and calls StopLevelRand.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIBattleProgress : MonoBehaviour
{
    [SerializeField]
    private Image progress;
    [SerializeField]
    private Transform arrow;
    [SerializeField]
    private Transform mineCart1;
    [SerializeField]
    private Transform mineCart2;
    [SerializeField]
    private Transform mineCart3;
    [SerializeField]
    private Transform boss;
    /// <summary>
    /// Start uses index 0 for levels with a boss and index 1 for levels without one, so both
    /// entries must exist once the first guide is done.
    /// </summary>
    [SerializeField]
    private List<Sprite> bossSprites = new List<Sprite>();
    [SerializeField]
    private float totalTime = 10f;
    private float currentProgress = 0f;
    /// <summary>
    /// Marker fractions in ascending order. The last fraction always belongs to the boss marker,
    /// and hasBoss decides whether three or four are read.
    /// </summary>
    private float[] pValues = new float[] { 0.33f, 0.66f, 1f };
    private bool hasBoss;
    /// <summary>
    /// Counts the carts this bar has spawned; SpawnMineCart compares it with the number of cart
    /// markers.
    /// </summary>
    private int progressMineCartSpawnCount;

    private void Start()
    {
        // Tutorial layout: every cart marker is hidden, which UpdateMineCartsAndBoss reads as
        // "only the boss mark matters".
        if (!AppData.saveData.isGuideFinish1)
        {
            mineCart1.gameObject.SetActive(false);
            mineCart2.gameObject.SetActive(false);
            if (mineCart3 != null)
            {
                mineCart3.gameObject.SetActive(false);
            }
            hasBoss = true;
            pValues = new float[] { 0.33f, 0.66f, 1f };
        }
        else
        {
            MapLevelData data = Singleton<DataSource>.Instance.mapLevelDatabase.GetData(AppData.curMapLevel, AppData.curMapLevelDifficulty);
            hasBoss = data.HasBoss;
            if (hasBoss)
            {
                pValues = new float[] { 0.33f, 0.66f, 1f };
                if (mineCart3 != null)
                {
                    mineCart3.gameObject.SetActive(false);
                }
                boss.GetComponent<Image>().sprite = bossSprites[0];
                boss.GetComponent<Image>().SetNativeSize();
            }
            else
            {
                // Without a boss, a third cart is added. On a bar 300 wide the carts sit at 90,
                // 180 and 270 and the end marker at 300.
                pValues = new float[] { 0.30f, 0.60f, 0.90f, 1f };
                EnsureMineCart3();
                if (mineCart3 != null)
                {
                    mineCart3.gameObject.SetActive(true);
                }
                boss.GetComponent<Image>().sprite = bossSprites[1];
                boss.GetComponent<Image>().SetNativeSize();
            }
        }
        SetProgress(0f);
    }

    /// <summary>
    /// Clones the second cart under the same parent, directly after it in sibling order. It does
    /// this only when no third cart is assigned and a second one exists.
    /// </summary>
    private void EnsureMineCart3()
    {
        if (mineCart3 != null || mineCart2 == null)
        {
            return;
        }
        GameObject instance = UnityEngine.Object.Instantiate(mineCart2.gameObject, mineCart2.parent);
        instance.name = "MineCart3";
        instance.SetActive(true);
        mineCart3 = instance.transform;
        mineCart3.SetSiblingIndex(mineCart2.GetSiblingIndex() + 1);
    }

    private void Update()
    {

    }
    /// <summary>
    /// Expects a progressValue from 0 to 1. The arrow moves to the same fraction of the bar width
    /// over 0.1 s, and any tween still running is killed first so calls don't stack.
    /// </summary>
    public void SetProgress(float progressValue)
    {
        progress.fillAmount = progressValue;
        float num = progress.rectTransform.rect.width * progressValue;
        arrow.DOKill();
        arrow.DOLocalMoveX(num, 0.1f).SetEase(Ease.Linear);
        UpdateMineCartsAndBoss(progressValue);
        // isTimerFinished lets the end-of-bar block run only once while it stays set.
        if (progressValue >= 1f && !ScenePlayerData.isTimerFinished)
        {
            ScenePlayerData.isTimerFinished = true;
            // Until the second guide is done, guide block 3 runs instead of the exit indicator,
            // the prompt and StopLevelRand.
            if (!AppData.saveData.isGuideFinish2)
            {
                UISingleton<GuideManager>.Instance.ExecuteBlock(3);
            }
            else
            {
                // Adds the teleport indicator for the exit building only if isFindExitBuilding has
                // not been set yet.
                if (!ScenePlayerData.isFindExitBuilding)
                {
                    ScenePlayerData.isFindExitBuilding = true;
                    UISingleton<GameManager>.Instance.targetIndicatorManager.AddIndicatorTeleport(ScenePlayerData.exitBuilding.transform);
                }
                if (AppData.saveData.isGuideFinish2)
                {
                    if (Singleton<DataSource>.Instance.mapLevelDatabase.GetData(AppData.curMapLevel, AppData.curMapLevelDifficulty).HasBoss)
                    {
                        UISingleton<MapLevelEventTips>.Instance.Show(Singleton<DataSource>.Instance.promptsDatabase.GetData("找到Boss并迅速击杀").Content, false);
                    }
                    else
                    {
                        UISingleton<MapLevelEventTips>.Instance.Show(Singleton<DataSource>.Instance.promptsDatabase.GetData("前往逃离点").Content, false);
                    }
                }
                UISingleton<GameManager>.Instance.mapLevelManager.StopLevelRand();
            }
        }
    }

    /// <summary>
    /// Checks thresholds from highest to lowest and acts on the first one passed, also spending
    /// any lower carts not yet spent, so a jump past several marks spends them all this call.
    /// </summary>
    private void UpdateMineCartsAndBoss(float currentProgress)
    {
        float num = pValues[pValues.Length - 1];
        // A hidden first cart means the tutorial layout, so markers are not moved and only the
        // boss check at the last fraction runs. A cart already spent is null and skips this early
        // path.
        if (mineCart1 && !mineCart1.gameObject.activeSelf)
        {
            if (currentProgress >= num)
            {
                BossDisappears();
            }
            return;
        }
        // Markers are repositioned on every call from the current bar width.
        float width = progress.rectTransform.rect.width;
        if (mineCart1 != null)
        {
            mineCart1.localPosition = new Vector3(width * pValues[0], mineCart1.localPosition.y, mineCart1.localPosition.z);
        }
        if (mineCart2 != null)
        {
            mineCart2.localPosition = new Vector3(width * pValues[1], mineCart2.localPosition.y, mineCart2.localPosition.z);
        }
        if (hasBoss)
        {
            if (boss != null)
            {
                boss.localPosition = new Vector3(width * pValues[2], boss.localPosition.y, boss.localPosition.z);
            }
            if (currentProgress >= pValues[2])
            {
                MineCart1Disappear();
                MineCart2Disappear();
                BossDisappears();
                return;
            }
            if (currentProgress >= pValues[1])
            {
                MineCart1Disappear();
                MineCart2Disappear();
                return;
            }
            if (currentProgress >= pValues[0])
            {
                MineCart1Disappear();
                return;
            }
        }
        else
        {
            if (mineCart3 != null)
            {
                mineCart3.localPosition = new Vector3(width * pValues[2], mineCart3.localPosition.y, mineCart3.localPosition.z);
            }
            if (boss != null)
            {
                boss.localPosition = new Vector3(width * pValues[3], boss.localPosition.y, boss.localPosition.z);
            }
            if (currentProgress >= pValues[3])
            {
                MineCart1Disappear();
                MineCart2Disappear();
                MineCart3Disappear();
                BossDisappears();
                return;
            }
            if (currentProgress >= pValues[2])
            {
                MineCart1Disappear();
                MineCart2Disappear();
                MineCart3Disappear();
                return;
            }
            if (currentProgress >= pValues[1])
            {
                MineCart1Disappear();
                MineCart2Disappear();
                return;
            }
            if (currentProgress >= pValues[0])
            {
                MineCart1Disappear();
            }
        }
    }

    /// <summary>
    /// Each cart is spent once: its field is nulled after the exit tween starts, so later calls
    /// return early. The first cart spawns with isSecondCart false, and the second and third spawn
    /// with true.
    /// </summary>
    private void MineCart1Disappear()
    {
        if (mineCart1 == null)
        {
            return;
        }
        PlayMineCartUiExit(mineCart1);
        mineCart1 = null;
        SpawnMineCart(false);
    }

    private void MineCart2Disappear()
    {
        if (mineCart2 == null)
        {
            return;
        }
        PlayMineCartUiExit(mineCart2);
        mineCart2 = null;
        SpawnMineCart(true);
    }

    private void MineCart3Disappear()
    {
        if (mineCart3 == null)
        {
            return;
        }
        PlayMineCartUiExit(mineCart3);
        mineCart3 = null;
        SpawnMineCart(true);
    }

    /// <summary>
    /// Grows the marker to 3x and fades its CanvasGroup, which the marker must have, over 0.6 s,
    /// while shaking the whole bar. The shake runs independently of Time.timeScale.
    /// </summary>
    private void PlayMineCartUiExit(Transform cartUi)
    {
        cartUi.DOScale(Vector3.one * 3f, 0.6f);
        cartUi.GetComponent<CanvasGroup>().DOFade(0f, 0.6f);
        transform.DOShakePosition(0.35f, new Vector3(8f, 4f, 0f), 18, 90f, snapping: false, fadeOut: true).SetUpdate(isIndependentUpdate: true);
    }

    /// <summary>
    /// Flags the last progress cart once the count reaches 2 with a boss or 3 without one. It then
    /// places a MineCart building and registers it with the map's buildings, the minimap and the
    /// target indicators.
    /// </summary>
    private void SpawnMineCart(bool isSecondCart)
    {
        if (!ScenePlayerData.firstMineCartSpawned)
        {
            ScenePlayerData.firstMineCartSpawned = true;
        }
        progressMineCartSpawnCount++;
        int num = hasBoss ? 2 : 3;
        if (progressMineCartSpawnCount >= num)
        {
            ScenePlayerData.lastProgressMineCartSpawned = true;
        }

        Vector3 vector = FindMineCartSpawnPos();
        GameObject gameObject = Object.Instantiate(UISingleton<GameManager>.Instance.mapManager.mapCreate.BuildingPrefab(MapBuildingType.MineCart), UISingleton<GameManager>.Instance.mapManager.transform);
        gameObject.transform.position = vector;
        gameObject.GetComponent<MapTile>().TileType = MapTileType.BuildingTile;
        gameObject.GetComponent<MapBuilding0>().Show(vector, isSecondCart);
        UISingleton<GameManager>.Instance.mapManager.buildings.Add(gameObject);
        UISingleton<UIMinMap>.Instance.AddIcon(MinMapIconType.MineCart, gameObject);
        UISingleton<GameManager>.Instance.targetIndicatorManager.AddIndicatorMineCar(gameObject.transform);
    }

    /// <summary>
    /// Tries up to 100 random directions at distance 1 from the player and returns the first point
    /// that is not blocked. If every try is blocked, it returns the last point tried.
    /// </summary>
    private static Vector3 FindMineCartSpawnPos()
    {
        Vector3 position = Singleton<PlayerManager>.Instance.transform.position;
        for (int i = 0; i < 100; i++)
        {
            Vector2 vector = Random.insideUnitCircle.normalized;
            position = Singleton<PlayerManager>.Instance.transform.position + new Vector3(vector.x, vector.y, 0f);
            if (!AppData.IsPositionBlocked(position))
            {
                break;
            }
        }
        return position;
    }

    /// <summary>
    /// Grows and fades the boss marker over 1 s, then deactivates this whole progress bar object,
    /// not just the marker. Setting boss to null makes later calls do nothing.
    /// </summary>
    private void BossDisappears()
    {
        if (boss != null)
        {
            boss.DOScale(Vector3.one * 3, 1f);
            boss.GetComponent<CanvasGroup>().DOFade(0f, 1f).OnComplete(delegate
            {
                base.gameObject.SetActive(false);
            });
            boss = null;
        }
    }
}
