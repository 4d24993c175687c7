/*
 * Every 0.5 s it fires a pooled projectile at the nearest enemy within 2 units of center. The
 * projectile carries the prop and a damage value and is tweened straight along the aim line.
 */
using DG.Tweening;
using UnityEngine;

public class Prop46Effect : MonoBehaviour
{
    public BagItem propItem;
    [SerializeField] private Transform center;
    private float timerCount = 0;


    void Start()
    {
    }

    void OnEnable()
    {
        // The timer resets on enable, so the first shot comes 0.5 s after enabling.
        timerCount = 0;
    }

    void Update()
    {
        timerCount += Time.deltaTime;
        if (timerCount >= 0.5f)
        {
            timerCount = 0;
            OnAttack();
        }
    }

    public void OnAttack()
    {
        float speed = 1 * 2;
        float range = 1 * 3;
        // Returns every enemy within 2 units, but only the nearest is targeted.
        var enemys = EnemyFinder.GetNearestEnemy(center.position, 2);

        if (enemys.Count == 0)
            return;

        // Aims from this transform's position, while the spawn point offsets from center. An enemy
        // straight to the right gives an angle of 90°.
        var dir = (enemys[0].enemyManager.Center.position - transform.position).normalized;
        //旋转角度
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + 90;
        Vector3 spawnPosition = this.center.position + dir * AppData.GetUnitByPixel(24);

        var prj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item46_Weapon_Effect, speed);
        prj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        prj.transform.position = spawnPosition;
        prj.transform.rotation = Quaternion.Euler(0, 0, angle);
        var hurtCollision = prj.GetOrAddComponent<ItemHurtCollision>();
        hurtCollision.propItem = propItem;
        // Damage is the player's final Attack times the prop's first star bonus. For example, 100
        // × 1.5 gives 150.
        hurtCollision.damage = PlayerManager.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.Attack) *
                               (propItem.BagItemBase as PropData).StarEffectBonus[0];
        // The projectile travels speed × range = 6 units, and DOMove uses speed (2) as its
        // duration in seconds.
        Vector3 targetPosition = spawnPosition + dir * speed * range;
        // Zeroing z keeps the projectile on the 2D plane.
        targetPosition.z = 0;

        prj.transform.DOMove(targetPosition, speed);
    }
}
