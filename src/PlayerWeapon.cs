/*
 * Shows and animates the player's held weapon sprite. The sprite tracks the primary weapon through
 * an event subscription. A direction change fades the sprite out, mirrors its rest position and
 * fades it back. An attack snaps the sprite out along the aim and eases it home. Between these
 * tweens, Update bobs it around startPos, but only while neither isAttacking nor
 * isDirectionChanging is raised.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class PlayerWeapon : MonoBehaviour
{
    /// <summary>
    /// Rest position captured in Start; every later pose multiplies its x by the facing direction
    /// read from PlayerManager.
    /// </summary>
    Vector3 initLocalPos;
    float timer = 0;
    Vector3 startPos;
    bool isDirectionChanging;
    bool isAttacking;
    [SerializeField]
    SpriteRenderer spriteRenderer;
    Sequence attackSequence;
    MaterialPropertyBlock mpb;

    void Awake()
    {
        EventBus.AddPrimaryWeaponEvent(OnPrimaryWeaponChange);
        mpb = new MaterialPropertyBlock();
    }

    /// <summary>
    /// The argument is ignored and the sprite is rebuilt from the current primary weapon. The light
    /// is switched off first and only switched back on for the Weapon type while the skill cooldown
    /// is exactly zero.
    /// </summary>
    void OnPrimaryWeaponChange(BagItem data)
    {
        if (!spriteRenderer) return;
        BagItem primaryWeapon = AppData.GetPrimaryWeaponItem();
        SetWeaponLight(false);
        if (primaryWeapon)
        {
            if (primaryWeapon.BagItemBase.ItemType == BagItemType.SwordBase)
            {
                spriteRenderer.sprite = ((SwordHiltData)primaryWeapon.BagItemBase).Icon();
            }
            else if (primaryWeapon.BagItemBase.ItemType == BagItemType.Weapon)
            {
                spriteRenderer.sprite = ((WeaponData)primaryWeapon.BagItemBase).Icon();
                if (Singleton<SkillManager>.Instance.currentCooldown == 0)
                {
                    SetWeaponLight(true);
                }
            }
        }
        else
        {
            spriteRenderer.sprite = null;
        }
    }

    public void SetWeaponLight(bool value)
    {
    }

    void OnDestroy()
    {
    }

    void Start()
    {
        initLocalPos = transform.localPosition;
        startPos = initLocalPos;
        OnPrimaryWeaponChange(null);
    }

    public void OnChangeDirection()
    {
        int curDir = Singleton<PlayerManager>.Instance.CharacterDirecton;
        float fadeTime = 0.3f;
        isDirectionChanging = true;
        spriteRenderer.DOFade(0f, 0.1f).SetEase(Ease.InSine).OnComplete
        (() =>
            {
                // The rest position is mirrored only after the sprite is invisible, and startPos
                // follows so the idle bob resumes on the new side.
                transform.localPosition = new Vector3(initLocalPos.x * curDir, initLocalPos.y, 0f);
                startPos = transform.localPosition;
                spriteRenderer.DOFade(1f, fadeTime).SetEase(Ease.InSine).OnComplete(() =>
                {
                    isDirectionChanging = false;
                });
            }
        );

        // The flip is applied at once, before the 0.1 s fade-out ends.
        spriteRenderer.flipX = curDir == 1;
    }

    public void OnAttack(Vector3 direction, Action cb, bool fastMode = false)
    {
        if (cb != null)
        {
            cb();
        }
        // Kills any running move or rotate tween so a new attack restarts from the offset pose.
        transform.DOKill();
        isAttacking = true;
        float awayDis = 0.15f;
        Vector3 initPos = new Vector3(0f, 0.17f, 0f) + direction.normalized * awayDis;
        // Converts the aim to degrees minus 90 so the sprite's up axis points along it; aim (1,0)
        // gives -90.
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;
        int dirInt = Singleton<PlayerManager>.Instance.CharacterDirecton;
        Vector3 targetPos = new Vector3(initLocalPos.x * dirInt, initLocalPos.y, 0f);
        transform.localPosition = initPos;
        transform.localEulerAngles = new Vector3(0, 0, angle);
        float attackTime = fastMode ? 0.05f : 0.15f;
        transform.DOLocalMove(targetPos, attackTime, false).SetEase(Ease.OutBack);
        transform.DOLocalRotate(Vector3.zero, attackTime, RotateMode.Fast).SetEase(Ease.OutBack).OnComplete(() =>
        {
            isAttacking = false;
        });
    }

    void Update()
    {
        float ampy = 0.02f;
        float cycleTime = 1.2f;
        // Resetting timer makes the bob restart from its first phase once the tween ends.
        if (isAttacking || isDirectionChanging)
        {
            timer = 0;
            return;
        }
        timer += Time.deltaTime;
        // A sine with a 1.2 s period and 0.02 amplitude, applied to y only.
        float xOffset = Mathf.Sin(timer / cycleTime * Mathf.PI * 2) * ampy;
        transform.localPosition = startPos + new Vector3(0, xOffset, 0);
    }
}
