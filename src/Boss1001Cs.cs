/*
 * Runs a boss that attacks in one of four directions. OnMove waits 0.3 s after init, then, while
 * the player is in range and the cooldown has run out, picks a direction from the player's offset.
 * AttackRandomly spawns a pooled rectangle warning, and SetupWhipWarningTransform sizes and aims
 * it. After 1.5 s the warning's callback returns it to the pool and fires the matching animator
 * trigger. The lock flag makes the warning longer and thicker, and also changes the boss's layer
 * and tint.
 */
using UnityEngine;

public class Boss1001Cs : EnemyManager
{
    private float timeCount = 0;
    /// <summary>
    /// Indexed by the direction index that GetAttackTriggerByPosition returns, and the two tables
    /// below use the same order.
    /// </summary>
    private readonly string[] attackTriggers = { "Attack_Up", "Attack_Down", "Attack_Left", "Attack_Right" };
    private float attackCooldown = 1;
    public float cooldownTimer = 0;

    [SerializeField] private bool isLock;

    // 本地空间中心
    private static readonly Vector2[] WhipSlamLocalCenter =
    {
        new Vector2(0f, 0f), // Up: (0, 0)
        new Vector2(0f, 0f), // Down: (0, 0)
        new Vector2(0f, 0.1f), // Left:    (0, 0.1)
        new Vector2(0f, 0.1f), // Right:   (0, 0.1)
    };

    // 本地空间长度（× 触手整体缩放 + isLock 倍率得世界长）
    private static readonly float[] WhipSlamLocalLength =
    {
        1.4f, // Up:    1.4
        1.2f, // Down:  1.2
        1.4f, // Left:  1.4
        1.4f, // Right: 1.4
    };


    private GameObject curWarning = null;

    public override void OnInitData()
    {
        base.OnInitData();
        timeCount = 0;
        if (isLock)
        {
            // A locked boss moves to the PlayerBlocker layer and is tinted.
            gameObject.layer = LayerMask.NameToLayer(LayerTag.PlayerBlocker.ToString());
            SpriteRenderer.color = ColorHelp.HexToColor("#C0AEFF");
        }
    }

    public override void LookAtPlayer()
    {
        //只存在左右翻转
        float newAngle = ((Vector2)(PlayerManager.Instance.transform.position - transform.position)).normalized.x > 0 ? -1 : 1;
        transform.localScale = new Vector3(newAngle * Mathf.Abs(transform.localScale.x), transform.localScale.y,
            transform.localScale.z);
    }

    public override void OnMove()
    {
        timeCount += Time.deltaTime;
        cooldownTimer -= Time.deltaTime;
        if (timeCount > 0.3f&&InAttackRange()&& cooldownTimer<=0)
        {
            int curIndex = GetAttackTriggerByPosition();
            AttackRandomly(curIndex);
            // The cooldown is reset from enemy data only when an attack starts. Between attacks it
            // keeps counting down below zero.
            cooldownTimer = EnemyStats.enemyData.AttackCooldown;
        }
    }

    public virtual bool InAttackRange()
    {
        return Vector3.Distance(transform.position, PlayerManager.Instance.transform.position) <=
               EnemyStats.enemyData.AttackDistance;
    }

    private int GetAttackTriggerByPosition()
    {
        Vector3 toPlayer = PlayerManager.Instance.transform.position - transform.position;
        // The dominant axis decides the direction, and ties go to the vertical branch. For
        // example, (2, 1) gives 3 (Right), (1, -3) gives 1 (Down), and (1, 1) gives 0 (Up).
        if (Mathf.Abs(toPlayer.x) > Mathf.Abs(toPlayer.y))
        {
            if (toPlayer.x > 0) return 3; // Right
            return 2; // Left
        }

        if (toPlayer.y > 0) return 0; // Up
        return 1; // Down
    }

