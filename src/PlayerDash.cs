/*
 * Manages dash charges and their icons. While charges are below the maximum, each frame advances a
 * cooldown scaled by a speed multiplier. Reaching cooldownTime grants one charge, resets the
 * cooldown and plays the icon's ready effect. TryDash spends a charge only during battle. Start
 * registers this component with PlayerManager and sets the initial maximum from AppData.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PlayerDash : MonoBehaviour
{
    [Header("配置")]

    [SerializeField] GameObject iconPrefab; // 拖入预制体

    [SerializeField] private float cooldownTime = 5f;   // 回复时间
    /// <summary>
    /// Starts at 0, so the first SetMaxCharges call always rebuilds the icons.
    /// </summary>
    private int maxCharges;     // 最多几格
    private int currentCharges;      // 当前几格
    private float currentCooldown = 0f; // 当前充能条进度
    private List<Image> spawnedIcons = new List<Image>();
    void Awake()
    {

    }

    void Start()
    {
        Singleton<PlayerManager>.Instance.PlayerDash = this;
        SetMaxCharges(AppData.initDashTimes);
    }

    /// <summary>
    /// Destroys the old icons and spawns one per charge under this transform; prefabs without an
    /// Image are not tracked, so icon indexes follow only tracked icons.
    /// </summary>
    void InitializeIcons()
    {
        foreach (var icon in spawnedIcons)
        {
            Destroy(icon.gameObject);
        }
        spawnedIcons.Clear();

        for (int i = 0; i < maxCharges; i++)
        {
            var item = Instantiate(iconPrefab, transform);
            item.SetActive(true);
            item.name = $"DashIcon_{i}";
            Image img = item.GetComponent<Image>();

            if (img != null)
            {
                spawnedIcons.Add(img);
            }
        }
    }

    void Update()
    {
        // Stays -1 unless a charge completes this frame; the effect plays after UpdateUI so the
        // icon is already full.
        int readyChargeIndex = -1;//本帧准备好的格数
        if (currentCharges < maxCharges)
        {
            var collect10Item = AppData.HasItemById(59);
            // Multiplier = 1 + item 59's star bonus + ExtraValue1 of each upgrade 507 + MoveSpeed
            // node 4 Bonus2. Example: 1 + 0.2 + 0.3 = 1.5 makes a 5-second cooldown take about 3.3
            // seconds.
            float timeBonus = 1;
            if (collect10Item)
            {
                var prop = collect10Item.BagItemBase as PropData;
                if (prop != null)
                {
                    timeBonus += prop.StarEffectBonus[0];
                }
            }

            foreach (var item in ScenePlayerData.upgradeChoiceDatas)
            {
                if (item.Id == 507)
                {
                    timeBonus += item.ExtraValue1;
                }
            }

            var advDash4 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.MoveSpeed, 4);
            if (advDash4 != null)
            {
                timeBonus += advDash4.Bonus2;
            }

            currentCooldown += Time.deltaTime * timeBonus;
            // At most one charge per frame, and any overshoot past cooldownTime is discarded by
            // the reset.
            if (currentCooldown >= cooldownTime)
            {
                readyChargeIndex = currentCharges;
                currentCharges++;
                currentCooldown = 0f;
            }
        }
        UpdateUI();
        if (readyChargeIndex >= 0)
        {
            TriggerReadyEffect(readyChargeIndex);
        }
    }

    public bool TryDash()
    {
        // Outside battle a dash is allowed without spending a charge; with no charges it is
        // refused everywhere.
        if (currentCharges > 0)
        {
            if (AppData.isInBattle)
            {
                currentCharges--;
            }

            return true;
        }

        return false;
    }

    void UpdateUI()
    {
        // Icons below the charge count are full, the next one shows cooldown progress, later ones
        // are empty. With 1 of 3 charges and cooldown 2.5 of 5, fills are 1, 0.5, 0.
        for (int i = 0; i < spawnedIcons.Count; i++)
        {
            if (i < currentCharges)
            {
                spawnedIcons[i].fillAmount = 1f;
            }
            else if (i == currentCharges)
            {
                spawnedIcons[i].fillAmount = currentCooldown / cooldownTime;
            }
            else
            {
                spawnedIcons[i].fillAmount = 0f;
            }
        }
    }

    void TriggerReadyEffect(int index)
    {
        if (index < spawnedIcons.Count)
        {
            var lolEffect = spawnedIcons[index].GetComponent<LoLSkillEffect>();
            if (lolEffect != null)
            {
                lolEffect.PlayReadyEffect();
            }

        }
    }

    /// <summary>
    /// Adds one charge if below max and plays the effect on the icon that becomes full. The partial
    /// cooldown carries over unless the maximum is reached, where it resets.
    /// </summary>
    void RestoreDash(bool playEffect = true)
    {
        if (currentCharges < maxCharges)
        {

            if (playEffect)
            {
                TriggerReadyEffect(currentCharges);
            }

            currentCharges++;
            if (currentCharges == maxCharges)
            {
                currentCooldown = 0;
            }
            UpdateUI();
        }
    }

    public int GetMaxDashCount()
    {
        return maxCharges;
    }

    public void AddDash(int count)
    {
        // Charges beyond the maximum are ignored, and a count of zero or less does nothing.
        for (int i = 0; i < count; i++)
        {
            RestoreDash();
        }
    }

    public void SetMaxCharges(int newMax, bool fillNewCharges = true)
    {
        // An unchanged maximum returns early, leaving icons and charges untouched even when
        // fillNewCharges is true.
        if (newMax == maxCharges) return;

        maxCharges = newMax;

        InitializeIcons();

        if (fillNewCharges)
        {
            currentCharges = maxCharges;
            currentCooldown = 0f;
        } else
        {
            currentCharges = Mathf.Clamp(currentCharges, 0, maxCharges);
        }

        UpdateUI();
    }

}
