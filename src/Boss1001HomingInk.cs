/*
 * Drives a homing poison orb in two phases: after Launch it flies straight for divergeDuration,
 * then each frame turns toward the player's center at a capped angular rate and constant speed
 * until its lifetime runs out. While moving it leaves fading trail copies taken from the
 * Boss1001_Posion effect pool, with their animation, collision and homing logic switched off so
 * they are only visual. Touching the Player layer asks the GetDamage callback for damage and
 * passes it to the player. Launch sets all motion state, and OnDisable resets velocity and phase.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 追踪型毒囊：先缓慢散开，再追踪主角。
/// 本体与 Boss1001_Posion 共用预制体，通过代码切换行为逻辑；颜色与拖尾残影与普通毒液区分。
/// </summary>
public class Boss1001HomingInk : MonoBehaviour
{
    [Tooltip("追踪阶段飞行速度（应低于主角移速）")]
    public float speed = 0.95f;

    /// <summary>
    /// Applied as turnRateDeg × Deg2Rad × deltaTime radians per frame; at 72 and 60 fps that is
    /// 1.2° a frame, so a full reversal takes 2.5 seconds.
    /// </summary>
    [Tooltip("追踪阶段转向速率（度/秒）")]
    public float turnRateDeg = 72f;

    [Tooltip("毒囊存活时间（秒）")]
    public float lifetime = 11f;

    [Tooltip("散开阶段飞行速度")]
    public float divergeSpeed = 1.4f;

    /// <summary>
    /// With the defaults the diverge phase covers about 1.4 × 0.85 ≈ 1.19 units before tracking
    /// begins.
    /// </summary>
    [Tooltip("散开阶段持续时间（秒）")]
    public float divergeDuration = 0.85f;

    [Tooltip("残影生成间隔（秒），越小拖尾越密")]
    public float ghostInterval = 0.025f;

    [Tooltip("残影淡出时长（秒）")]
    public float ghostFadeDuration = 0.32f;

    [Tooltip("残影峰值透明度")]
    public float ghostAlpha = 0.38f;

    [Tooltip("残影相对本体向运动反方向偏移的距离")]
    public float ghostTrailOffset = 0.18f;

    [Tooltip("追踪毒囊本体颜色（区别于普通毒液）")]
    public Color orbColor = new Color(0.45f, 0.98f, 0.78f, 1f);

    [Tooltip("拖尾残影颜色")]
    public Color ghostColor = new Color(0.35f, 0.88f, 0.68f, 0.38f);

    public EnemyManager enemyManager;
    /// <summary>
    /// Called on each player contact; if it is unset, contact deals no damage.
    /// </summary>
    public System.Func<DamageResult> GetDamage;

    enum Phase { Diverge, Track }

    Phase _phase;
    Vector2 _velocity;
    Vector2 _divergeDir;
    float _life;
    float _divergeElapsed;
    float _ghostTimer;
    SpriteRenderer _sprite;

    /// <summary>
    /// divergeDirection：散开阶段初始方向。
    /// </summary>
    public void Launch(Vector2 divergeDirection)
    {
        // A near-zero direction falls back to left, so the stored direction is never a zero
        // vector.
        _divergeDir = divergeDirection.sqrMagnitude > 0.0001f
            ? divergeDirection.normalized
            : Vector2.left;
        _phase = Phase.Diverge;
        _velocity = _divergeDir * divergeSpeed;
        _divergeElapsed = 0f;
        _life = lifetime;
        _ghostTimer = 0f;

        // Cached so later ghosts can copy this sprite and OnDisable can kill its tweens.
        _sprite = GetComponent<SpriteRenderer>();
        if (_sprite != null)
        {
            _sprite.color = orbColor;
        }

        UpdateFacing();
    }

    void Update()
    {
        // With no player instance the orb stays still and its lifetime does not count down.
        if (!Singleton<PlayerManager>.Instance)
        {
            return;
        }

        _life -= Time.deltaTime;
        if (_life <= 0f)
        {
            // Expiry only disables this component and leaves the object in place; OnDisable then
            // clears velocity and phase.
            enabled = false;
            return;
        }

        if (_phase == Phase.Diverge)
        {
            _divergeElapsed += Time.deltaTime;
            transform.position += (Vector3)(_velocity * Time.deltaTime);
            UpdateFacing();
            TickGhost();

            if (_divergeElapsed >= divergeDuration)
            {
                _phase = Phase.Track;
                // Tracking starts aimed straight at the player; if the orb sits exactly on the
                // player's center, it heads down instead.
                Vector2 toPlayer = (Vector2)Singleton<PlayerManager>.Instance.center.position -
                                   (Vector2)transform.position;
                _velocity = toPlayer.sqrMagnitude > 0.0001f
                    ? toPlayer.normalized * speed
                    : Vector2.down * speed;
            }

            return;
        }

        Vector2 target = (Vector2)Singleton<PlayerManager>.Instance.center.position -
                         (Vector2)transform.position;
        // When the orb is on the player's center, the previous velocity is kept unchanged for this
        // frame.
        if (target.sqrMagnitude > 0.0001f)
        {
            Vector2 desired = target.normalized;
            Vector2 current = _velocity.sqrMagnitude > 0.0001f
                ? _velocity.normalized
                : desired;
            // RotateTowards with a magnitude delta of 0 turns the unit vector by at most this
            // frame's angle budget; the result is then rescaled to speed, so only direction
            // changes.
            Vector2 next = Vector3.RotateTowards(
                current,
                desired,
                turnRateDeg * Mathf.Deg2Rad * Time.deltaTime,
                0f);
            _velocity = next.normalized * speed;
        }

        transform.position += (Vector3)(_velocity * Time.deltaTime);
        UpdateFacing();
        TickGhost();
    }

    void TickGhost()
    {
        _ghostTimer += Time.deltaTime;
        if (_ghostTimer >= ghostInterval)
        {
            CreateGhost();
            // The timer resets to zero instead of keeping the remainder, so at 60 fps (dt ≈
            // 0.0167) the 0.025 threshold is reached on every second frame, giving about 30 ghosts
            // a second.
            _ghostTimer = 0f;
        }
    }

    void UpdateFacing()
    {
        float deg = Mathf.Atan2(_velocity.y, _velocity.x) * Mathf.Rad2Deg;
        // Subtracting 90° points the sprite's local up axis along the velocity; moving right (0°)
        // gives a z-rotation of -90°.
        transform.rotation = Quaternion.Euler(0f, 0f, deg - 90f);
    }

    void CreateGhost()
    {
        Vector2 trail = _velocity.sqrMagnitude > 0.0001f
            ? -_velocity.normalized * ghostTrailOffset
            : Vector2.zero;
        Vector3 baseTarget = transform.position + (Vector3)trail;

        // Ghosts come from the same pool as the orb's prefab, so the live behaviour on each copy
        // is switched off below.
        GameObject ghost = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Boss1001_Posion);
        ghost.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        ghost.transform.SetPositionAndRotation(baseTarget, transform.rotation);
        ghost.transform.localScale = transform.localScale * 0.92f;

        Animator animator = ghost.GetComponent<Animator>();
        if (animator != null)
        {
            animator.enabled = false;
        }

        Collider2D collider = ghost.GetComponent<Collider2D>();
        if (collider != null)
        {
            collider.enabled = false;
        }

        BossSkillCollision hitRelay = ghost.GetComponent<BossSkillCollision>();
        if (hitRelay != null)
        {
            hitRelay.enabled = false;
        }

        Boss1001HomingInk selfLogic = ghost.GetComponent<Boss1001HomingInk>();
        if (selfLogic != null)
        {
            // Removing the homing logic from the copy keeps the ghost where it was placed.
            Destroy(selfLogic);
        }

        SpriteRenderer renderer = ghost.GetComponent<SpriteRenderer>();
        if (renderer == null)
        {
            return;
        }

        if (_sprite != null)
        {
            renderer.sprite = _sprite.sprite;
        }

        Color visible = ghostColor;
        visible.a = ghostAlpha;
        renderer.color = visible;

        // Kills leftover tweens on a reused renderer, so an earlier fade cannot finish and return
        // this ghost early.
        renderer.DOKill(false);

        renderer.DOFade(0f, ghostFadeDuration)
            .OnComplete(() =>
            {
                if (ghost != null)
                {
                    // The color goes back to white before pooling, so the next user of this effect
                    // does not inherit the faded ghost tint.
                    renderer.color = Color.white;
                    UISingleton<EffectPool>.Instance.ReturnToPool(ghost, EffectType.Boss1001_Posion);
                }
            });
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer != LayerMask.NameToLayer("Player"))
        {
            return;
        }

        if (GetDamage == null)
        {
            return;
        }

        DamageResult damageResult = GetDamage();

        // The orb stays alive after a hit; the damage source is null when no enemyManager is set.
        Singleton<PlayerManager>.Instance.TakeDamage(
            damageResult,
            enemyManager != null ? enemyManager.gameObject : null
        );
    }

    void OnDisable()
    {
        if (_sprite != null)
        {
            _sprite.DOKill(false);
        }

        _velocity = Vector2.zero;
        _phase = Phase.Diverge;
    }
}