    /// <summary>假设触手为等比缩放，各轴取绝对值后的较大者。</summary>
    private float TentacleUniformScale =>
        Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y));

    /// <summary>根节点 X 轴朝向符号，为 0 时视为 1。</summary>
    private float FaceSignX()
    {
        // Gives ±1 from the root's world X scale, so a flipped boss mirrors the left/right
        // offsets.
        float s = Mathf.Sign(transform.lossyScale.x);
        return Mathf.Approximately(s, 0f) ? 1f : s;
    }

    private Vector2 GetWhipWarnLocalCenter(int attackIndex)
    {
        Vector2 baseL = WhipSlamLocalCenter[attackIndex];
        float faceS = FaceSignX();
        switch (attackIndex)
        {
            // Left and right replace the table's x with ±0.1 times the facing sign. For example,
            // index 3 with faceS = -1 gives (-0.1, 0.1).
            case 2:
                return new Vector2(-0.1f * faceS, baseL.y);
            case 3:
                return new Vector2(0.1f * faceS, baseL.y);
            default:
                return baseL;
        }
    }

    private float GetWhipWarnAngleZ(int attackIndex)
    {
        // Turns the warning's local X axis toward the attack: Up 90°, Down -90°, Left 180°. Right
        // and any other index use 0°.
        return attackIndex switch
        {
            0 => 90f,
            1 => -90f,
            2 => 180f,
            _ => 0f,
        };
    }

    private void SetupWhipWarningTransform(Transform warning, int attackIndex, float warnWidth)
    {
        float uniScale = TentacleUniformScale;
        float effectiveRatio = isLock ? 1.0714285f : 1.0f;

        // World length is the table length × uniform scale × lock ratio. For example, Up with
        // lossyScale (-2, 2) while locked gives 1.4 × 2 × 1.0714285 ≈ 3.0.
        float warnWidthScaled = WhipSlamLocalLength[attackIndex] * uniScale * effectiveRatio;
        Vector3 warnWorldCenter = transform.TransformPoint(GetWhipWarnLocalCenter(attackIndex));
        warning.position = warnWorldCenter;
        warning.rotation = Quaternion.Euler(0f, 0f, GetWhipWarnAngleZ(attackIndex));
        // X carries the length and Y the thickness. The caller parents the warning first, so this
        // localScale is taken relative to effectLayer.
        warning.localScale = new Vector3(warnWidthScaled, warnWidth, 1f);
    }

    /// <summary>显示 Ground，并将 Rect 横向缩放归零。</summary>
    private void PrepareWhipWarningVisual(GameObject warning)
    {
        // Each missing child is simply skipped. The Rect starts at zero width so the warning can
        // grow from empty.
        Transform ground = warning.transform.Find("Ground");
        if (ground != null)
            ground.gameObject.SetActive(true);

        Transform rect = warning.transform.Find("Rect");
        if (rect != null)
            rect.localScale = new Vector3(0f, 1f, 1f);
    }

    private void AttackRandomly(int randomIndex)
    {
        string selectedTrigger = attackTriggers[randomIndex];
        float atkRatio = isLock ? 1.5f : 1.0f;
        // 警告矩形厚度随 isLock 倍率放大
        float warnStrickThickness = 0.3f * atkRatio;

        var warningGo = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Skill_Warning_Rect);
        warningGo.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        SetupWhipWarningTransform(warningGo.transform, randomIndex, warnStrickThickness);
        PrepareWhipWarningVisual(warningGo);
        curWarning = warningGo;

        // 记录警告长度
        float uniWorldLen = WhipSlamLocalLength[randomIndex] * TentacleUniformScale
                            * (isLock ? 1.0714285f : 1.0f);
        var boss1001Warning = warningGo.GetComponent<BossSkillWarning>();
        // Uses the same length formula as SetupWhipWarningTransform, so the stored radius matches
        // the drawn length.
        boss1001Warning.radius = uniWorldLen;

        // The trigger is set only when the 1.5 s warning finishes, so the animation always follows
        // its telegraph.
        boss1001Warning.StartWaring(1.5f, () =>
        {
            UISingleton<EffectPool>.Instance.ReturnToPool(warningGo, EffectType.Skill_Warning_Rect);
            curWarning = null;
            animator.SetTrigger(selectedTrigger);
        });
    }


    public override void OnDeath()
    {
        base.OnDeath();
        // Uses Unity's object check, so a warning that is still pending is pooled when the boss
        // dies.
        if (curWarning)
        {
            UISingleton<EffectPool>.Instance.ReturnToPool(curWarning, EffectType.Skill_Warning_Rect);
        }
    }

}
