public enum TempFunctionType3
{
    /// <summary>
    /// Same names and values, 0 to 3, as TempFunctionType.
    /// </summary>
    None,//无操作
    Reset,//恢复到装备时状态
    Memory,//记忆当前状态
    Delete,//删除当前武器上的除基底属性和基础伤害以外的所有属性
}
