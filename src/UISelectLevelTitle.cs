/*
 * Shows the left and right title arrows and hint markers on the level-select screen. The arrows
 * follow AppData.curMapIndex every frame, while the hints are worked out once on enable from the
 * newly opened levels that lie on each side of the current map.
 */
using UnityEngine;

internal class UISelectLevelTitle : UISingleton<UISelectLevelTitle>
{
    [SerializeField]
    private GameObject LeftTips;
    [SerializeField]
    private GameObject RightTips;
    [SerializeField]
    private GameObject Left;
    [SerializeField]
    private GameObject Right;

    /// <summary>
    /// Level ids repeat in blocks of seven, split into groups of three. Id 5 gives (4 % 7) / 3 = 1,
    /// id 7 gives 6 / 3 = 2, and id 8 wraps back to 0.
    /// </summary>
    private static int GetMapIndexForLevelId(int levelId)
    {
        return ((levelId - 1) % 7) / 3;
    }

    private void OnEnable()
    {
        if (AppData.isDemo)
        {
            if (LeftTips != null)
            {
                LeftTips.SetActive(false);
            }
            if (RightTips != null)
            {
                RightTips.SetActive(false);
            }
            return;
        }

        bool hasLevelsInRight = false;
        bool hasLevelsInLeft = false;
        int cur = AppData.curMapIndex;
        // Hints are computed only here, so they do not change if curMapIndex changes while this
        // object stays enabled.
        foreach (int levelId in AppData.saveData.newLevelOpends)
        {
            if (levelId < 1)
            {
                continue;
            }

            int targetIndex = GetMapIndexForLevelId(levelId);
            if (targetIndex > cur)
            {
                hasLevelsInRight = true;
            }
            if (targetIndex < cur)
            {
                hasLevelsInLeft = true;
            }
        }

        if (LeftTips != null)
        {
            LeftTips.SetActive(hasLevelsInLeft);
        }

        if (RightTips != null)
        {
            RightTips.SetActive(hasLevelsInRight);
        }
    }

    private void Update()
    {
        // Left shows from index 1 up, and Right shows below index 2.
        if (Left != null)
        {
            Left.SetActive(AppData.curMapIndex > 0);
        }

        if (Right != null)
        {
            Right.SetActive(AppData.curMapIndex < 2);
        }
    }
}
