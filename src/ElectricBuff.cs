/*
 * An electric status effect. On each damage tick it finds up to a set number of enemies near the
 * carrier, damages each one and spawns a pooled line effect toward it. Each frame, OnUpdate
 * re-aims and stretches every line from the carrier to its linked enemy. A coroutine returns the
 * lines to the pool 0.3 seconds after the tick. The number of hits comes from the buff's final
 * effect value, and the damage comes from DamagePerTick scaled by player stats.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ElectricBuff : BaseBuff
{
    public ElectricBuff(BuffData data, GameObject target)
    {
        this.data = data;
        this.target = target;
    }

    /// <summary>
    /// aroundEnemies[i] and lines[i] are paired by index; they are filled together and cleared
    /// together.
    /// </summary>
    private List<GameObject> aroundEnemies = new List<GameObject>();
    private List<GameObject> lines = new List<GameObject>();
    protected override void OnUpdate(float deltaTime)
    {
        // 每帧刷新闪电线
        Vector3 v = new Vector3(0f, 0.2f, 0f);
        // Both ends are raised 0.2 units so the line attaches above each unit's pivot.
        Vector2 startPos = target.transform.position + v;
        for (int i = 0; i < aroundEnemies.Count; i++)
        {
            Vector2 endPos = aroundEnemies[i].transform.position + v;

            var line = lines[i];
            line.transform.position = startPos;
            Vector2 dir = (endPos - startPos).normalized;
            // The rotation comes from atan2 of the direction: a target straight above gives 90
            // degrees and one to the left gives 180.
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            line.transform.rotation = Quaternion.Euler(0, 0, angle);

            float distance = Vector2.Distance(startPos, endPos);
            // The x scale equals the world distance, so the line stretches to reach the enemy.
            line.transform.localScale = new Vector3(distance, 1, 1);
        }
        // The yellow tint is reapplied every frame unless the carrier is a boss.
        if (sr && !IsBoss)
        {
            sr.color = new Color(255f / 255, 255f / 255, 0 / 255);
        }
    }

    protected override void OnIntervalDamage()
    {
        aroundEnemies.Clear();
        lines.Clear();
        // The effect value is truncated to an integer, so 2.9 gives at most 2 targets.
        int count = (int)BuffManager.GetBuffFinalEffect(data);
        // Searches a radius of 1.5 around the carrier, passing the carrier's own manager along
        // with the position.
        var cols = EnemyFinder.GetNearestEnemy(target.transform.position, 1.5f, count, target.GetComponent<EnemyManager>());
        for (int i = 0; i < cols.Count; i++)
        {
            var it = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Buff_Electric_Line);
            it.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            lines.Add(it);
            aroundEnemies.Add(cols[i].enemyManager.gameObject);
            // Tick damage shows no floating text.
            cols[i].enemyManager.TakeDamage(GetDamage(cols[i].enemyManager), showTxt: false);
        }
        // Runs on the shared CoroutineRunner, which hides the lines after 0.3 seconds.
        CoroutineRunner.Instance.StartCoroutine(OnIntervalDamageFinish(0.3f));
    }

    IEnumerator OnIntervalDamageFinish(float time)
    {
        yield return new WaitForSeconds(time);
        if (lines == null || lines.Count == 0)
            yield break;
        // Skips lines that are already destroyed, and skips returning lines when the pool no
        // longer exists.
        for (int i = lines.Count - 1; i >= 0; i--)
        {
            var line = lines[i];
            if (line != null && UISingleton<EffectPool>.Instance != null)
            {
                UISingleton<EffectPool>.Instance.ReturnToPool(line, EffectType.Buff_Electric_Line);
            } 
        }
        lines.Clear();
        aroundEnemies.Clear();
    }

    public override void OnAddBuff()
    {
        base.OnAddBuff();
    }

    /// <summary>
    /// Defense reduction is zero, so damage is DamagePerTick times (1 + damage bonus), times the
    /// crit multiplier on a crit: 10 with a 0.5 bonus gives 15, and a 2x crit makes it 30.
    /// </summary>
    private DamageResult GetDamage(EnemyManager enemy)
    {
        // 基础伤害计算
        float damageOrigin = data.DamagePerTick;
        float debuffDefReduce = 0f;
        float damageWithDebuffDefReduce = damageOrigin - debuffDefReduce;
        // 角色伤害提升
        var characterStats = Singleton<PlayerManager>.Instance.CharacterStats;
        float characterDmgBonus = characterStats.GetStatsFinalValue(
            WeaponAffixesType.Damage,
            -1f
        );
        float damageWithCharBonus = damageWithDebuffDefReduce * (1 + characterDmgBonus);

        // 暴击处理
        bool isCrit = false;
        float critChance = characterStats.GetStatsFinalValue(WeaponAffixesType.CritChance, -1f);
        if (Random.Range(0f, 1f) < critChance)
        {
            isCrit = true;
            float critMul = characterStats.GetStatsFinalValue(WeaponAffixesType.CritDamage, -1f);
            damageWithCharBonus *= critMul;
        }

        return new DamageResult(damageWithCharBonus, isCrit);
    }
}
