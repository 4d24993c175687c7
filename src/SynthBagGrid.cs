/*
 * Runs a single-page crafting grid that accepts only prop items. Saved synth items are restored on
 * load, and each placement change plays a breath animation and, outside loading and battle,
 * rewrites the saved list. OnClickGo matches the grid's contents against every craftable recipe,
 * removes and destroys all materials on a match, then adds the crafted item and reports guide
 * progress.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 合成背包格子
/// </summary>
public class SynthBagGrid : BaseBagGrid
{
  public GameObject btnGo;
  private Button synthButton;
  private TextMeshProUGUI synthButtonText;

  private static readonly Color SynthBtnEnabledText = new Color(33f / 255f, 42f / 255f, 52f / 255f, 1f);
  private static readonly Color SynthBtnDisabledText = new Color(0.38f, 0.38f, 0.38f);

  public static SynthBagGrid Instance { get; private set; }

  public override void InitData()
  {
    Instance = this;
    slotSize = 16;
    slotSpace = 1;
    // Both loops below run for exactly one page, index 0, which CanCraft and OnClickGo read
    // directly.
    gridType = BagGridType.TempBag;

    // 初始化 slots 和 itemDatas 列表
    for (int i = 0; i < 1; i++)
    {
      slots.Add(new Dictionary<Vector2Int, BagGridSlot>());
      itemDatas.Add(new List<BagItem>());
    }

    for (int page = 0; page < 1; page++)
    {
      for (int x = 0; x < maxSize.x; x++)
      {
        for (int y = 0; y < maxSize.y; y++)
        {
          GameObject obj = Instantiate(bagGridSlotPrefab, slotContent);
          obj.transform.GetComponent<RectTransform>().anchoredPosition =
            new Vector2(x * (slotSize + slotSpace), -y * (slotSize + slotSpace));
          Vector2Int gridPos = new Vector2Int(x, y);
          BagGridSlot slot = obj.GetComponent<BagGridSlot>();
          // Each slot has its allowed type set to Prop, matching the check in CanPlaceItemHandle.
          slot.allowedItemType = BagItemType.Prop;
          slot.gridPos = gridPos;
          slot.SetSize(new Vector2Int(slotSize, slotSize));
          slot.SetOpen();
          RegisterSlot(page, gridPos, slot);
        }
      }
    }

    // While set, OnPlaceItemChange skips saving, though the breath animation still fires for each
    // restored item.
    isInitializing = true;
    foreach (var item in AppData.saveData.SynthItems)
    {
      GameObject obj = Instantiate(itemPrefab, slotContent);
      BagItem bagItem = obj.GetComponent<BagItem>();
      bagItem.positionInBag = item.pos;
      bagItem.BagItemBase = item.GetItemData();
      bagItem.curBagGrid = this;
      bagItem.FitToContent(false);
      bagItem.SetRationAngle(item.rotationAngle);
      PlaceItemAt(item.page, item.pos, bagItem);
    }

    isInitializing = false;
  }

  public override void OnStart()
  {
    base.OnStart();
    if (btnGo != null)
    {
      btnGo.SetActive(true);
      // Button references are cached only when btnGo is assigned.
      synthButton = btnGo.GetComponent<Button>();
      synthButtonText = btnGo.GetComponentInChildren<TextMeshProUGUI>();
    }

    RefreshSynthButton();
  }

  private void RefreshSynthButton()
  {
  }

  public void OnClickGo()
  {
    PropData targetItem = null;
    // A failed match shows a prompt and leaves the grid untouched.
    if (!CanCraft(out targetItem))
    {
      InfoPromptManager.Instance.Show(
        Singleton<DataSource>.Instance.promptsDatabase
          .GetData("不能合成").Content, 2f);
      return;
    }

    var animator = GetComponent<Animator>();
    animator.SetTrigger("Breath");
    // 清空材料后放入合成物
    var copy = itemDatas[0].ToList();
    foreach (var bagItem in copy)
    {
      RemoveItem(bagItem);
      Destroy(bagItem.gameObject);
    }

    AddItem(targetItem);
    // The crafted item's id must parse as an integer for the progress report.
    GuideTaskManager.UpdateProgress(GuideTaskType.Synthesis, int.Parse(targetItem.GetId()), 1);
    RefreshSynthButton();
  }


  #region 数据保存和读取

  /// <summary>
  /// 保存Items
  /// </summary>
  public void SaveItems()
  {
    AppData.saveData.SynthItems.Clear();
    foreach (var list in itemDatas)
    {
      foreach (var i in list)
      {
        SaveItemData saveItemData = new SaveItemData(i);
        AppData.saveData.SynthItems.Add(saveItemData);
      }
    }

    AppData.SaveData();
  }

  #endregion

  public override bool CanPlaceItemHandle(BagItem item)
  {
    // 只能放入道具
    if (item.BagItemBase.ItemType != BagItemType.Prop)
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// 检查能否合成
  /// </summary>
  /// <param name="targetItem"></param>
  /// <returns></returns>
  private bool CanCraft(out PropData targetItem)
  {
    targetItem = null;
    // A recipe matches only if its total material count equals the grid's item count and each
    // material count is exact, so any extra item blocks crafting; e.g. 2×A + 1×B needs exactly two
    // A and one B. The first matching recipe in database order wins.
    var allTargetItems = Singleton<DataSource>.Instance.propsDatabase.GetCraftItems();
    foreach (var item in allTargetItems)
    {
      var needCrafts = item.PropCraftingDatas;
      var needCraftNum = needCrafts.Sum((p => p.Num));
      var hasTotal = itemDatas[0].Count;
      if (needCraftNum == hasTotal)
      {
        bool hasEnough = true;
        foreach (var propCraftingData in needCrafts)
        {
          // Ids are compared as strings, so the material id is converted with ToString.
          var hasNum = itemDatas[0].Count((n => n.BagItemBase.GetId() == propCraftingData.MaterailId.ToString()));
          if (hasNum != propCraftingData.Num)
          {
            hasEnough = false;
            break;
          }
        }

        if (hasEnough)
        {
          targetItem = item;
          return true;
        }
      }
    }

    return false;
  }

  public override void OnPlaceItemChange(BagItem item, bool isAdd)
  {
    // 呼吸动画 + 按钮状态刷新（放入/取出都会触发）
    var animator = GetComponent<Animator>();
    animator.SetTrigger("Breath");
    RefreshSynthButton();

    // Saves are skipped while loading and during battle, so changes made in battle are not written
    // here.
    if (!isInitializing && !AppData.isInBattle)// 跳过初始化 以及战斗场景保存
    {
      SaveItems();
    }
  }

  public void OnClickBlueprint()
  {
    UISingleton<UIManager>.Instance.OpenUI(UISingleton<UISynthBlueprint>.Instance.gameObject);
  }
}
