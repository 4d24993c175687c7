/*
 * Builds one collapsible guide-task entry. Setup stores the task definition and its status, then
 * rebuilds one row per target and one row per reward from the row prefabs, and makes the parent
 * layout recompute. Target rows show the shared target description with current and required
 * counts, and turn green once progress reaches the target. Reward rows show the item name, looked
 * up in the data source by reward type, with the quantity. UpdateDisplay rewrites the text of the
 * existing rows in place and sets the finish tick, so Setup must run first to set the data and
 * create the rows.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIGuideTaskItem : MonoBehaviour {
    [Header("UI 引用")] public TextMeshProUGUI txtTitle;
    public RectTransform contentPanel;
    public RectTransform arrowIcon;
    public GameObject targetRowPrefab;
    public GameObject rewardRowPrefab;
    public GameObject checkTick;
    public Transform targetParent;
    public Transform rewardParent;
    private GuideTaskData currentData;
    private TaskStatus currentStatus;
    /// <summary>
    /// Starts true so a freshly set-up item shows its content; Setup reuses whatever state
    /// ToggleExpand left, so setting up the item again keeps it collapsed or expanded.
    /// </summary>
    private bool isExpanded = true;
    /// <summary>
    /// Rows are matched to targets and rewards by index, so the order of these lists must stay the
    /// same as currentData.targets and currentData.rewards.
    /// </summary>
    private readonly List<UIGuideTaskRow> targetRows = new List<UIGuideTaskRow>();
    private readonly List<UIGuideTaskRow> rewardRows = new List<UIGuideTaskRow>();

    public void Setup(GuideTaskData data, TaskStatus status) {
        this.currentData = data;
        this.currentStatus = status;
        this.txtTitle.text = data.title.GetText();
        this.RefreshProgress();
        this.RefreshRewards();
        this.contentPanel.gameObject.SetActive(this.isExpanded);
        // Forces the parent layout to recompute now, so sibling items move to their new positions
        // in the same frame rather than after the next layout pass.
        LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform.parent as RectTransform);
    }

    public void UpdateDisplay() {
        for (int i = 0; i < this.targetRows.Count; i++) {
            UIGuideTaskRow row = this.targetRows[i];
            this.UpdateTargetRow(row, i);
        }

        for (int i2 = 0; i2 < this.rewardRows.Count; i2++) {
            UIGuideTaskRow row2 = this.rewardRows[i2];
            this.UpdateRewardRow(row2, i2);
        }

        // The tick is set only here, so it reflects currentStatus only after UpdateDisplay has
        // been called.
        this.checkTick.SetActive(this.currentStatus.isFinish);
    }

    private void UpdateTargetRow(UIGuideTaskRow row, int i) {
        GuideTaskTarget target = this.currentData.targets[i];
        // Progress is read at the same index as the target, so curProgress needs at least as many
        // entries as targets. For example, progress 3 against target.num 5 gives "— desc 3/5" in
        // white, and 5/5 turns it green.
        int num = this.currentStatus.curProgress[i];
        bool isFinished = num >= target.num;
        string content = string.Format("— {0} {1}/{2}", this.currentData.targetDesc.GetText(), num, target.num);
        row.SetInfo(content, isFinished);
    }

    private void UpdateRewardRow(UIGuideTaskRow row, int i) {
        GuideTaskReward guideTaskReward = this.currentData.rewards[i];
        // Stays empty for any reward type other than the three handled below, which leaves the row
        // blank.
        string content = "";
        if (guideTaskReward.type == GuideTaskRewardType.Material) {
            content = string.Format("— {0}*{1}", Singleton<DataSource>.Instance.materialsDatabase.GetData(guideTaskReward.id).Name, guideTaskReward.num);
        }
        else if (guideTaskReward.type == GuideTaskRewardType.SwordHit) {
            content = string.Format("— {0}*{1}", Singleton<DataSource>.Instance.weaponShapesDatabase.GetData(guideTaskReward.id).Name, guideTaskReward.num);
        }
        else if (guideTaskReward.type == GuideTaskRewardType.Prop) {
            content = string.Format("— {0}*{1}", Singleton<DataSource>.Instance.propsDatabase.GetData(guideTaskReward.id).Name, guideTaskReward.num);
        }

        row.SetInfo(content);
    }

    public void RefreshProgress() {
        foreach (UIGuideTaskRow uiguideTaskRow in this.targetRows) {
            // Destroy takes effect at the end of the frame, but the list is cleared right after,
            // so the old rows are never updated again.
            Object.Destroy(uiguideTaskRow.gameObject);
        }

        this.targetRows.Clear();
        for (int i = 0; i < this.currentData.targets.Count; i++) {
            UIGuideTaskRow component = Object.Instantiate(this.targetRowPrefab, this.targetParent).GetComponent<UIGuideTaskRow>();
            // Activated explicitly, so the rows show even if the prefab is stored inactive.
            component.gameObject.SetActive(true);
            this.targetRows.Add(component);
            this.UpdateTargetRow(component, i);
        }
    }

    private void RefreshRewards() {
        foreach (UIGuideTaskRow uiguideTaskRow in this.rewardRows) {
            Object.Destroy(uiguideTaskRow.gameObject);
        }

        this.rewardRows.Clear();
        for (int i = 0; i < this.currentData.rewards.Count; i++) {
            UIGuideTaskRow component = Object.Instantiate(this.rewardRowPrefab, this.rewardParent).GetComponent<UIGuideTaskRow>();
            component.gameObject.SetActive(true);
            this.rewardRows.Add(component);
            this.UpdateRewardRow(component, i);
        }
    }

    public void ToggleExpand() {
        this.isExpanded = !this.isExpanded;
        this.contentPanel.gameObject.SetActive(this.isExpanded);
        // The arrow turns to 0 degrees when expanded and to 90 when collapsed, over 0.2 seconds.
        float z = this.isExpanded ? 0f : 90f;
        this.arrowIcon.DORotate(new Vector3(0f, 0f, z), 0.2f, RotateMode.Fast);
        LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform.parent as RectTransform);
    }
}
