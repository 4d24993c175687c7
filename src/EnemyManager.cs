/*
 * Runs one pooled enemy. IniData resets it from the enemies database each time it is reused.
 * Update moves it, turns it toward the player and ticks bleed damage, and LateUpdate keeps its
 * draw order and pushes it out of blocked spots. Every hit goes through TakeDamage, which scales
 * the damage by debuffs and talents, applies knockback, flash and damage numbers, and calls ToDead
 * once Hp reaches zero. ToDead runs once per life: it spawns drops and runs OnDeath, then either
 * plays the death animation and returns the object to EnemyPool or, for a boss, starts the
 * slow-motion ending that kills every remaining enemy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class EnemyManager : MonoBehaviour
{
    /// <summary>
    /// Id selects the database row loaded in IniData and is the key passed to
    /// EnemyPool.ReturnToPool.
    /// </summary>
    public int Id { get; set; } //Id
    [HideInInspector] public Animator animator;


    public EnemyStats EnemyStats = new EnemyStats();
    public SpriteRenderer SpriteRenderer => spriteRender;
    public Transform Center;
    SpriteRenderer spriteRender;
    Collider2D hurtBoxCollider;
    [HideInInspector] public BuffManager buffManager;
    /// <summary>
    /// Hp at zero or below counts as dead; Update and TakeDamage both stop early on this.
    /// </summary>
    public bool IsAlive => EnemyStats.Hp > 0;
    float checkTimeCount;
    /// <summary>
    /// While true, LateUpdate skips the stuck-in-wall check; IniData clears it.
    /// </summary>
    [SerializeField] bool hasEscaped;
    public Rigidbody2D rb;
    protected bool invincible;
    protected bool isDamaging;
    protected bool isDefeated;
    protected bool isDying;
    /// <summary>
    /// Knockback cooldown: set when a push starts and cleared by a DOVirtual delayed call after
    /// AppData.knockBackInterval, counted in unscaled time.
    /// </summary>
    protected bool isKnocked = false;
    public float lifetime;
    public float outTime;
    public GameObject MarkedBySkill3 { get; set; }
    protected bool isFlipX;

    public float defenseMul = 1f;
    /// <summary>
    /// Last multiplier in TakeDamage, applied after the debuff terms and before the minimum of 1;
    /// at 1 it leaves damage unchanged.
    /// </summary>
    public float damageTakenMul = 1f;

    EliteHud eliteHud;
    bool isBleedStatus;
    float bleedTimeCount;
    float bleedTickTimer;

    GameObject shadow;

    /// <summary>
    /// Squared distance from the player beyond which the enemy counts as off-screen; 1296 is 36
    /// squared, so the cut-off is 36 world units, compared without a square root.
    /// </summary>
    private static readonly float OffScreenSqrRadius = 1296f;
    private bool _isOffScreen;
    private float _lastFacingDir;

    /// <summary>
    /// Must run after Awake, which fills rb, shadow and spriteRender, and before Start, which reads
    /// enemyData. buffManager is not assigned in this file, so it has to be set before the call.
    /// </summary>
    public void IniData()
    {
        EnemyStats.enemyData = Singleton<DataSource>.Instance.enemiesDatabase.GetData(Id);
        EnemyStats.Hp = EnemyStats.MaxHP;
        SpriteRenderer.color = Color.white;
        invincible = false;
        isDamaging = false;
        isDefeated = false;
        isDying = false;
        rb.simulated = true;
        if (hurtBoxCollider != null) hurtBoxCollider.enabled = true;
        outTime = 0;
        checkTimeCount = 0;
        hasEscaped = false;
        isBleedStatus = false;
        buffManager.ClearBuffs();
        // The subclass reset runs after the base flags are cleared but before the body type,
        // animator speed and material are restored.
        OnInitData();
        GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
        animator.speed = 1f;
        lifetime = 0f;
        // Picks the elite or normal material, which also replaces the dead material that
        // DeadAnimationCore put on the renderer.
        spriteRender.sharedMaterial = EnemyStats.enemyData.IsElte ? UISingleton<GameManager>.Instance.matEnemyElite : UISingleton<GameManager>.Instance.matEnemy;
        shadow.SetActive(true);
    }
    public virtual void OnDisable()
    {
    }

    /// <summary>
    /// Caches components and finds the HurtBox, Shadow and Center children by name; if a child is
    /// missing, Find returns null and the chained calls throw. The HurtBox gets an
    /// EnemyHurtCollision that points back at this manager.
    /// </summary>
    private void Awake()
    {
        spriteRender = gameObject.GetComponent<SpriteRenderer>();
        animator = transform.GetComponent<Animator>();
        spriteRender.sortingLayerName = SortLayerTag.Character.ToString();
        rb = GetComponent<Rigidbody2D>();
        gameObject.layer = LayerMask.NameToLayer(LayerTag.EnemyPhysical.ToString());
        transform.Find("HurtBox").gameObject.layer = LayerMask.NameToLayer(LayerTag.EnemyHurt.ToString());
        transform.Find("HurtBox").gameObject.GetOrAddComponent<EnemyHurtCollision>().enemyManager = this;
        hurtBoxCollider = transform.Find("HurtBox").GetComponent<Collider2D>();
        shadow = transform.Find("Shadow").gameObject;
        Center = transform.Find("Center");
    }

    private void Start()
    {
        // enemyData must already be loaded by IniData, since it is read here; for a boss this
        // stops the timer, hides the progress bar and stops the level.
        if (EnemyStats.enemyData.IsBoss)
        {
            ScenePlayerData.isStopTimer = true;
            UISingleton<GameManager>.Instance.uIBattleProgress.gameObject.SetActive(false);
            UISingleton<GameManager>.Instance.mapLevelManager.StopLevel();
        }
    }
    void Update()
    {
        if (!IsAlive) return;
        // Re-measures the distance to the player only every 30th frame; frames in between reuse
        // the cached flag.
        if (Time.frameCount % 30 == 0)
        {
            Vector2 diff = (Vector2)(Singleton<PlayerManager>.Instance.transform.position - transform.position);
            _isOffScreen = diff.sqrMagnitude > OffScreenSqrRadius;
        }
        // Off-screen enemies run the rest of Update on one frame in three. Adding the instance ID
        // spreads those frames across enemies so they do not all update on the same frame.
        if (_isOffScreen && ((Time.frameCount + GetInstanceID()) % 3) != 0) return;
        // isDefeated is true during the 0.15 s knockback windows, so movement pauses then while
        // facing, lifetime and bleed keep running.
        if (!isDefeated && !ScenePlayerData.isStopAllEnemy) OnMove();
        LookAtPlayer();
        lifetime += Time.deltaTime;

        BleedStatusDamage();
    }

    /// <summary>
    /// While bleeding, deals one tick per second of 10% of the player's final Attack, raised by
    /// both bleed talents; Attack 200 with bonuses 0.2 and 0.1 gives 20 × 1.3 = 26 per tick. Ticks
    /// use TakeDamage's default knockback and text, with a null attacker.
    /// </summary>
    private void BleedStatusDamage()
    {
        if (isBleedStatus)
        {
            bleedTickTimer -= Time.deltaTime;
            if (bleedTickTimer <= 0f)
            {
                bleedTickTimer = 1f;
                float totalPhysicalDamage = Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.Attack) * 0.1f;
                totalPhysicalDamage *= 1f + TalentManager.talentBonus.bleedOnPhysicalDmg + TalentManager.talentBonus.bleedEffectBonus;
                TakeDamage(new DamageResult(totalPhysicalDamage, false), null);
            }

            bleedTimeCount -= Time.deltaTime;
            // When the duration runs out, SetBleedStatus(false) clears the flag.
            if (bleedTimeCount <= 0f) SetBleedStatus(false);
        }
    }
    private void LateUpdate()
    {
        // 更新层级排序
        if (Time.frameCount % 2 == 0) AppData.SetOrderByPosition(spriteRender);
        
        // 非BOSS怪物的防卡墙检测（检查遍历优化）
        if (!EnemyStats.enemyData.IsBoss && !EnemyStats.enemyData.CanCrossWall && !hasEscaped && Time.time >= checkTimeCount)
        {
            // The next check comes in 0.3–0.35 s; the random part keeps enemies spawned together
            // from checking on the same frame.
            checkTimeCount = Time.time + 0.3f + Random.Range(0f, 0.05f);
            if (AppData.IsPositionBlocked(transform.position))
            {
                // 使用预计算的方向数组
                for (int i = 0; i < 12; i++) // 只检查12个方向
                {
                    // i % Length wraps around if PrecomputedDirs holds fewer than 12 offsets. The
                    // first unblocked candidate wins, and if none is free the enemy stays put
                    // until the next check.
                    var perturbation = AppData.PrecomputedDirs[i % AppData.PrecomputedDirs.Length];
                    var candidate = transform.position + perturbation;
                    if (!AppData.IsPositionBlocked(candidate))
                    {
                        transform.position = candidate;
                        break;
                    }
                }
            }
        }
    }  
    /// <summary>
    /// Returns early while invincible, dead or during isStopAllEnemy, so those hits add nothing to
    /// totalDamage.
    /// </summary>
    public void TakeDamage(DamageResult damage, GameObject attacker = null, bool isKnock = true, float knockValue = 0.12f, bool showTxt = true)
    {
        if (invincible || !IsAlive || ScenePlayerData.isStopAllEnemy) return;
        if (buffManager.isPoisoned)
        {
            // Poison adds its effect plus the poison talent: with effect 0.2 and talent 0.1, 100
            // damage becomes 130.
            damage.Damage = damage.Damage * (1 + BuffManager.GetBuffFinalEffect(buffManager.GetBuff(BuffType.Poison)) + TalentManager.talentBonus.poisonDebuffDmgAmp);
        }
        if (buffManager.GetBuffCount() >= 2)
        {
            // With two or more buffs active, the multi-debuff talent multiplies again, e.g. 130 ×
            // 1.15 = 149.5.
            damage.Damage *= 1 + TalentManager.talentBonus.multiDebuffDmgBoost;
        }

        // 任意 Buff 乘算区在此区间
        damage.Damage *= damageTakenMul;
        if (damage.Damage < 1f) damage.Damage = 1f; // 减伤下限，避免“死区”

        // Hp can drop below zero here, since IsAlive only checks for > 0.
        EnemyStats.Hp -= damage.Damage;
        // Bosses, hits with isKnock false and the enemy ids listed here get no push and no
        // movement pause.
        if (!EnemyStats.enemyData.IsBoss & isKnock && EnemyStats.enemyData.Id != 8 && EnemyStats.enemyData.Id != 1002 && EnemyStats.enemyData.Id != 1003)
        {
            // isKnocked limits the push to one per knockBackInterval, while Defeated below still
            // pauses movement on every hit that qualifies.
            if (!isKnocked && EnemyStats.enemyData.IsCanKnock)
            {
                this.StartCoroutine(KnockBackByForce(Singleton<PlayerManager>.Instance.transform.position, knockValue));
                if (damage.IsCritical) knockValue *= 1.2f;
                isKnocked = true;
                DOVirtual.DelayedCall(AppData.knockBackInterval, () => isKnocked = false, true);
            }
            StartCoroutine(Defeated());
        }

        // isDamaging allows only one Flash at a time; Flash clears it when it ends.
        if (!isDamaging)
        {
            isDamaging = true;
            if (EnemyStats.Id != 1001) StartCoroutine(Flash(spriteRender, 0.1f));
        }
        if (isKnock)
        {
            GameObject boomEffect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Enemy_Die_Boom, 0.1f);
            boomEffect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            boomEffect.transform.position = transform.position;
        }
        AudioManager.Instance.PlaySound(AudioHash.Enemy_Take_Damage, 1f, 1f);
        OnTakeDamage();

        ScenePlayerData.totalDamage += damage.Damage;
        if (showTxt) UISingleton<GameManager>.Instance.ShowDamage(Center.position, damage, DamageNumberType.Enemy, EnemyStats.enemyData.IsBoss ? 3 : 1);

        // Only the hit that takes Hp to zero gets here, because later hits return at the IsAlive
        // check. A kill by a MagicHurtCollision starts the magic bonus window when the CastSpeed
        // node exists.
        if (!IsAlive)
        {
            if (attacker && attacker.GetComponent<MagicHurtCollision>())
            {
                if (CharactersAdvManager.GetAdvNode(WeaponAffixesType.CastSpeed, 3) != null)
                    ScenePlayerData.advMagicDamageBonusTimeCount = 5f;//技能爆炸5秒
            }
            ScenePlayerData.killEnemyNum += 1;
            Singleton<SkillManager>.Instance.OnKillEnemy(gameObject);
            ToDead(damage.IsCritical, attacker);
        }
    }
    /// <summary>
    /// Sets the flag and refills the duration to 5 + (1 + bleedDurationBonus) seconds, so a bonus
    /// of 0.5 gives 6.5 s. Calling it again while bleeding refreshes the duration rather than
    /// stacking.
    /// </summary>
    public void SetBleedStatus(bool value)
    {
        isBleedStatus = value;
        bleedTimeCount = 5 + (1 + TalentManager.talentBonus.bleedDurationBonus);
    }
    /// <summary>
    /// Turns on the shader's _Flash for duration seconds of scaled time; DeadAnimationCore also
    /// waits on it for 0.2 s after switching to the dead material.
    /// </summary>
    IEnumerator Flash(SpriteRenderer sprite, float duration)
    {
        // Reading sprite.material gives this renderer its own material instance. Assigning the
        // saved shared material afterwards puts the renderer back on the common material once the
        // flash ends, and the instance is destroyed.
        Material sharedMat = sprite.sharedMaterial;
        Material mat = sprite.material;
        mat.SetFloat("_Flash", 1f);
        yield return new WaitForSeconds(duration);
        mat.SetFloat("_Flash", 0f);
        sprite.sharedMaterial = sharedMat;
        Destroy(mat);
        isDamaging = false;
    }
    void DropItem(bool isCrit, GameObject attacker)
    {
        List<DropModifier> dropModifiers = new List<DropModifier>();

        // A boss hands its drops to a spawned chest instead of scattering them. Normal enemies
        // call DoDrop directly, with the drop modifiers built below.
        if (EnemyStats.enemyData.IsBoss)
        {
            // dropModifiers is still empty here, so boss drops get no bonuses.
            List<GameObject> dropItems = DropGroupManager.GetAllDropItems(this.transform, DropSourceType.Enemy, dropModifiers);
            Vector3 pos = transform.position;
            if (EnemyStats.enemyData.Id == 1001)
                pos = transform.position + new Vector3(0, -2.5f, 0);
            var bossPrefab = Resources.Load<GameObject>("Prefabs/Map/Map_Tile_Building_12");
            var boxObj = Instantiate(bossPrefab, UISingleton<GameManager>.Instance.mapManager.transform);
            boxObj.transform.position = pos;
            boxObj.GetComponent<MapTile>().TileType = MapTileType.BuildingTile;
            // 将掉落物品列表传递给箱子
            boxObj.GetComponent<MapBuilding12>().SetDropObjs(dropItems);

            // Random walk of up to 100 one-unit steps from the chest spot until an unblocked
            // position is found; if none is found, the cart goes at the last step reached.
            for (int i = 0; i < 100; ++i)
            {
                var perturbation = Random.insideUnitCircle;
                var dir = perturbation.normalized;
                pos += new Vector3(dir.x, dir.y, 0);
                if (!AppData.IsPositionBlocked(pos))
                    break;
            }

            // The cart is added to mapManager.buildings, to the minimap and to the target
            // indicators.
            GameObject cart = Instantiate(UISingleton<GameManager>.Instance.mapManager.mapCreate.BuildingPrefab(0), UISingleton<GameManager>.Instance.mapManager.transform);
            cart.transform.position = pos;
            cart.GetComponent<MapTile>().TileType = MapTileType.BuildingTile;
            cart.GetComponent<MapBuilding0>().Show(pos, false);
            UISingleton<GameManager>.Instance.mapManager.buildings.Add(cart);

            // 添加到小地图上
            UISingleton<UIMinMap>.Instance.AddIcon(MinMapIconType.MineCart, cart);
            UISingleton<GameManager>.Instance.targetIndicatorManager.AddIndicatorMineCar(cart.transform);
        }
        else
        {
            DropModifier modifier = new DropModifier();
            // Starts at 1 plus the stage bonus and adds each Id 15 upgrade, the current skill's
            // DropRateIncrease and, for weapon kills, weaponMaterialDropBonus; e.g. 0.2 + 0.1 +
            // 0.05 gives 1.35.
            float coinMultiplier = 1f + MapLevelStageConfig.mapLevelStageReward.DropCoinBonus;
            foreach (UpgradeChoiceDataInfo upgradeChoiceDataInfo in ScenePlayerData.upgradeChoiceDatas)
            {
                if (upgradeChoiceDataInfo.Id == 15) coinMultiplier += upgradeChoiceDataInfo.ExtraValue1; //获得增加无限制货币掉率
            }
            if (Singleton<SkillManager>.Instance.curSkill) coinMultiplier += Singleton<SkillManager>.Instance.skillData.DropRateIncrease;
            //玩家：武器效果
            if (attacker && attacker.GetComponent<PlayerWeaponCollision>())
                coinMultiplier += ScenePlayerData.weaponMaterialDropBonus;

            // The same multiplier scales both the Prop and the Materail chances.
            modifier.dropType = DropType.Prop;
            modifier.chanceMultiplier = coinMultiplier;
            dropModifiers.Add(modifier);

            modifier = new DropModifier();
            modifier.dropType = DropType.Materail;
            modifier.chanceMultiplier = coinMultiplier;
            dropModifiers.Add(modifier);

            // 临时 buff：暴击额外掉币
            if (isCrit)
            {
                var advNode = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritDamage, 1);
                if (advNode != null)
                {
                    modifier = new DropModifier();
                    modifier.dropType = DropType.Coin;
                    // Bonus2 is truncated to a whole extra coin count.
                    modifier.flatCountBonus = (int)advNode.Bonus2;
                    dropModifiers.Add(modifier);
                }
            }

            List<GameObject> dropItems = DropGroupManager.GetAllDropItems(this.transform, DropSourceType.Enemy, dropModifiers);
            DropGroupManager.DoDrop(this.transform, dropItems, 1f);
        }
    }
    /// <summary>
    /// isDying makes this run once per life, even when both TakeDamage and SlowToGameOver reach it;
    /// IniData clears the flag. The hurt box collider is disabled at once.
    /// </summary>
    public void ToDead(bool isCrit, GameObject attacker = null)
    {
        if (isDying) return;
        isDying = true;
        if (hurtBoxCollider != null) hurtBoxCollider.enabled = false;
        DropTracker.RecordKill();

        // 杀死敌人回复 1 血量
        if (Singleton<SkillManager>.Instance.curSkill && Singleton<SkillManager>.Instance.curSkill.skillData.Id == 6)
            Singleton<PlayerManager>.Instance.CharacterStats.CurrentHp += 1;

        // 是否是精英怪物
        if (UISingleton<GameManager>.Instance.mapLevelManager.curElites.Contains(this.gameObject)) UISingleton<GameManager>.Instance.mapLevelManager.curElites.Remove(this.gameObject);
        // Each list is checked with Contains before Remove, so an enemy missing from a list is
        // simply skipped.
        if (UISingleton<GameManager>.Instance.mapLevelManager.curTanks.Contains(this.gameObject)) UISingleton<GameManager>.Instance.mapLevelManager.curTanks.Remove(this.gameObject);
        if (UISingleton<GameManager>.Instance.mapLevelManager.curRanges.Contains(this.gameObject)) UISingleton<GameManager>.Instance.mapLevelManager.curRanges.Remove(this.gameObject);

        GameObject die_BommEffect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Enemy_Die_Boom, 0f);
        // The death effect is parented to this enemy so it follows the death slide.
        die_BommEffect.transform.parent = this.transform;
        die_BommEffect.transform.position = Center.position;
        DropItem(isCrit, attacker);
        Singleton<SkillManager>.Instance.OnKillEnemy(gameObject);
        //skill3
        if (MarkedBySkill3 != null)
        {
            Destroy(MarkedBySkill3);
            MarkedBySkill3 = null;
        }
        // OnDeath runs after drops are spawned and before the death animation or boss sequence
        // starts.
        OnDeath();
        if (EnemyStats.enemyData.IsBoss)
            this.StartCoroutine(SlowToGameOver()); // BOSS慢动作
        else
            this.StartCoroutine(DeadAnimation());
        GuideTaskManager.UpdateProgress(GuideTaskType.KillMonster, EnemyStats.Id, 1);
    }
    public IEnumerator DeadAnimation()
    {
        // Wrapping the core in RunCoroutineSafely means an exception there is logged, and this
        // method still restores physics and returns the object to EnemyPool. The return is skipped
        // if the object is already inactive.
        yield return StartCoroutine(RunCoroutineSafely(DeadAnimationCore()));
        rb.simulated = true;
        if (gameObject.activeInHierarchy)
        {
            UISingleton<EnemyPool>.Instance.ReturnToPool(this.gameObject, Id);
        }
    }

    private IEnumerator DeadAnimationCore()
    {
        float outD = 0.8f;
        float duration = 0.5f;
        // Except for the two listed ids, the body slides 0.8 units away from the player over 0.5 s
        // with physics off; SetUpdate(true) makes the tween ignore timeScale.
        if (EnemyStats.enemyData.Id != 1002 && EnemyStats.enemyData.Id != 1003)
        {
            Vector3 dir = -((Vector2)(Singleton<PlayerManager>.Instance.transform.position - transform.position)).normalized;
            rb.simulated = false;
            transform.DOMove(transform.position + dir * outD, duration).SetUpdate(true);
        }
        spriteRender.sharedMaterial = UISingleton<GameManager>.Instance.matEnemyDead;
        yield return StartCoroutine(Flash(spriteRender, 0.2f));
        shadow.SetActive(false);
        float flayDuration = 0.6f;

        // For each item that EachItemById passes for id 50, spawns an effect that flies 3 units in
        // a random direction over 0.6 s, turned to that direction plus 90 degrees. Its damage is
        // player Attack × the item's first StarEffectBonus, and this enemy is excluded from its
        // hits.
        AppData.EachItemById(50, item => {
            GameObject shanguang = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item50_Effect, flayDuration);
            shanguang.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            shanguang.transform.position = this.transform.position;

            shanguang.transform.DOKill();
            Vector3  dir22 = Random.insideUnitCircle.normalized;
            Vector3 pos22 = transform.position + dir22 * 3f;
            float angle = Mathf.Atan2(dir22.y, dir22.x) * Mathf.Rad2Deg + 90f;
            shanguang.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            shanguang.transform.DOMove(pos22, flayDuration).SetEase(Ease.OutQuad);
            // 物理碰撞
            ItemHurtCollision itemHurtCollision = shanguang.GetOrAddComponent<ItemHurtCollision>();
            itemHurtCollision.propItem = item;
            itemHurtCollision.effectType = EffectType.Item50_Effect;
            itemHurtCollision.isReturnOnHit = true;
            itemHurtCollision.excludeEnemy.Add(this);
            itemHurtCollision.damage = Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.Attack) * ((item.BagItemBase as PropData).StarEffectBonus[0]);
        });
        yield return StartCoroutine(AnimateDissolve(duration)); // 消融动画
    }

    /// <summary>
    /// Steps the inner enumerator by hand, because C# forbids yield return inside a try that has a
    /// catch. Only MoveNext is guarded: an exception is logged and ends the routine, and each
    /// yielded value is passed on for Unity to wait on.
    /// </summary>
    private IEnumerator RunCoroutineSafely(IEnumerator routine)
    {
        while (true)
        {
            bool moveNext;
            try
            {
                moveNext = routine.MoveNext();
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"DeadAnimation failed for enemy {Id}: {ex}");
                yield break;
            }

            if (!moveNext)
            {
                yield break;
            }

            yield return routine.Current;
        }
    }

    IEnumerator AnimateDissolve(float duration)
    {
        // Reading material makes a per-renderer instance, and _Amount goes linearly to 1 over
        // duration in unscaled time; the real-time wait matches that.
        spriteRender.material.DOFloat(1f, "_Amount", duration).SetEase(Ease.Linear).SetUpdate(true);
        yield return new WaitForSecondsRealtime(duration);
    }

    public IEnumerator KnockBackByForce(Vector3 center, float force)
    {
        // Skipped if already defeated. Otherwise pushes force units directly away from center over
        // 0.15 real seconds with physics off, then restores physics and movement; the default
        // force of 0.12 moves 0.12 units.
        if (!isDefeated)
        {
            isDefeated = true;
            Vector3 dir = -((Vector2)(center - transform.position)).normalized;
            rb.simulated = false;
            transform.DOMove(transform.position + dir * force, 0.15f).SetUpdate(true);
            yield return new WaitForSecondsRealtime(0.15f);
            rb.simulated = true;
            isDefeated = false;
        }
    }
    public IEnumerator Defeated()
    {
        // Pauses movement and physics for 0.15 real seconds; when started alongside
        // KnockBackByForce, both restore the same flags at about the same moment.
        isDefeated = true;
        rb.simulated = false;
        yield return new WaitForSecondsRealtime(0.15f);
        rb.simulated = true;
        isDefeated = false;
    }

    public virtual void OnInitData() { }
    public virtual void OnDeath() { }
    /// <summary>
    /// BOSS 死亡的时候，慢动作
    /// </summary>
    IEnumerator SlowToGameOver()
    {
        ScenePlayerData.isBossDead = true;
        if (AppData.curMapLevel == 1)
            (this as EnemyBoss1000).PlayerDieAnimation();
        Singleton<PlayerManager>.Instance.IgnoreMovement = true;
        UISingleton<GameManager>.Instance.mapLevelManager.StopLevel();
        // Slows the game to 20% and shrinks fixedDeltaTime to 0.004, so physics still steps every
        // 0.02 real seconds; both values are reset after the wait.
        Time.timeScale = 0.2f;
        Time.fixedDeltaTime = 0.02f * Time.timeScale;
        UISingleton<GameManager>.Instance.mapManager.ClearBuilding();
        UISingleton<GameManager>.Instance.targetIndicatorManager.RemoveAllIndicator();
        // Waits in real time because scaled time now runs at a fifth of its normal speed.
        yield return new WaitForSecondsRealtime(1.5f);
        UISingleton<EnemyPool>.Instance.ReturnToPool(this.gameObject, Id);
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;
        Singleton<PlayerManager>.Instance.IgnoreMovement = false;
        Singleton<PlayerManager>.Instance.StopMagic();
        
        // 逐一通知剩余敌人死亡（以便触发掉落等逻辑）
        foreach (var e in ScenePlayerData.enemies.ToList())
        {
            if (e) e.ToDead(false, null);
        }
        // The loop above walks a ToList copy, and only then is the list itself cleared.
        ScenePlayerData.enemies.Clear();
    }
    /// <summary>
    /// 受到攻击时
    /// </summary>
    public virtual void OnTakeDamage() { }
    /// <summary>
    /// 怪物移动
    /// </summary>
    public virtual void OnMove()
    {
        var moveSpeed = EnemyStats.MoveSpeed;
        if (buffManager.isFrozen)
        {
            // Frozen speed is scaled by 1 + the Ice buff's EffectValue, so an EffectValue of -0.3
            // gives 70% speed.
            moveSpeed = moveSpeed * (1 + buffManager.GetBuff(BuffType.Ice).EffectValue);
        }
        Vector2 dir = new Vector2(0, 0);
        if (EnemyStats.enemyData.CanCrossWall)
        {
            dir = (Singleton<PlayerManager>.Instance.transform.position - transform.position).normalized;
        }
        else
        {
            // Enemies that cannot cross walls follow the flow field direction at their position;
            // wall-crossers head straight for the player.
            dir = UISingleton<GameManager>.Instance.mapManager.flowFieldManager.GetDirection(transform.position);
        }
        // Moves the transform directly, not through rb, using scaled deltaTime.
        transform.position += (Vector3)(dir * moveSpeed * Time.deltaTime);
    }
    /// <summary>
    /// 朝向玩家
    /// </summary>
    public virtual void LookAtPlayer()
    {
        // Runs on one frame in three, staggered by instance ID like the off-screen skip in Update.
        if ((Time.frameCount + GetInstanceID()) % 3 != 0) return;
        Vector2 dir = (Singleton<PlayerManager>.Instance.transform.position - transform.position).normalized;
        // facingDir is +1 when the player is to the right and -1 otherwise, and isFlipX reverses
        // that. _lastFacingDir starts at 0, so the first check always writes the scale, and after
        // that it is only written when the sign changes.
        float facingDir = isFlipX ? (dir.x < 0 ? 1 : -1) : (dir.x > 0 ? 1 : -1);
        if (facingDir == _lastFacingDir) return;
        _lastFacingDir = facingDir;
        transform.localScale = new Vector3(facingDir * Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
    }
    /// <summary>
    /// 碰撞伤害
    /// </summary>
    /// <param name="player"></param>
    public virtual DamageResult GetDamage(PlayerManager player)
    {
        // Enemies 1000 and 1001 take their attack from their config components instead of
        // EnemyStats.Attack.
        float damage = EnemyStats.Attack;
        if (EnemyStats.Id == 1000)
        {
            damage = this.gameObject.GetComponent<EnemyBoss1000Config>().GetAttack();
        }
        else if (EnemyStats.Id == 1001)
        {
            damage = this.gameObject.GetComponent<EnemyBoss1001Config>().GetAttack();
        }
        float playerDef = player.CharacterStats.GetStatsFinalValue(WeaponAffixesType.Defense);
        float reduceDamage = damage;
        reduceDamage = AppData.GetDamageRed(reduceDamage, playerDef);
        if (player.IsAbsorbingDamage)
        {
            // While the player absorbs, the unreduced damage goes into AbsorbedDamage and the hit
            // deals 0.
            player.AbsorbedDamage += damage;
            return new DamageResult(0, false);
        }

        // Otherwise the hit deals at least 1: a defense-reduced 0.4 becomes 1.
        if (reduceDamage < 1)
            return new DamageResult(1f, false);
        return new DamageResult(reduceDamage, false);
    }
}
