/*
 * Runs ahead of default-ordered scripts. Only when AppData.isDirectEnterGame is set, it switches
 * on the child managers in a fixed order, puts a starting sword hilt weapon into the save data,
 * and activates the Player last.
 */
using UnityEngine;

/// <summary>
/// 游戏初始化
/// </summary>
[DefaultExecutionOrder(-1000)]
public class GameInitializer : MonoBehaviour
{
    void Awake()
    {
        // 直接进入游戏初始化
        if (AppData.isDirectEnterGame)
        {
            // 数据
            transform.Find("DataSource").gameObject.SetActive(true);
            // 读取存档（存档的关卡记录要按数据表补齐，所以在数据之后、其余初始化之前）
            AppData.LoadData();
            // 技能管理器
            transform.Find("SkillManager").gameObject.SetActive(true);
            // 音频管理器
            transform.Find("AudioManager").gameObject.SetActive(true);
            // UI管理器
            transform.Find("UIManager").gameObject.SetActive(true);

            // 剑柄
            WeaponData initWeaponData = WeaponFactory.CreateWeapon(WeaponFactory.CreateSwordHilt(-1), new System.Collections.Generic.List<int> { 0, 1, 2, 3, 4 });
            // The weapon is added to BagItems before Player is activated, so it is already in the
            // save data when the Player object turns on.
            SaveItemData itemData = new SaveItemData(new Vector2Int(3, 2), 0, 0, initWeaponData);
            AppData.saveData.BagItems.Add(itemData);
            // 玩家
            transform.Find("Player").gameObject.SetActive(true);
        }
    }
}
