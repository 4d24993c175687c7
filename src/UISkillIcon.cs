/*
 * Shows a hover tooltip for the primary weapon's skill. On pointer enter it fills the skill
 * description with the first skill entry's bonuses and shows it in SkillDescPop; exit, disable and
 * destroy all hide it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UISkillIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    void Start()
    {

    }

    void Update()
    {

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
       
        BagItem bagItem = AppData.GetPrimaryWeaponItem();

        // With no primary weapon, hovering shows nothing.
        if (bagItem)
        {
            WeaponData weaponData = bagItem.BagItemBase as WeaponData;
            SkillData skill = DataSource.Instance.skillsDatabase.GetData(weaponData.Skills[0].SkillId);

            string content = "";
            // Skills flagged isInteger show both bonuses as integers, skill 11 shows the first as
            // an integer and the second as a percent, and every other skill shows both as
            // percents. They fill the description's {0} and {1}.
            if (skill.isInteger)
            {
                content = string.Format(skill.Desc,
                    AppData.ToIntString(weaponData.Skills[0].QualityBonus, false, ""),
                    AppData.ToIntString(weaponData.Skills[0].QualityBonusEx, false, ""));
            }
            else
            {
                if (skill.Id == 11)
                {
                    content = string.Format(skill.Desc,
                        AppData.ToIntString(weaponData.Skills[0].QualityBonus, false, ""),
                        AppData.ToPercentString(weaponData.Skills[0].QualityBonusEx, false, ""));
                }
                else
                {
                    content = string.Format(skill.Desc,
                        AppData.ToPercentString(weaponData.Skills[0].QualityBonus, false, ""),
                        AppData.ToPercentString(weaponData.Skills[0].QualityBonusEx, false, ""));
                }

            }

            SkillDescPop.Instance.Show(skill.Name, content, transform.GetComponent<RectTransform>());
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HidePop();
    }

    private void OnDisable()
    {
        HidePop();
    }

    private void OnDestroy()
    {
        HidePop();
    }

    private void HidePop()
    {
        if (SkillDescPop.Instance != null)
        {
            SkillDescPop.Instance.Hide();
        }

    }
}
