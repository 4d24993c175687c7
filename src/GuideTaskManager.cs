/*
 * Tracks guide tasks in save data. Accepted tasks live in curTasks as TaskStatus entries with one
 * counter per configured target, and submitted ids move to finishedTaskIds. UpdateProgress
 * receives game events: it adds counts to matching targets, clamps them, and marks a task finished
 * when every counter reaches its target. A finished task stays in curTasks until SubmitTask
 * removes it. State changes raise EventBus.GuideTaskChange and refresh the task UI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TaskStatus
{
    public int taskId; // 关联的任务ID
    public List<int> curProgress; // 当前进度
    public bool isFinish; // 是否已完成

    public TaskStatus(int id)
    {
        taskId = id;
        var config = Singleton<DataSource>.Instance.guideTaskDatabase.GetData(id);
        // Creates one zeroed counter per target, aligned by index with config.targets; three
        // targets give [0, 0, 0].
        curProgress = new List<int>(new int[config.targets.Count]);
        isFinish = false;
    }
}

public class GuideTaskManager : MonoBehaviour
{
    public static void AcceptTask(int taskId)
    {
        // Only curTasks is checked, so a task that was already submitted can be accepted again.
        if (AppData.saveData.curTasks.Exists(t => t.taskId == taskId))
        {
            return; // 已经接过且未完成
        }

        AudioManager.Instance.PlaySound(AudioHash.Task_Accept);

        var newTask = new TaskStatus(taskId);
        AppData.saveData.curTasks.Add(newTask);

        EventBus.GuideTaskChange();
        UISingleton<UIGuideTask>.Instance.RefreshList();
    }

    public static void SubmitTask(int taskId)
    {
        if (!AppData.saveData.curTasks.Exists(t => t.taskId == taskId))
        {
            return; // 没有接这个任务
        }

        AudioManager.Instance.PlaySound(AudioHash.Task_Submit);

        // RemoveAll also drops any duplicate entries for the id.
        AppData.saveData.curTasks.RemoveAll(t => t.taskId == taskId);

        if (!AppData.saveData.finishedTaskIds.Contains(taskId))
        {
            AppData.saveData.finishedTaskIds.Add(taskId);
        }

        UISingleton<UIGuideTask>.Instance.RefreshList();

        EventBus.GuideTaskChange();
    }

    // 检查任务是否已完成
    public static bool IsTaskFinished(int taskId)
    {
        // An id of -1 always counts as finished.
        if (taskId == -1)
        {
            return true;
        }
        
        return AppData.saveData.finishedTaskIds.Contains(taskId);
    }

    // 检查任务是否已激活
    public static bool IsTaskActive(int taskId)
    {
        return AppData.saveData.curTasks.Exists(t => t.taskId == taskId);
    }

    /// <summary>
    /// False both for tasks that were never accepted and for finished tasks awaiting submission.
    /// </summary>
    public static bool IsTaskAwaitingProgress(int taskId)
    {
        TaskStatus status = AppData.saveData.curTasks.Find(t => t.taskId == taskId);
        return status != null && !status.isFinish;
    }

    public static void UpdateProgress(GuideTaskType type, int targetId, int count = 1)
    {
        // 遍历所有正在进行的任务
        for (int i = AppData.saveData.curTasks.Count - 1; i >= 0; i--)
        {
            TaskStatus taskStatus = AppData.saveData.curTasks[i];
            if (taskStatus.isFinish) continue;

            GuideTaskData taskConfig = Singleton<DataSource>.Instance.guideTaskDatabase.GetData(taskStatus.taskId);

            // 任务类型必须匹配
            if (taskConfig.type != type) continue;

            //所有目标都会加
            bool updatedAny = false;
            for (int j = 0; j < taskConfig.targets.Count; j++)
            {
                GuideTaskTarget target = taskConfig.targets[j];
                
                var tempTargetIds = new List<int>() { target.id };
                if (taskConfig.type == GuideTaskType.KillMonster)
                {
                    // A KillMonster target with id 6 also counts kills of ids 8, 9 and 10;
                    // UpdateProgress(KillMonster, 9, 2) adds 2 to it.
                    if (target.id == 6)
                    {
                        tempTargetIds = new List<int>() { 6, 8, 9, 10 };
                    }
                }
                
                // 目标ID匹配 (编辑器配置id为0表示没填写，那么任何调用过来的id都算)
                if (target.id == 0 || tempTargetIds.Contains(targetId))
                {
                    taskStatus.curProgress[j] += count;
                    
                    //limit maximum
                    if (taskStatus.curProgress[j] > target.num)
                    {
                        taskStatus.curProgress[j] = target.num;
                    }
                    
                    updatedAny = true;
                }
            }
            
            if (updatedAny)
            {
                CheckTaskComplete(taskStatus, taskConfig);
            }
        }
        
        UISingleton<UIGuideTask>.Instance.UpdateAllItemsDisplay();
    }

    // 检查任务是否全部完成
    private static void CheckTaskComplete(TaskStatus status, GuideTaskData config)
    {
        bool allFinish = true;
        for (int i = 0; i < config.targets.Count; i++)
        {
            if (status.curProgress[i] < config.targets[i].num)
            {
                allFinish = false;
                break;
            }
        }

        // The isFinish check makes the finish sound and event fire once per task.
        if (allFinish && !status.isFinish)
        {
            status.isFinish = true;
            AudioManager.Instance.PlaySound(AudioHash.Task_Finish);

            EventBus.GuideTaskChange();
        }
    }
}
