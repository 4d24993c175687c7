/*
 * Shows the primary weapon's skill icon, its cooldown state, the quick-item key icons and a
 * gamepad hint, and lets key presses in battle use quick-bar items. Start sets the initial state
 * and subscribes to primary weapon changes. Update checks for an input mode change, refreshes the
 * cooldown display from SkillManager and dispatches quick-slot presses every frame. The
 * wasOnCooldown flag lets the ready effect play once, on the refresh where the skill stops being
 * blocked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISkillBar : UISingleton<UISkillBar>
{

    [SerializeField] private Image bgImage;
    [SerializeField] private Image skillIcon;

    /// <summary>
    /// There is one icon per quick-bar slot, indexed 0 to 2; an inactive icon marks an empty slot,
    /// and Update uses that to block the slot's use.
    /// </summary>
    [SerializeField] private Image[] keyIcons = new Image[3];
    [SerializeField] private GameObject handleImage;

    [SerializeField] private TextMeshProUGUI txtCoolDown;

    [SerializeField] private GameObject blackMask;
    [SerializeField] private System.Collections.Generic.List<Sprite> bgSprites = new System.Collections.Generic.List<Sprite>();
    /// <summary>
    /// Taken from skillIcon's GameObject in Start; it is null when there is no icon or no such
    /// component.
    /// </summary>
    private LoLSkillEffect skillReadyEffect;
    private bool wasOnCooldown = false;
    /// <summary>
    /// The input mode recorded at the last UpdateHandle; Update compares it with the current mode
    /// and refreshes the hint only when they differ.
    /// </summary>
    private InputMode curHandleMode;

    private void Start()
    {
        skillReadyEffect = skillIcon != null ? skillIcon.GetComponent<LoLSkillEffect>() : null;

        UpdateSkill(AppData.GetPrimaryWeaponItem());
        UpdateKey();

        EventBus.AddPrimaryWeaponEvent(OnPrimaryWeaponChange);

        UpdateHandle();

        SyncCooldownVisual();
    }

    /// <summary>
    /// RefreshSkillState uses blackMask without checking it, so the refresh is skipped when no mask
    /// is assigned.
    /// </summary>
    private void SyncCooldownVisual()
    {
        if (blackMask == null)
        {
            return;
        }

        RefreshSkillState();
    }

    private void RefreshSkillState()
    {
        if (SkillManager.Instance == null)
        {
            return;
        }

        // Outside battle the display is cleared and wasOnCooldown is reset, so entering battle
        // with a ready skill plays no ready effect.
        if (!AppData.isInBattle)
        {
            if (blackMask.activeSelf)
            {
                blackMask.SetActive(false);
            }

            txtCoolDown.text = "";
            wasOnCooldown = false;
            return;
        }

        SkillManager sm = SkillManager.Instance;
        // A maxCastTimes of 0 or less means there is no cast limit. With a limit of 3 and 3 casts
        // made, the mask shows with no number, and this check takes precedence over the cooldown.
        bool isMaxCasted = sm.maxCastTimes > 0 && sm.castTimes >= sm.maxCastTimes;
        bool isOnCooldown = sm.currentCooldown > 0;

        if (isMaxCasted)
        {
            if (!blackMask.activeSelf)
            {
                blackMask.SetActive(true);
            }
            txtCoolDown.text = "";
            wasOnCooldown = true;
        }
        else if (isOnCooldown)
        {
            if (!blackMask.activeSelf)
            {
                blackMask.SetActive(true);
            }
            // The cooldown is truncated for display: 2.7 shows "2", and 0.4 shows "0" while the
            // mask is still up.
            txtCoolDown.text = ((int)sm.currentCooldown).ToString();
            wasOnCooldown = true;
        }
        else
        {
            // The ready effect plays only on the transition from blocked to ready, not on every
            // ready frame.
            if (wasOnCooldown)
            {
                skillReadyEffect?.PlayReadyEffect();
            }
            blackMask.SetActive(false);
            txtCoolDown.text = "";
            wasOnCooldown = false;
        }
    }

    private void UpdateHandle()
    {
        handleImage.SetActive(InputModeState.Current == InputMode.Gamepad);
        curHandleMode = InputModeState.Current;
    }

    /// <summary>
    /// The character remounts the weapon before the skill icon is refreshed for the new primary
    /// weapon.
    /// </summary>
    private void OnPrimaryWeaponChange(BagItem data)
    {
        PlayerManager.Instance.Character.MountWeapon();
        UpdateSkill(data);
    }

    // Update is called once per frame
    void Update()
    {
        if (curHandleMode != InputModeState.Current)
        {
            UpdateHandle();
        }

        SyncCooldownVisual();

        if (AppData.isInBattle && PlayerManager.Instance.IsAlive)
        {
            // A negative index means no slot key was pressed this frame.
            int idx = GameInput.BattleQuickItemSlotPressedThisFrame();
            if (idx >= 0 && keyIcons[idx].gameObject.activeSelf)
            {
                UseQuickItem(idx);
            }
        }
    }

    private void UseQuickItem(int index)
    {
        // Reads column index, row 0 of slots[0], the same cells UpdateKey uses for the key icons.
        BagItem item = QuickBagGrid.Instance.slots[0][new Vector2Int(index, 0)].item;

        if (item == null)
        {
            return;
        }

        // The item is taken off the quick bar before its id is checked, so an id matching none of
        // the branches is still consumed, with no effect.
        QuickBagGrid.Instance.RemoveItem(item);

        // int.Parse throws if the item's id is not an integer string.
        int propId = int.Parse(item.BagItemBase.GetId());

        if (propId == 29)
        {
            PlayerManager.Instance.CharacterStats.CurrentHp += 15f;
            AudioManager.Instance.PlaySound(AudioHash.Restore_Hp);
        }
        else if (propId == 30)
        {
            PlayerManager.Instance.CharacterStats.CurrentHp += 50f;
            AudioManager.Instance.PlaySound(AudioHash.Restore_Hp);
        }
        else if (propId == 44)
        {
            // StarEffectBonus[0] sets the effect's scale and [1] the damage carried by its hurt
            // collision; the effect is spawned at the player's center.
            float scale = (item.BagItemBase as PropData).StarEffectBonus[0];
            float dmgBonus = (item.BagItemBase as PropData).StarEffectBonus[1];
            GameObject eff = EffectPool.Instance.SpawnEffect(EffectType.Item44_Effect, 1.1f);
            eff.transform.parent = GameManager.Instance.effectLayer;
            eff.transform.position = PlayerManager.Instance.center.position;
            eff.transform.localScale = Vector3.one * scale;

            ItemHurtCollision col = eff.GetOrAddComponent<ItemHurtCollision>();
            col.propItem = item;
            col.damage = dmgBonus;
        }
        else if (propId == 70)
        {
            EffectPool.Instance.SpawnEffect(EffectType.Item70_Effect).transform.parent = GameManager.Instance.effectLayer;
        }

        bool hasChanged = false;
        // Each upgrade choice with id 503 adds its ExtraValue1 to the accumulator, so duplicates
        // stack. MaxHpChanged is raised once if any were found.
        foreach (var item2 in ScenePlayerData.upgradeChoiceDatas)
        {
            if (item2.Id == 503)
            {
                ScenePlayerData.upgrade503AccValue += item2.ExtraValue1;
                hasChanged = true;
            }
        }
        if (hasChanged)
        {
            EventBus.MaxHpChanged();
        }

        // Id 504 accumulates the same way but raises no event.
        foreach (var item2 in ScenePlayerData.upgradeChoiceDatas)
        {
            if (item2.Id == 504)
            {
                ScenePlayerData.upgrade504AccValue += item2.ExtraValue1;
            }
        }

        Destroy(item.gameObject);

        // Refreshing the keys hides the icon of the slot just emptied.
        UpdateKey();
    }

    public void UpdateSkill(BagItem weaponItem)
    {
        if (skillIcon == null)
        {
            return;
        }

        // A null item or a non-weapon hides the icon; otherwise the first skill entry's id chooses
        // the sprite.
        if (weaponItem != null && weaponItem.BagItemBase.ItemType == BagItemType.Weapon)
        {
            WeaponData weaponData = weaponItem.BagItemBase as WeaponData;

            SkillData data = DataSource.Instance.skillsDatabase.GetData(weaponData.Skills[0].SkillId);

            skillIcon.sprite = data.Icon;
            skillIcon.gameObject.SetActive(true);
        }
        else
        {
            skillIcon.gameObject.SetActive(false);
        }
    }

    public void UpdateKey()
    {
        for (int i = 0; i < 3; i++)
        {
            BagItem item = QuickBagGrid.Instance.slots[0][new Vector2Int(i, 0)].item;

            keyIcons[i].gameObject.SetActive(item != null);
            if (item)
            {
                keyIcons[i].sprite = (item.BagItemBase as PropData).Icon;
                Vector2 origSize = keyIcons[i].sprite.rect.size;
                // The icon fits inside 16×16 while keeping its aspect ratio. For example, a 32×24
                // sprite gives min(0.5, 0.667) = 0.5, which sizes it to 16×12.
                float scale = Mathf.Min((16f / origSize.x), (16f / origSize.y));
                Vector2 targetSize = origSize * scale;
                keyIcons[i].GetComponent<RectTransform>().sizeDelta = targetSize;
            }
        }
    }
}
