/*
 * MonoBehaviour that drives the player character's visuals and weapon behavior. On Awake it moves
 * the sprite onto the Character sorting layer. It forwards movement, dash, death and revive to
 * Animator parameters through cached hashes, and flashes the sprite red on damage with DOTween.
 * MountWeapon attaches an attack component whose type is picked by name from the primary weapon
 * read from AppData when it is called.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class CharacterManager : MonoBehaviour
{
    // 角色动画
    private static readonly int DASH0_TRIGGER = Animator.StringToHash("Dash_0");
    private static readonly int DASH1_TRIGGER = Animator.StringToHash("Dash_1");
    private static readonly int SPEED_FLOAT = Animator.StringToHash("Speed");
    private static readonly int DEAD_TRIGGER = Animator.StringToHash("Dead");
    private static readonly int REVIVE_TRIGGER = Animator.StringToHash("Revive");

    private SpriteRenderer playerSpriteRenderer;
    public Animator animator;
    [SerializeField]
    private Color hitColor;

    // 挂点容器
    [SerializeField]
    private Transform weaponPoint;
    // 冲刺特效
    [SerializeField]
    public GameObject dashEffect;

    public PlayerWeaponAttackBase playerWeaponAttackBase;

    private bool isDamaging;

    void Awake()
    {
        playerSpriteRenderer = gameObject.GetComponent<SpriteRenderer>();
        playerSpriteRenderer.sortingLayerName = SortLayerTag.Character.ToString();
    }

    void Update()
    {
    }

    /// <summary>
    /// 挂载武器脚本
    /// </summary>
    public void MountWeapon()
    {
        BagItem bagItem = AppData.GetPrimaryWeaponItem();
        // 先删除已附加的攻击脚本
        foreach (var attack in GetComponents<PlayerWeaponAttackBase>())
        {
            // Every existing attack component is removed first so that only one stays attached.
            // Destroy is deferred to the end of the frame, so the old and new components briefly
            // coexist.
            Destroy(attack);
        }
        // 记录当前武器
        if (bagItem == null)
        {
            // 设置为null
            playerWeaponAttackBase = null;
            return;
        }
        // Items that are not weapons fall back to shape 2; a weapon with ShapeId 3 gives the type
        // name Weapon3Attack.
        int shapeId = 2;
        if (bagItem.BagItemBase.ItemType == BagItemType.Weapon)
        {
            shapeId = (bagItem.BagItemBase as WeaponData).ShapeId;
        }
        // 构建脚本名称
        string scriptName = $"Weapon{shapeId}Attack";
        // 获取脚本类型
        Type scriptType = Type.GetType(scriptName);
        // Type.GetType with a bare name searches only the calling assembly and mscorlib, so the
        // attack class must sit in the global namespace of this assembly.
        if (scriptType == null)
        {
            Debug.LogError("找不到脚本类型: " + scriptName);
            return;
        }

        // 添加对应的脚本
        playerWeaponAttackBase = (PlayerWeaponAttackBase)gameObject.AddComponent(scriptType);
    }

    /// <summary>
    /// 设置移动动画参数
    /// </summary>
    public void SetSpeed(float speed)
    {
        animator.SetFloat(SPEED_FLOAT, speed);
    }

    /// <summary>
    /// 设置当前缩放
    /// </summary>
    public void SetLocalScale(Vector3 scale)
    {
        transform.localScale = scale;
    }

    /// <summary>
    /// 播放冲刺动画
    /// </summary>
    public void PlayDash0Animation()
    {
        animator.SetTrigger(DASH0_TRIGGER);
    }

    /// <summary>
    /// 播放冲刺动画1
    /// </summary>
    public void PlayDash1Animation()
    {
        animator.SetTrigger(DASH1_TRIGGER);
    }

    /// <summary>
    /// 播放死亡动画
    /// </summary>
    public void PlayDeadAnimation()
    {
        // Unscaled time lets the death animation run even while Time.timeScale is zero; the revive
        // animation switches back to Normal mode.
        animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        animator.SetTrigger(DEAD_TRIGGER);
    }

    /// <summary>
    /// 播放复活动画
    /// </summary>
    public void PlayReviveAnimation()
    {
        animator.updateMode = AnimatorUpdateMode.Normal;
        animator.SetTrigger(REVIVE_TRIGGER);
    }

    /// <summary>
    /// 造成伤害
    /// </summary>
    public void OnTakeDamage()
    {
        // While the 0.4 s flash (0.3 s to red, 0.1 s back) is running, further hits start no new
        // flash.
        if (isDamaging)
        {
            return;
        }
        isDamaging = true;

        // The color captured here is the one restored when the flash ends.
        Color fromColor = playerSpriteRenderer.color;
        Color toColor = Color.red;
        DOVirtual
            .Color(fromColor, toColor, 0.3f, (value) => playerSpriteRenderer.color = value)
            .OnComplete(() => DOVirtual
            .Color(toColor, fromColor, 0.1f, (value) => playerSpriteRenderer.color = value)
            .OnComplete(() => isDamaging = false));
    }
}
