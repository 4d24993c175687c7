public enum MapLevelFactorType
{
    /// <summary>
    /// EnemyAttack is 0, and later members number up to UpgradeRecordDisable at 10.
    /// </summary>
    EnemyAttack,
    EnemyHp,
    EnemyShield,
    EnemyCount,
    ExpReduce, //经验降低  
    UpgradeCount, //强化次数    
    UpgradeResetDisable, //强化重置米欧          
    PlayerDamageReduce, //主角伤害降低            
    PlayerHpReduce,//减少血量  
    UpgradeDeleteDisable,//禁用强化删除    
    UpgradeRecordDisable,//禁用强化倍数          
}
