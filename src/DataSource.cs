/*
 * Scene singleton holding inspector-assigned references to the game's data tables; other code
 * reaches them through Singleton<DataSource>.Instance.
 */
using UnityEngine;

public class DataSource : Singleton<DataSource>
{
	/// <summary>
	/// Each Header only labels the field in the Unity inspector; the reference itself must be
	/// assigned there, as nothing here loads it.
	/// </summary>
	[Header("敌人数据源")]
	public EnemiesDatabase enemiesDatabase;

	[Header("材料数据源")]
	public MaterialsDatabase materialsDatabase;

	[Header("道具数据源")]
	public PropsDatabase propsDatabase;

	[Header("词条数据源")]
	public WeaponAffixesDatabase weaponAffixesDatabase;

	[Header("技能数据源")]
	public SkillsDatabase skillsDatabase;

	[Header("武器形状数据源")]
	public WeaponShapesDatabase weaponShapesDatabase;

	[Header("关卡数据源")]
	public MapLevelDatabase mapLevelDatabase;

	[Header("BUFF数据源")]
	public BuffsDatabase buffsDatabase;

	[Header("法术数据源")]
	public MagicsDatabase magicsDatabase;

	/// <summary>
	/// Read by MapBuildingBase and its subclasses with the building id parsed from their class
	/// names, for UsageCount, Desc and extra values.
	/// </summary>
	[Header("建筑数据源")]
	public BuildingsDatabase buildingsDatabase;

	[Header("升级三选一数据源")]
	public UpgradeChoicesDatabase upgradeChoicesDatabase;

	[Header("升级三选一品质概率数据源")]
	public UpgradeQualityDatabase upgradeQualityDatabase;

	/// <summary>
	/// Looked up by text key, as MapBuildingTeleport100 does for its early-leave dialog.
	/// </summary>
	[Header("提示文字")]
	public PromptsDatabase promptsDatabase;

	[Header("关卡难度配置")]
	public MapLevelStageDatabase mapLevelStageDatabase;

	[Header("天赋配置")]
	public TalentsDatabase talentsDatabase;

	[Header("法术标签配置")]
	public MagicTagsDatabase magicTagsDatabase;

	[Header("道具类型配置")]
	public PropTypesDatabase propTypesDatabase;

	[Header("掉落组配置")]
	public DropGroupDatabase dropGroupDatabase;

	[Header("任务配置")]
	public GuideTaskDatabase guideTaskDatabase;

	[Header("角色进阶")]
	public CharactersAdvDatabase charactersAdvDatabase;

	[Header("成就配置")]
	public AchieveDatabase achieveDatabase;
}
