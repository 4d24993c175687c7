using System;

[Serializable]
public enum NpcType
{
    /// <summary>
    /// None is 0, so an unset NPC type has no role.
    /// </summary>
    None,//无角色
    Tailor,//裁缝
    Shop,//神秘商店(收购站)
    Synth,//魔法工作间
    Forge,//锻造
    Talent,//老兵(天赋Npc)
    Trump,//老剑(秘籍Npc)
}
