using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The hero: walks from GameInput, dashes, takes damage (invincibility, dodge, block, absorb,
/// revive, death), gains experience and levels up. It also owns the run's player-side timers and
/// tells the rest of the game when the primary weapon changes.
/// </summary>
public class PlayerManager : Singleton<PlayerManager>
{
    /// <summary>
    /// Serialized inline, so the hero's base values are edited on this component. Unity always
    /// builds a serializable class field, so the data exists even before it is filled in.
    /// </summary>
    [Header("角色属性")]
    public CharacterStats CharacterStats = new CharacterStats { characterData = new CharacterData() };

    /// <summary>
    /// Where effects, enemies and drops aim at the hero; the feet are at transform.position.
    /// </summary>
    [Header("角色中心点")]
    public Transform center;

    /// <summary>
    /// Interaction prompt icons: [0] keyboard, [1] gamepad.
    /// </summary>
    [Header("交互提示图标")]
    public List<Sprite> chatIconSprites = new List<Sprite>();

    [Header("冲刺")]
    [SerializeField] private float dashSpeed = 12f;
    [SerializeField] private float dashDuration = 0.15f;

    [Header("减速")]
    [SerializeField] private float slowDuration = 1.5f;
    [SerializeField] private float slowRate = 0.5f;

    [Header("复活")]
    [SerializeField] private float reviveTime = 1.5f;
    [SerializeField] private float reviveInvincibleTime = 2f;

    [Header("死亡后结算界面延迟")]
    [SerializeField] private float gameOverDelay = 1.5f;

    [HideInInspector] public CharacterManager Character;
    [HideInInspector] public Rigidbody2D rb;
    [HideInInspector] public BagItemTimerManager ItemTimerManager;
    /// <summary>
    /// Set by the dash HUD in its Start, since the charges live on the HUD.
    /// </summary>
    [HideInInspector] public PlayerDash PlayerDash;

    /// <summary>
    /// 1 faces right, -1 faces left. The weapon sprite mirrors itself from this value.
    /// </summary>
    [HideInInspector] public int CharacterDirecton = 1;
    /// <summary>
    /// Written by each weapon hit: 1 the random-damage item raised it, -1 lowered it, 0 neither.
    /// </summary>
    [HideInInspector] public int DamageFloatType;
    /// <summary>
    /// Hits that are dodged for free before the dodge roll; the oracle item adds them.
    /// </summary>
    [HideInInspector] public int DodgeCountEx;
    /// <summary>
    /// While set, hits are stored in AbsorbedDamage instead of hurting the hero.
    /// </summary>
    [HideInInspector] public bool IsAbsorbingDamage;
    [HideInInspector] public float AbsorbedDamage;
    /// <summary>
    /// While set, input does not move the hero; attacks and timers go on.
    /// </summary>
    [HideInInspector] public bool IgnoreMovement;

    public bool IsAlive { get; private set; } = true;

    /// <summary>
    /// True while dashing and for a while after a revive. Hits that must land ignore it.
    /// </summary>
    public bool Invincible => isDashing || invincibleTimeCount > 0f;

    private PlayerWeapon playerWeapon;
    private Vector2 moveDirection;
    private bool isDashing;
    private bool isKnockBack;
    private bool useDash1Animation;
    private float invincibleTimeCount;
    private float slowTimeCount;
    private int pendingUpgradeTimes;
    private AudioSource runAudio;
    private AudioClip runAudioClip;
    private BagItem lastPrimaryWeapon;
    private BagItemBase lastPrimaryWeaponData;

    protected override void Awake()
    {
        base.Awake();
        Character = GetComponentInChildren<CharacterManager>(true);
        rb = GetComponent<Rigidbody2D>();
        ItemTimerManager = GetComponent<BagItemTimerManager>();
        playerWeapon = GetComponentInChildren<PlayerWeapon>(true);

        // The bag is not loaded yet, so the hero starts from the base HP. The bag's max-HP event
        // then rescales it, keeping the hero at full health.
        CharacterStats.Hp = CharacterStats.characterData.Hp * (1 + MapLevelStageConfig.PlayerHpReduceBonus);
        CharacterStats.CurrentHp = CharacterStats.Hp;
    }

    void Update()
    {
        UpdateTimers();

        if (!IsAlive)
        {
            return;
        }

        if (!isDashing && !isKnockBack)
        {
            // An open screen takes the keys and the stick, so the hero stands still behind it.
            bool canControl = !IgnoreMovement && !UISingleton<UIManager>.Instance.HasActiveUI;
            Move(canControl ? GameInput.Move() : Vector2.zero);
            if (canControl && GameInput.SpacePressedThisFrame())
            {
                TryDash();
            }
        }

        OpenPendingUpgrade();
    }

    /// <summary>
    /// Velocity comes from the input and the final move speed; the walk animation follows the
    /// input strength, and turning left or right flips the hero and the weapon.
    /// </summary>
    private void Move(Vector2 input)
    {
        moveDirection = input;
        float speed = CharacterStats.GetStatsFinalValue(WeaponAffixesType.MoveSpeed);
        if (slowTimeCount > 0f)
        {
            speed *= slowRate;
        }
        rb.velocity = input * speed;
        Character.SetSpeed(input.magnitude);

        if (input.x > 0f && CharacterDirecton != 1)
        {
            SetDirection(1);
        }
        else if (input.x < 0f && CharacterDirecton != -1)
        {
            SetDirection(-1);
        }

        if (input.sqrMagnitude > 0f)
        {
            PlayRunAudio();
        }
        else
        {
            StopRunAudio();
        }
    }

    private void SetDirection(int direction)
    {
        CharacterDirecton = direction;
        Character.SetLocalScale(new Vector3(direction, 1f, 1f));
        playerWeapon.OnChangeDirection();
    }

    /// <summary>
    /// Footsteps replay whenever the last one has finished while the hero keeps walking.
    /// </summary>
    private void PlayRunAudio()
    {
        if (runAudio != null && runAudio.isPlaying && runAudio.clip == runAudioClip)
        {
            return;
        }
        runAudio = AudioManager.Instance.PlaySound(AudioHash.Hero_Run);
        runAudioClip = runAudio != null ? runAudio.clip : null;
    }

    /// <summary>
    /// Stops the footsteps only if the pooled source still plays them, so a sound that has since
    /// taken the source is left alone.
    /// </summary>
    public void StopRunAudio()
    {
        if (runAudio != null && runAudio.clip == runAudioClip && runAudio.isPlaying)
        {
            runAudio.Stop();
        }
        runAudio = null;
        runAudioClip = null;
    }

    /// <summary>
    /// Spends a charge (in battle) and bursts along the move direction, or the facing when
    /// standing still. The hero cannot be hit during the burst.
    /// </summary>
    private void TryDash()
    {
        if (PlayerDash == null || !PlayerDash.TryDash())
        {
            return;
        }
        Vector2 direction = moveDirection.sqrMagnitude > 0f ? moveDirection.normalized : (Vector2)GetFaceDirection();
        StartCoroutine(Dash(direction));
    }

    private IEnumerator Dash(Vector2 direction)
    {
        isDashing = true;
        // The two dash animations take turns.
        if (useDash1Animation)
        {
            Character.PlayDash1Animation();
        }
        else
        {
            Character.PlayDash0Animation();
        }
        useDash1Animation = !useDash1Animation;
        Character.dashEffect.SetActive(true);
        rb.velocity = direction * dashSpeed;
        yield return new WaitForSeconds(dashDuration);
        rb.velocity = Vector2.zero;
        Character.dashEffect.SetActive(false);
        isDashing = false;
    }

    /// <summary>
    /// Counts down the hero's own timers and the run's advancement timers, and regenerates HP in
    /// battle.
    /// </summary>
    private void UpdateTimers()
    {
        float deltaTime = Time.deltaTime;
        invincibleTimeCount = Mathf.Max(0f, invincibleTimeCount - deltaTime);
        slowTimeCount = Mathf.Max(0f, slowTimeCount - deltaTime);

        if (!AppData.isInBattle)
        {
            return;
        }
        ScenePlayerData.advCritDamageBonusTimeCount = Mathf.Max(0f, ScenePlayerData.advCritDamageBonusTimeCount - deltaTime);
        ScenePlayerData.advCritAttackSpeedBonusTimeCount = Mathf.Max(0f, ScenePlayerData.advCritAttackSpeedBonusTimeCount - deltaTime);
        ScenePlayerData.advMagicDamageBonusTimeCount = Mathf.Max(0f, ScenePlayerData.advMagicDamageBonusTimeCount - deltaTime);

        if (IsAlive && deltaTime > 0f)
        {
            // Life regen is HP per second.
            float regen = CharacterStats.GetStatsFinalValue(WeaponAffixesType.LifeRegen);
            if (regen > 0f)
            {
                CharacterStats.CurrentHp += regen * deltaTime;
            }
        }
    }

    public Vector3 GetCurMoveDirection()
    {
        return moveDirection;
    }

    public Vector3 GetFaceDirection()
    {
        return new Vector3(CharacterDirecton, 0f, 0f);
    }

    /// <summary>
    /// Stops the hero where it stands and keeps input from moving it until ResumHeroMove.
    /// </summary>
    public void StopHeroMove()
    {
        IgnoreMovement = true;
        moveDirection = Vector2.zero;
        rb.velocity = Vector2.zero;
        Character.SetSpeed(0f);
        StopRunAudio();
    }

    public void ResumHeroMove()
    {
        IgnoreMovement = false;
    }

    #region 受伤
    /// <summary>
    /// Order: a forced-lethal hit kills outright; absorbing stores the hit; unless the hit must
    /// land, invincibility ignores it and a free dodge, then the dodge roll, avoid it; block
    /// strength takes its share off the rest. A hit that empties HP revives the hero while revives
    /// remain, and otherwise ends the run.
    /// </summary>
    public void TakeDamage(DamageResult damage, GameObject attacker = null, bool mustHit = false, bool isSlow = false, bool forceLethal = false)
    {
        if (!IsAlive)
        {
            return;
        }

        if (forceLethal)
        {
            ShowHurt(damage);
            CharacterStats.CurrentHp = 0;
            OnLethalHit(true);
            return;
        }

        if (IsAbsorbingDamage)
        {
            AbsorbedDamage += damage.Damage;
            return;
        }

        if (!mustHit)
        {
            if (Invincible)
            {
                return;
            }
            if (DodgeCountEx > 0)
            {
                DodgeCountEx--;
                ReleaseOracleTimer();
                ShowDamageEffect(EffectType.Damage_Miss);
                return;
            }
            float dodgeChance = CharacterStats.GetStatsFinalValue(WeaponAffixesType.DodgeChance);
            if (Random.Range(0f, 1f) < dodgeChance)
            {
                ShowDamageEffect(EffectType.Damage_Miss);
                return;
            }
        }

        float blockRate = Mathf.Clamp01(CharacterStats.GetStatsFinalValue(WeaponAffixesType.BlockStrength));
        if (blockRate > 0f && damage.Damage > 0f)
        {
            damage.Damage *= 1f - blockRate;
            ShowDamageEffect(EffectType.Damage_Block);
        }

        if (damage.Damage <= 0f)
        {
            return;
        }

        CharacterStats.CurrentHp -= damage.Damage;
        ShowHurt(damage);

        if (isSlow)
        {
            slowTimeCount = slowDuration;
        }

        if (CharacterStats.CurrentHp <= 0f)
        {
            OnLethalHit(false);
        }
    }

    /// <summary>
    /// The oracle item pauses its timer once it grants a dodge; spending that dodge restarts it.
    /// </summary>
    private void ReleaseOracleTimer()
    {
        bool released = false;
        AppData.EachItemById(60, (item) =>
        {
            if (released || !item.itemTimerLabel || !item.itemTimerLabel.isTrigger)
            {
                return;
            }
            released = true;
            item.itemTimerLabel.SetTrigger(false);
            float duration = ItemTimerManager.GetTimerItemDuration((item.BagItemBase as PropData).EffectDuration);
            item.itemTimerLabel.ResetDuration(duration);
        });
    }

    private void ShowHurt(DamageResult damage)
    {
        Character.OnTakeDamage();
        AudioManager.Instance.PlaySound(AudioHash.Hero_Hurt);
        GameInput.PlayGamepadRumble(0.4f, 0.6f, 0.15f);
        if (UISingleton<GameManager>.Instance)
        {
            UISingleton<GameManager>.Instance.ShowDamage(center.position, damage, DamageNumberType.Player);
        }
        ShowDamageEffect(EffectType.Hero_Blood_Mid);
    }

    private void ShowDamageEffect(EffectType effectType)
    {
        GameObject effect = UISingleton<EffectPool>.Instance.SpawnEffect(effectType, 0.5f);
        effect.transform.position = center.position;
    }

    /// <summary>
    /// A revive is used while the run has fewer revives spent than the ReviveCount stat, unless the
    /// hit is forced lethal.
    /// </summary>
    private void OnLethalHit(bool forceLethal)
    {
        int maxRevive = (int)CharacterStats.GetStatsFinalValue(WeaponAffixesType.ReviveCount);
        if (!forceLethal && ScenePlayerData.reviveCount < maxRevive)
        {
            StartCoroutine(Revive());
            return;
        }
        StartCoroutine(Dead());
    }

    private void StopOnGround()
    {
        IsAlive = false;
        moveDirection = Vector2.zero;
        rb.velocity = Vector2.zero;
        Character.SetSpeed(0f);
        StopRunAudio();
        Character.PlayDeadAnimation();
    }

    /// <summary>
    /// The hero falls, gets up with full HP after reviveTime and stays invincible for a while.
    /// </summary>
    private IEnumerator Revive()
    {
        ScenePlayerData.reviveCount++;
        StopOnGround();
        yield return new WaitForSecondsRealtime(reviveTime);
        Character.PlayReviveAnimation();
        CharacterStats.CurrentHp = CharacterStats.Hp;
        invincibleTimeCount = reviveInvincibleTime;
        IsAlive = true;
        AchieveManager.CheckAchieve(AchieveType.Revive);
    }

    /// <summary>
    /// The game stops at once (the death animation and the death overlay run on unscaled time),
    /// and the game-over screen opens after gameOverDelay real seconds.
    /// </summary>
    private IEnumerator Dead()
    {
        StopOnGround();
        AudioManager.Instance.PlaySound(AudioHash.Hero1_Dead);
        UISingleton<UIManager>.Instance.PauseGame();
        if (UISingleton<UINearDeath>.Instance)
        {
            UISingleton<UINearDeath>.Instance.SetDeathStatus();
        }
        yield return new WaitForSecondsRealtime(gameOverDelay);
        UISingleton<UIManager>.Instance.OpenUI(UISingleton<UIGameOver>.Instance.gameObject);
    }

    /// <summary>
    /// Pushes the hero force units along dir over 0.15 s; input is ignored until the push ends.
    /// </summary>
    public IEnumerator KnockBackByForce(Vector3 dir, float force)
    {
        if (isKnockBack || !IsAlive)
        {
            yield break;
        }
        isKnockBack = true;
        rb.velocity = Vector2.zero;
        // Cleared when the tween ends or is killed, so a caller that stops this coroutine early
        // does not leave the hero stuck.
        transform.DOMove(transform.position + dir * force, 0.15f).OnKill(() => isKnockBack = false);
        yield return new WaitForSeconds(0.15f);
    }
    #endregion

    #region 经验
    /// <summary>
    /// Experience is scaled by the exp gain bonus. currentTotalExp is the progress inside the
    /// current level, so each level-up carries the surplus over (CharacterExp gives the cost of
    /// each level); totalExp keeps the whole run's sum.
    /// </summary>
    public void AddExp(int exp)
    {
        if (!IsAlive)
        {
            return;
        }
        float gainRate = CharacterStats.GetStatsFinalValue(WeaponAffixesType.ExpGainRate);
        float gain = exp * (1f + gainRate);
        if (gain <= 0f)
        {
            return;
        }
        ScenePlayerData.totalExp += gain;
        ScenePlayerData.currentTotalExp += gain;

        int needExp = CharacterExp.GetExpToNextLevel(ScenePlayerData.level);
        while (ScenePlayerData.currentTotalExp >= needExp)
        {
            ScenePlayerData.currentTotalExp -= needExp;
            ScenePlayerData.level++;
            OnLevelUp();
            needExp = CharacterExp.GetExpToNextLevel(ScenePlayerData.level);
        }
    }

    /// <summary>
    /// Heals by the level-up recovery stat, plays the level-up effect (its PlayerLevelUp pushes
    /// nearby enemies away) and queues one upgrade pick.
    /// </summary>
    private void OnLevelUp()
    {
        float recovery = CharacterStats.GetStatsFinalValue(WeaponAffixesType.UpgradeLifeRecovery);
        if (recovery > 0f)
        {
            CharacterStats.CurrentHp += recovery;
        }

        GameObject effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Hero_Level_Up, 1f);
        effect.transform.parent = transform;
        effect.transform.localPosition = Vector3.zero;
        effect.GetOrAddComponent<PlayerLevelUp>();

        pendingUpgradeTimes++;
    }

    /// <summary>
    /// Each level gives one upgrade pick. Picks wait while any screen is open, so several levels
    /// gained at once open the choices one after another.
    /// </summary>
    private void OpenPendingUpgrade()
    {
        if (pendingUpgradeTimes <= 0 || !AppData.isInBattle)
        {
            return;
        }
        UIManager uiManager = UISingleton<UIManager>.Instance;
        if (uiManager.HasActiveUI)
        {
            return;
        }
        pendingUpgradeTimes--;
        uiManager.OpenUI(UISingleton<UIUpgradeChoices>.Instance.gameObject);
    }
    #endregion

    /// <summary>
    /// Raises PrimaryWeaponChanged when the primary bag item, or the data it holds, differs from
    /// the last call; listeners mount the weapon, refresh the skill and redraw the weapon sprite.
    /// </summary>
    public void UpdatePrimaryWeapon()
    {
        BagItem primaryWeapon = AppData.GetPrimaryWeaponItem();
        BagItemBase primaryWeaponData = primaryWeapon ? primaryWeapon.BagItemBase : null;
        if (primaryWeapon == lastPrimaryWeapon && primaryWeaponData == lastPrimaryWeaponData)
        {
            return;
        }
        lastPrimaryWeapon = primaryWeapon;
        lastPrimaryWeaponData = primaryWeaponData;
        EventBus.PrimaryWeaponChanged(primaryWeapon);
    }

    /// <summary>
    /// Removes every spell of the run.
    /// </summary>
    public void ClearMagic()
    {
        UISingleton<MagicManger>.Instance.InitData();
    }

    /// <summary>
    /// Ends the active spells and keeps them from casting again, e.g. once the boss is dead.
    /// </summary>
    public void StopMagic()
    {
        foreach (BaseMagic magic in UISingleton<MagicManger>.Instance.magics)
        {
            if (!magic)
            {
                continue;
            }
            magic.isUnactiveMagic = true;
            if (magic.isActive)
            {
                magic.OnEndMagic();
            }
        }
    }

    /// <summary>
    /// Resets the hero's run state before the next run: alive with full HP, no revives spent, no
    /// pending picks, no free dodges, nothing absorbed and the item timers cleared.
    /// </summary>
    public void InitData()
    {
        StopAllCoroutines();
        isDashing = false;
        isKnockBack = false;
        invincibleTimeCount = 0f;
        slowTimeCount = 0f;
        pendingUpgradeTimes = 0;
        DodgeCountEx = 0;
        IsAbsorbingDamage = false;
        AbsorbedDamage = 0f;
        DamageFloatType = 0;
        ScenePlayerData.reviveCount = 0;
        ItemTimerManager.InitData();

        CharacterStats.Hp = CharacterStats.GetStatsFinalValue(WeaponAffixesType.Hp, CharacterStats.characterData.Hp) * (1 + MapLevelStageConfig.PlayerHpReduceBonus);
        CharacterStats.CurrentHp = CharacterStats.Hp;
        IsAlive = true;
    }

    /// <summary>
    /// Leaves the hero standing, facing right and free to walk when the village loads.
    /// </summary>
    public void PrepareForVillageReturn()
    {
        transform.DOKill();
        IgnoreMovement = false;
        moveDirection = Vector2.zero;
        rb.velocity = Vector2.zero;
        Character.SetSpeed(0f);
        StopRunAudio();
        Character.dashEffect.SetActive(false);
        if (CharacterDirecton != 1)
        {
            SetDirection(1);
        }
    }
}
