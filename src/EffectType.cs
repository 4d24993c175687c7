/*
 * Serializable effect identifiers with explicit, unique values, mostly grouped by range: drops and
 * general feedback below 50, weapon effects from 50, boss and enemy effects from 100, item and map
 * effects from 147 to 181, spells from 200 and skills from 320. Unity serializes enums by their
 * number, so changing a value alters what references already stored resolve to.
 */
using System;

/// <summary>
/// 对象池类型
/// </summary>
[Serializable]
public enum EffectType
{
    /// <summary>
    /// -1 sits outside every range, so None never collides with a real effect.
    /// </summary>
    None=-1,
    Enemy_Die_Boom=0,
    Damage_Number=1,
    Gold_Drop=2,
    Exp0_Drop=3,
    Exp1_Drop=4,
    /// <summary>
    /// Exp2_Drop holds 45, out of sequence with Exp0 and Exp1 at 3 and 4.
    /// </summary>
    Exp2_Drop=45,
    Get_Gold=5,
    SwordWave0_0=6,
    /// <summary>
    /// Weapon_Effect_2 is 7, while its elemental variants sit at 570 to 573.
    /// </summary>
    Weapon_Effect_2=7,
    Boss_Skill_Waring=8,
    Item_Star=9,
    Item_Drop_1=10,
    Item_Drop_2=11,
    Item_Drop_3=12,
    Item_Drop_4=13,
    Item_Drop_5=14,
    Item_Drop_6=15,
    Item_Drop_Prop=16,
    Crystal_Drop=17,
    Hero_Level_Up=29,
    Buff_Electric_Line=30,
    Min_Map_Icon=31,
    Range_Fire=32,//范围伤害火焰
    Damage_Block=33,//格挡伤害
    Damage_Miss=34,//闪避伤害
    Arrow_Fire=35,//弓箭手攻击
    Hero_Blood_Mid=36,
    Magnet_Drop=37,//磁力掉落
    SoulDust_Drop=38,//魂尘掉落
    SoulIngot_Drop=39,//魂锭掉落
    SoulThread_Drop=40,//魂丝掉落
    Enemy2_Bullet=41,//远程攻击
    Item_Timer_Label=42,//道具计时
    Effect_Boom=43,
    Hanmmer_Hit=44,
    /// <summary>
    /// For weapons 0 to 5, weapon n's elemental variants start at 550 + 10n, ordered Electric,
    /// Fire, Ice, Poison at offsets 0 to 3, e.g. Weapon_Effect_3_Ice = 580 + 2 = 582.
    /// </summary>
    Weapon_Effect_0=50,
    Weapon_Effect_0_Electric=550,
    Weapon_Effect_0_Fire=551,
    Weapon_Effect_0_Ice=552,
    Weapon_Effect_0_Poison=553,
    Weapon_Effect_1=51,
    Weapon_Effect_1_Electric=560,
    Weapon_Effect_1_Fire=561,
    Weapon_Effect_1_Ice=562,
    Weapon_Effect_1_Poison=563,
    Weapon_Effect_2_Electric=570,
    Weapon_Effect_2_Fire=571,
    Weapon_Effect_2_Ice=572,
    Weapon_Effect_2_Poison=573,
    Weapon_Effect_3=53,
    Weapon_Effect_3_Electric=580,
    Weapon_Effect_3_Fire=581,
    Weapon_Effect_3_Ice=582,
    Weapon_Effect_3_Poison=583,
    Weapon_Effect_4=54,
    Weapon_Effect_4_Electric=590,
    Weapon_Effect_4_Fire=591,
    Weapon_Effect_4_Ice=592,
    Weapon_Effect_4_Poison=593,
    Weapon_Effect_5=55,
    Weapon_Effect_5_Electric=600,
    Weapon_Effect_5_Fire=601,
    Weapon_Effect_5_Ice=602,
    Weapon_Effect_5_Poison=603,
    Weapon_Effect_6=56,//剑-风元素
    Weapon_Effect_7=57,//凯尔特圣剑发动
    Weapon_Effect_8=58,//符文剑发动
    Weapon_Effect_9=59,//雷泽剑发动
    Weapon_Effect_10=60,//弓箭取消蓄力
    Weapon_Effect_11=61,
    /// <summary>
    /// Weapon_Effect_11 breaks the 550 + 10n pattern, its variants starting at 720.
    /// </summary>
    Weapon_Effect_11_Electric=720,
    Weapon_Effect_11_Fire=721,
    Weapon_Effect_11_Ice=722,
    Weapon_Effect_11_Poison=723,
    Weapon_Effect_12=62,//回旋飞镖-爆炸
    Weapon_Effect_12_1=701,//回旋飞镖-飞行特效
    Weapon_Effect_13=63,//锤子范围锤击后落地炸开
    Weapon_Effect_14=64,//钟摆飞刀碰撞
    Weapon_Effect_15=65,//魔法书
    Weapon_Effect_15_1=710,//魔法书-透镜闪光
    Weapon_Effect_16=66,//手里剑碰撞落地
    Weapon_Effect_17=67,//光剑
    Weapon_Effect_18=68,
    Weapon_Effect_18_1=801,
    Boss0_Skill_0=100,
    Enemy7_Bullet=101,
    Skill_Warning_0=102,
    Skill_Warning_1=103,
    Skill_Warning_Rect=104,
    ThornPrefabs_0=110,//小怪道具刺生成，处理特效
    ThornPrefabs_1=111,//小怪大剑生成，攻击特效
    ThornPrefabs_2=112,//小怪大剑生成，剑气特效
    Boss1001_CS_1=113,
    Boss1001_CS_2=114,
    Boss1001_Posion=115,
    Boss1001_Ink_Warning=116,
    Item44_Effect=147,//势头！
    Item46_Effect=149,//伏击时刻
    Item50_Effect=150,//生命偷取
    Item58_Effect=151,//死亡幻影
    Item46_Weapon_Effect=152,//伏击武器效果
    Item47_Effect=153,
    Enemy22_0=154,
    Enemy22_1=155,
    Item70_Effect=156,//终焉法典
    Map_Fog_Effect=180,//弱视迷雾
    Map_Fire_Effect=181,//弱视火焰
    /// <summary>
    /// Spells take blocks of five: MagicN_0 is 200 + 5N, leaving room for sub-effects, e.g. Magic17
    /// uses 285 to 289.
    /// </summary>
    Magic0_0=200,
    Magic1_0=205,
    Magic1_1=206,
    Magic1_2=207, 
    Magic2_0=210,
    Magic3_0=215,//光矢 和 瞬身短剑
    Magic4_0=220,//神秘药剂
    Magic5_0=225,
    Magic5_1=226,
    Magic6_0=230,
    Magic7_0=235,
    Magic7_1=236,
    Magic8_0=240,
    Magic9_0=245,
    Magic10_0=250,
    Magic11_0=255,
    Magic12_0=260,
    Magic13_0=265,
    Magic13_1=266,
    Magic13_2=267,
    Magic14_0=270,
    Magic14_1=271,
    Magic15_0=275,
    Magic16_0=280,
    Magic17_0=285,
    Magic17_1=286,
    Magic17_2=287,
    Magic17_3=288,
    Magic17_4=289,
    Magic18_0=290,
    Magic18_1=291,
    Magic18_2=292,
    Magic19_0=295,
    Magic20_0=300,
    Magic20_1=301,
    Magic20_2=302,
    /// <summary>
    /// Skill effects start at 320, after Magic20_2 at 302.
    /// </summary>
    Skill8_1=320,//雾岚刃
    Skill9_1=321,//长刀劈砍
    Skill10_1=322,//灵术宝剑
    Skill11_1=323,//冥土之橙
    Skill_Arrow_Fire=324,//角色弓-蓄力火焰
}
