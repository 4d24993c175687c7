/*
 * Drives one talent's detail panel. SetData reads the talent's static effect data and the player's
 * saved record, then fills either the upgrade panel (Normal and Enable types) or the
 * spell-exclusion panel (any other type), whose spell icons it builds. The button handlers
 * UpGradeTalent, ActiveTalent and DisableMagic change the saved record through TalentManager,
 * apply it, and call SetData again with the arguments it stored, so SetData must run before any
 * handler. SelectSkill and DisableMagic share disableId, the pending spell choice. Enabling is
 * capped at two among five fixed talent ids, and those ids being enabled also greys out spells of
 * matching damage types.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class TalentBoardScript : MonoBehaviour
{
    public UITalent uiTalent;
    public GameObject magicBoard;
    public TMP_Text magicName;
    public TMP_Text magicDesc;
    public TMP_Text magicType;

    /// <summary>
    /// Read by getCostIcon, so it needs at least four sprites: index 0 SoulIngot, 1 SoulDust, 2
    /// SoulThread, 3 Gold.
    /// </summary>
    public Sprite[] money;

    public Image icon;
    /// <summary>
    /// This field hides the inherited Component.name, so name.text sets the label text and leaves
    /// the GameObject's name unchanged.
    /// </summary>
    public TMP_Text name;
    public TMP_Text talentType;
    public TMP_Text level;

    //法术，商人，裁缝，锻炉
    public GameObject descBox1;
    public TMP_Text desc1;
    public TMP_Text value1;
    public GameObject label2;
    public TMP_Text value2;
    public GameObject label3;
    public TMP_Text value3;
    public TMP_Text btn1;
    public TMP_Text btn4;
    public GameObject btn1Obj_active;
    public GameObject btn1Obj_disable;
    public GameObject costObj;
    public Image moneyIcon;
    public TMP_Text cost;

    //英灵
    public GameObject descBox2;
    public TMP_Text desc2;
    public ScrollRect rect;
    public Image moneyIcon2;
    public TMP_Text cost2;
    public TMP_Text btn2;
    public TMP_Text btn3;
    public GameObject costObj2;
    public GameObject btnObj_active;
    public GameObject btnObj_disable;

    //data
    int talent_id;
    /// <summary>
    /// mType, mTT and mIds keep the arguments of the last SetData call, so the handlers can rebuild
    /// the panel with the same inputs.
    /// </summary>
    TalentType mType;
    int mTT;
    int[] mIds;

    /// <summary>
    /// Holds the icons built by the last SetData, and SelectSkill searches them by GameObject name.
    /// </summary>
    List<GameObject> magicObj;
    /// <summary>
    /// -1 means no spell is chosen. SetData loads it from the first saved excluded id, SelectSkill
    /// toggles it, and DisableMagic persists it.
    /// </summary>
    int disableId;

    /// <summary>
    /// costType and costMoney give the price of the next level as set by SetData. At max level
    /// costMoney is not updated, but UpGradeTalent returns before charging in that case.
    /// </summary>
    CurrencyType costType;
    long costMoney;
    private void Start()
    {
        
    }

    private void Update()
    {

    }

    /// <summary>
    /// unlockIds must not be null, because CheckUnlockIds loops over it. The level label shows
    /// saved level over level count, so a saved level 2 of 5 levels shows "2/5", and no saved
    /// record shows "0/5".
    /// </summary>
    public void SetData(int talentId, TalentType type, int tt, int[] unlockIds)
    {
        magicObj = new List<GameObject>();
        talent_id = talentId;
        mType = type;
        mTT = tt;
        mIds = unlockIds;
        disableId = -1;

        // The icons built by the previous call are destroyed and unparented, so each refresh
        // removes the old spell icons from the scene and builds a new set below.
        foreach (Transform child in rect.content)
        {
            Destroy(child.gameObject);
        }
        // Destroy only takes effect at the end of the frame, so detaching empties the content at
        // once and the new icons are not laid out beside the old ones.
        rect.content.DetachChildren();

        // Called after talent_id is assigned, because CheckUnlockIds reads that field to decide
        // its special case.
        bool unlock = CheckUnlockIds(unlockIds);

        TalentEffectData data = TalentManager.GetTalentEffectData(talentId);
        TalentSaveItem saveData = TalentManager.LoadTalentSaveDataById(talentId);
        // With no saved record this is 0, so the highlight check i == curLevel - 1 never matches
        // and every value in the level list stays white.
        int curLevel = saveData == null ? 0 : saveData.level;
        TalentEffectLevel[] levls = data.talentEffectLevels;

        icon.sprite = data.icon;
        name.text = data.name.GetText();
        talentType.text = GetTalentName(tt);
        if (saveData == null)
        {
            level.text = "0" + "/" + levls.Length;

        }
        else
        {
            level.text = saveData.level + "/" + levls.Length;
        }

        if (type == TalentType.Normal || type == TalentType.Enable)
        {
            
            descBox1.SetActive(true);
            descBox2.SetActive(false);
            //value2是是否启用
            if (data.talentKind == TalentKind.Default)
            {
                label2.SetActive(false);
                value2.gameObject.SetActive(false);

                label3.SetActive(false);
                value3.gameObject.SetActive(false);
            }
            else
            {
                label2.SetActive(true);
                value2.gameObject.SetActive(true);

                label3.SetActive(true);
                value3.gameObject.SetActive(true);
            }

            if (saveData == null)
            {
                // Without a saved record the first level's values and cost are shown, so the
                // effect data must have at least one level.
                float base1 = levls[0].value;
                float base2 = levls[0].exValue;
                // The description is a format string: {0} takes value and {1} takes exValue, each
                // formatted by FormatTalentValue.
                desc1.text = string.Format(data.description.GetText(), FormatTalentValue(base1, data.talentBonusType), FormatTalentValue(base2, data.talentBonusType));
                cost.text = levls[0].cost.ToString();
                costMoney = levls[0].cost;

                btn1Obj_active.SetActive(true);
                btn1Obj_disable.SetActive(false);
                costObj.SetActive(true);

                value3.text = "0/2";
                value2.text = Singleton<DataSource>.Instance.promptsDatabase.GetData("未启用").Content;
            }
            else
            {
                // Saved levels are 1-based. Level n shows levls[n-1] and the next cost is
                // levls[n].cost; for example level 2 of 3 shows index 1 and costs index 2.
                float sValue1 = levls[saveData.level - 1].value;
                float sValue2 = levls[saveData.level - 1].exValue;
                desc1.text = string.Format(data.description.GetText(), FormatTalentValue(sValue1, data.talentBonusType), FormatTalentValue(sValue2, data.talentBonusType));

                // At max level the cost row is hidden, and costMoney keeps whatever value it had
                // before.
                if (saveData.level == levls.Length)
                {
                    costObj.SetActive(false);
                }
                else
                {
                    costObj.SetActive(true);
                    cost.text = levls[saveData.level].cost.ToString();
                    costMoney = levls[saveData.level].cost;
                }

                if (data.talentKind == TalentKind.Default)
                {
                    btn1Obj_active.SetActive(true);
                    btn1Obj_disable.SetActive(false);
                }
                else
                {
                    // Non-Default talents that are already owned show the enable/disable button in
                    // place of the upgrade button.
                    btn1Obj_active.SetActive(false);
                    btn1Obj_disable.SetActive(true);
                    //除去免费天赋之外一共5种。 限制启用2种
                    int[] usedIds = { 201, 204, 205, 206, 207 };
                    int usedCount = 0;
                    for (int i = 0; i < usedIds.Length; i++)
                    {
                        TalentSaveItem item = TalentManager.LoadTalentSaveDataById(usedIds[i]);
                        if(item != null && item.isEnabled)
                        {
                            usedCount++;
                        }
                    }
                    value3.text = usedCount + "/2";

                    if (saveData.isEnabled)
                    {
                        //设置禁用按钮
                        var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("禁用");
                        btn4.text = pdata.Content;
                        //启用的值
                        value2.text = Singleton<DataSource>.Instance.promptsDatabase.GetData("已启用").Content;
                    }
                    else
                    {
                        //设置启用按钮
                        var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("启用");
                        btn4.text = pdata.Content;
                        //启用的值
                        value2.text = Singleton<DataSource>.Instance.promptsDatabase.GetData("未启用").Content;
                    }
                }
            }

            //设置cost
            costType = data.currencyType;
            moneyIcon.sprite = getCostIcon(data.currencyType);
            // Gold gets one fixed colour and every other currency shares the second colour.
            if (data.currencyType == CurrencyType.Gold)
            {
                cost.color = new Color(0.9372549f, 0.7137255f, 0.25882354f);
            }
            else
            {
                cost.color = new Color(0.8392157f, 1f, 1f);
            }

            // A bonus type of none hides the per-level value list entirely.
            if (data.talentBonusType != TalentBonusType.none)
            {
                value1.gameObject.SetActive(true);
            }
            else
            {
                value1.gameObject.SetActive(false);
            }

            //设置数据
            string s1 = "";
            string s2 = "";
            // Each level's value is wrapped in TextMeshPro colour tags, with the current level in
            // green and the rest in white, joined by "/". For example, percent values 0.1, 0.2 and
            // 0.3 at level 2 give "10%/20%/30%" with 20% green.
            if (levls.Length >= 2)
            {
                for (int i = 0; i < levls.Length; i++)
                {
                    if (data.talentBonusType == TalentBonusType.percent)
                    {
                        if (i == curLevel - 1)
                        {
                            s1 += "<color=#00FF00>" + (levls[i].value * 100).ToString() + "%</color>";
                        }
                        else
                        {
                            s1 += "<color=#FFFFFF>" + (levls[i].value * 100).ToString() + "%</color>";
                        }

                    }
                    else if (data.talentBonusType == TalentBonusType.intager)
                    {
                        if (i == curLevel - 1)
                        {
                            s1 += "<color=#00FF00>" + levls[i].value.ToString() + "</color>";
                        }
                        else
                        {
                            s1 += "<color=#FFFFFF>" + levls[i].value.ToString() + "</color>";
                        }
                    }

                    // This separator is added for every bonus type, so a type other than percent
                    // or intager produces only slashes.
                    if (i < levls.Length - 1)
                    {
                        s1 += "/";
                    }

                    //echo enable
                    if(talentId == 504)
                    {
                        if (i == curLevel - 1)
                        {
                            s2 += "<color=#00FF00>" + (levls[i].exValue * 100).ToString() + "%</color>";
                        }
                        else
                        {
                            s2 += "<color=#FFFFFF>" + (levls[i].exValue * 100).ToString() + "%</color>";
                        }

                        if (i < levls.Length - 1)
                        {
                            s2 += "/";
                        }
                    }   

                }


            }

            // The second line is added only when the 504 list produced text.
            value1.text = string.IsNullOrEmpty(s2) ? s1 : s1 + "\n" + s2;


            if (unlock)
            {
                if (saveData == null)
                {
                    var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("点亮天赋");
                    btn1.text = pdata.Content;
                }
                else
                {
                    // Max level is judged by the last entry's level field, while the cost branch
                    // above compares against the array length.
                    if (saveData.level == levls[levls.Length - 1].level)
                    {
                        var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("已满级");
                        btn1.text = pdata.Content;
                    }
                    else
                    {
                        var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("升级天赋");
                        btn1.text = pdata.Content;
                    }


                }
            }
            else
            {
                // When prerequisites are missing, the locked prompt replaces the button text
                // whether or not the talent is owned.
                var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("未解锁");
                btn1.text = pdata.Content;
            }

        }

        else
        {
            
            // Any type other than Normal or Enable uses the spell-exclusion panel.
            descBox1.SetActive(false);
            descBox2.SetActive(true);

            //设置cost
            if (saveData == null)
            {
                btnObj_active.SetActive(true);
                btnObj_disable.SetActive(false);
                costObj2.SetActive(true);

                float base1 = levls[0].value;
                float base2 = levls[0].exValue;
                desc2.text = string.Format(data.description.GetText(), FormatTalentValue(base1, data.talentBonusType), FormatTalentValue(base2, data.talentBonusType));
                cost2.text = levls[0].cost.ToString();
                costMoney = levls[0].cost;
            }
            else
            {
                // Once owned, the buy button is swapped for the disabled variant and only the
                // exclude button (btn2) changes its label.
                btnObj_active.SetActive(false);
                btnObj_disable.SetActive(true);

                float sValue1 = levls[saveData.level - 1].value;
                float sValue2 = levls[saveData.level - 1].exValue;
                desc2.text = string.Format(data.description.GetText(), FormatTalentValue(sValue1, data.talentBonusType), FormatTalentValue(sValue2, data.talentBonusType));

                if (saveData.level == levls.Length)
                {
                    costObj2.SetActive(false);
                }
                else
                {
                    costObj2.SetActive(true);
                    cost2.text = levls[saveData.level].cost.ToString();
                    costMoney = levls[saveData.level].cost;
                }


                // A null list is replaced in memory only (it is not saved here) so the Count
                // checks below and the btn2 label logic can run.
                if(saveData.excludeSpellIds == null)
                {
                    saveData.excludeSpellIds = new List<int>();
                }

                if (saveData.excludeSpellIds.Count > 0)
                {
                    // Only the first excluded id is used as the current choice.
                    disableId = saveData.excludeSpellIds[0];
                }

            }


            if (unlock)
            {
                if (saveData == null)
                {
                    var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("点亮天赋");
                    // btn3 is set only in the not-owned and locked cases; once owned, its text
                    // stays as it was.
                    btn3.text = pdata.Content;
                }
                else
                {
                    if (saveData.excludeSpellIds.Count > 0)
                    {
                        var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("取消禁用");
                        btn2.text = pdata.Content;
                    }
                    else
                    {
                        var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("禁用");
                        btn2.text = pdata.Content;
                    }

                   
                }
            }
            else
            {
                var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("未解锁");
                btn3.text = pdata.Content;
            }

            //设置cost
            costType = data.currencyType;
            moneyIcon2.sprite = getCostIcon(data.currencyType);

            //生成法术
            List<MagicData> datas = Singleton<DataSource>.Instance.magicsDatabase.GetDatas();
            // These damage types come from whichever of the five capped talents are enabled.
            List<MagicDamageType> disableTypes = GetDisableMagicType();

            for (int i = 0; i < datas.Count; i++)
            {
                MagicData da = datas[i];
                // The prefab is loaded each iteration and must have child objects named Icon,
                // Background_Active and Background_Disable.
                GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/UI/SkillIcon"));
                MagicIconScript mis = obj.transform.GetComponent<MagicIconScript>();
                mis.dt = da;
                mis.magic_board = this.magicBoard;
                mis.magic_name = this.magicName;
                mis.magic_desc = this.magicDesc;
                mis.magic_type = this.magicType;

                Button btn = obj.transform.GetComponent<Button>();

                // This name format "skill_<id>" is what SelectSkill parses back into an id.
                obj.name = "skill_" + da.Id.ToString();
                // A spell whose damage type is disabled by an enabled talent cannot be clicked.
                btn.interactable = CheckMagicActive(disableTypes, da.DamageType);

                // With nothing excluded, an unowned talent shows blank icons with no handlers,
                // while an owned one shows every icon with a click handler.
                if(disableId < 0)
                {
                    if(saveData == null)
                    {
                        obj.transform.Find("Icon").GetComponent<Image>().gameObject.SetActive(false);
                    }
                    else
                    {
                        // da is declared inside the loop, so each lambda captures its own spell.
                        btn.onClick.AddListener(() =>
                        {
                            SelectSkill("skill_" + da.Id.ToString());
                        });
                        obj.transform.Find("Icon").GetComponent<Image>().sprite = da.Icon;
                        obj.transform.Find("Background_Active").GetComponent<Image>().gameObject.SetActive(true);
                    }
                }
                else
                {
                    // While a spell is excluded no click handlers are added, and only that spell
                    // shows its icon with both backgrounds until DisableMagic clears it.
                    Image ignoreImg = obj.transform.Find("Icon").GetComponent<Image>();
                    if(disableId == da.Id)
                    {
                        ignoreImg.sprite = da.Icon;
                        ignoreImg.gameObject.SetActive(true);
                        obj.transform.Find("Background_Active").GetComponent<Image>().gameObject.SetActive(true);
                        obj.transform.Find("Background_Disable").GetComponent<Image>().gameObject.SetActive(true);
                    }
                    else
                    {
                        ignoreImg.gameObject.SetActive(false);
                    }
                }

                // Passing false keeps the prefab's local layout values under the scroll content.
                obj.transform.SetParent(rect.content, false);

                magicObj.Add(obj);
            }

            

        }
    }

    /// <summary>
    /// Shows the disable overlay only on the clicked icon and stores its id. Clicking the same icon
    /// again hides the overlay and resets the choice: clicking skill_12 twice gives disableId 12,
    /// then -1.
    /// </summary>
    public void SelectSkill(string name)
    {
        for(int i = 0; i < magicObj.Count; i++)
        {
            GameObject o = magicObj[i];
            Image img = o.transform.Find("Background_Disable").GetComponent<Image>();
            if(o.name == name)
            {
                img.gameObject.SetActive(true);
                // Takes the part after the underscore, so this relies on the naming used in
                // SetData.
                int id = int.Parse(o.name.Split("_")[1]);
                if(id == disableId)
                {
                    img.gameObject.SetActive(false);
                    disableId = -1;
                }
                else
                {
                    disableId = id;
                }

                
            }
            else
            {
                img.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 禁用 光筑
    /// </summary>
    public void DisableMagic()
    {
        // Nothing happens until SelectSkill has chosen a spell.
        if(disableId < 0)
        {
            return;
        }

        TalentSaveItem saveData = TalentManager.LoadTalentSaveDataById(talent_id);
        if(saveData != null)
        {
            int disableId1 = -1;
            //先记录前一次禁用id
            if(saveData.excludeSpellIds == null)
            {
                saveData.excludeSpellIds = new List<int>();
            }
            // This toggles the stored exclusion. An empty list stores the choice and enables the
            // record; otherwise the list is cleared and the record disabled. In both cases
            // disableId1 is the affected id: the new one when adding, the previous one when
            // clearing.
            if(saveData.excludeSpellIds.Count == 0)
            {
                saveData.excludeSpellIds.Add(disableId);
                saveData.isEnabled = true;
                disableId1 = saveData.excludeSpellIds[0];
            }
            else
            {
                disableId1 = saveData.excludeSpellIds[0];
                //保险起见，直接禁用
                saveData.isEnabled = false;
                saveData.excludeSpellIds.Clear();
            }

            // The record is saved before being applied. SetData then resets disableId to -1 and
            // reloads it from the saved list.
            TalentManager.SaveTalentSaveData(talent_id, saveData);
            //处理交错，散射等通用法术禁用天赋
            TalentManager.ApplyTalent(talent_id, saveData.level, disableId1);

            SetData(talent_id, mType, mTT, mIds);
        }
    }

    /// <summary>
    /// Any currency outside these four returns null, leaving the icon empty.
    /// </summary>
    public Sprite getCostIcon(CurrencyType mCostType)
    {
        if (mCostType == CurrencyType.Gold)
        {
            return money[3];
        }
        else if (mCostType == CurrencyType.SoulThread)
        {
            return money[2];
        }
        else if (mCostType == CurrencyType.SoulIngot)
        {
            return money[0];
        }
        else if (mCostType == CurrencyType.SoulDust)
        {
            return money[1];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the not-enough-currency prompt for each currency, and null for any other.
    /// </summary>
    public string getCostMsg(CurrencyType mCostType)
    {
        if (mCostType == CurrencyType.Gold)
        {
            var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("金币不足");
            return pdata.Content;
        }
        else if (mCostType == CurrencyType.SoulThread)
        {
            var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("魂丝不足");
            return pdata.Content;
        }
        else if (mCostType == CurrencyType.SoulIngot)
        {
            var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("魂锭不足");
            return pdata.Content;
        }
        else if (mCostType == CurrencyType.SoulDust)
        {
            var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("魂尘不足");
            return pdata.Content;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Delegates to the matching AppData spend method, whose result UpGradeTalent treats as
    /// success. An unknown currency returns false, so the upgrade is refused.
    /// </summary>
    public bool UseCost(CurrencyType mCostType, long cost)
    {
        if (mCostType == CurrencyType.Gold)
        {
            return AppData.UsePlayerGold(cost);
        }
        else if (mCostType == CurrencyType.SoulThread)
        {
            return AppData.UsePlayerSoulThread(cost);
        }
        else if (mCostType == CurrencyType.SoulIngot)
        {
            return AppData.UsePlayerSoulIngot(cost);
        }
        else if (mCostType == CurrencyType.SoulDust)
        {
            return AppData.UsePlayerSoulDust(cost);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Uses the talent_id field, not a parameter. Talent 120 needs any one prerequisite to be
    /// owned, and an empty list gives false. Every other talent needs all prerequisites owned, and
    /// an empty list gives true. For example, with ids {101, 102} and only 101 owned, 120 is
    /// unlocked and others are not.
    /// </summary>
    public bool CheckUnlockIds(int[] ids)
    {
        
        
        for (int i = 0; i < ids.Length; i++)
        {
            TalentSaveItem ts = TalentManager.LoadTalentSaveDataById(ids[i]);
            if (talent_id == 120)
            {
                if(ts != null)
                {
                    return true;
                }
            }
            else
            {
                if (ts == null)
                {
                    return false;
                }
                
            }
        }

        if(talent_id == 120)
        {
            return false;
        }

        return true;
    }

    #region 后端逻辑 --------------------------
    /// <summary>
    /// 启用
    /// </summary>
    public void ActiveTalent()
    {
        // An unowned talent cannot be enabled or disabled, so nothing happens.
        TalentSaveItem data = TalentManager.LoadTalentSaveDataById(talent_id);
        if (data != null)
        {
            // Disabling is always allowed. It is saved, applied with 0 as the spell id, and the
            // panel is rebuilt.
            if (data.isEnabled)
            {
                data.isEnabled = false;
                TalentManager.SaveTalentSaveData(talent_id, data);
                TalentManager.ApplyTalent(talent_id, data.level, 0);

                SetData(talent_id, mType, mTT, mIds);
            }
            else
            {
                //判断启用的天赋数量
                int[] usedIds = { 201, 204, 205, 206, 207 };
                int usedCount = 0;
                // Recounts live from saved data rather than using the figure shown in value3.
                for (int i = 0; i < usedIds.Length; i++)
                {
                    TalentSaveItem item = TalentManager.LoadTalentSaveDataById(usedIds[i]);
                    if (item != null && item.isEnabled)
                    {
                        usedCount++;
                    }
                }
                //如果已经启用 ，数量2
                if (usedCount < 2)
                {
                    data.isEnabled = true;
                    TalentManager.SaveTalentSaveData(talent_id, data);
                    TalentManager.ApplyTalent(talent_id, data.level, 0);

                    // After the rebuild, DelDisableMagic clears exclusions in talents 208 and 211
                    // whose spells now belong to a disabled damage type.
                    SetData(talent_id, mType, mTT, mIds);

                    //删除可自定义法术
                    DelDisableMagic();
                }
                else
                {
                    // At the cap of two, a prompt shows for 2 seconds and nothing is saved.
                    var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("启用已满");
                    InfoPromptManager.Instance.Show(pdata.Content,2f);
                }
                       
            }
        }


    }


    /// <summary>
    /// 升级，点亮
    /// </summary>
    public void UpGradeTalent()
    {
        // Prerequisites are checked again with the stored ids, in case the panel was built before
        // they changed.
        if (!CheckUnlockIds(mIds))
        {
            var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("未解锁");
            InfoPromptManager.Instance.Show(pdata.Content, 2f);
            return;
        }

        TalentEffectData data = TalentManager.GetTalentEffectData(talent_id);
        TalentSaveItem saveData = TalentManager.LoadTalentSaveDataById(talent_id);
        int lev = 0;

        // The first purchase charges the level-1 cost, creates the record at level 1 in the
        // disabled state, and applies level 1 because lev is 0.
        if (saveData == null)
        {
            bool success = UseCost(costType, costMoney);
            if (!success)
            {
                string s = getCostMsg(costType);
                InfoPromptManager.Instance.Show(s, 2f);
                return;
            }

            lev = 0;
            saveData = new TalentSaveItem() { level = 1, isEnabled = false};
            TalentManager.SaveTalentSaveData(talent_id, saveData);
            TalentManager.ApplyTalent(talent_id, lev + 1, 0);
            SetData(talent_id, mType, mTT, mIds);

            uiTalent.UpdateTalent();
        }
        else
        {
            lev = saveData.level;
            TalentEffectLevel[] levls = data.talentEffectLevels;
            // The max-level check comes before charging, so a full talent never spends currency.
            if(saveData.level == levls[levls.Length - 1].level)
            {
                var pdata = Singleton<DataSource>.Instance.promptsDatabase.GetData("已满级");
                InfoPromptManager.Instance.Show(pdata.Content, 2f);
                return;
            }

            // costMoney is the next level's cost from the last SetData, so the panel must be
            // current when this runs.
            bool success = UseCost(costType, costMoney);
            if (!success)
            {
                string s = getCostMsg(costType);
                InfoPromptManager.Instance.Show(s, 2f);
                return;
            }

            // lev holds the old level, so lev + 1 passed to ApplyTalent equals the new saved
            // level.
            saveData.level += 1;
            TalentManager.SaveTalentSaveData(talent_id, saveData);
            TalentManager.ApplyTalent(talent_id, lev + 1, 0);

            SetData(talent_id, mType, mTT, mIds);

            uiTalent.UpdateTalent();
        }
    }
    #endregion


    #region 其他函数
    /// <summary>
    /// Percent values become strings, so 0.15 gives "15%". Other values stay boxed floats, so
    /// string.Format uses its default number formatting.
    /// </summary>
    static object FormatTalentValue(float value, TalentBonusType type)
    {
        if (type == TalentBonusType.percent)
        {
            return (value * 100f).ToString() + "%";
        }
        else
        {
            return value;
        }
    }

    /// <summary>
    /// Codes 0 to 3 pick a prompt each, and any other code falls back to the same text as 0.
    /// </summary>
    string GetTalentName(int tt)
    {
        if(tt == 0)
        {
            return Singleton<DataSource>.Instance.promptsDatabase.GetData("法术天赋").Content;
        }
        else if(tt == 1)
        {
            return Singleton<DataSource>.Instance.promptsDatabase.GetData("锻造天赋").Content;
        }
        else if(tt == 2)
        {
            return Singleton<DataSource>.Instance.promptsDatabase.GetData("裁缝天赋").Content;
        }
        else if (tt == 3)
        {
            return Singleton<DataSource>.Instance.promptsDatabase.GetData("商人天赋").Content;
        }
        else
        {
            return Singleton<DataSource>.Instance.promptsDatabase.GetData("法术天赋").Content;
        }
    }

    /// <summary>
    /// Maps each enabled talent to a damage type: 201 Physical, 204 Fire, 205 Ice, 206 Electric,
    /// 207 Poison. The list follows the order of usedIds.
    /// </summary>
    List<MagicDamageType> GetDisableMagicType()
    {
        int[] usedIds = { 201, 204, 205, 206, 207 };
        List<int> ids = new List<int>();
        List<MagicDamageType> disableTypes = new List<MagicDamageType>();

        for (int i = 0; i < usedIds.Length; i++)
        {
            TalentSaveItem item = TalentManager.LoadTalentSaveDataById(usedIds[i]);
            if (item != null && item.isEnabled)
            {
                ids.Add(usedIds[i]);
            }
        }


        for(int i = 0; i < ids.Count; i++)
        {
            switch (ids[i])
            {
                case 201:
                    disableTypes.Add(MagicDamageType.Physical);
                    break;
                case 205:
                    disableTypes.Add(MagicDamageType.Ice);
                    break;
                case 204:
                    disableTypes.Add(MagicDamageType.Fire);
                    break;
                case 207:
                    disableTypes.Add(MagicDamageType.Poison);
                    break;
                case 206:
                    disableTypes.Add(MagicDamageType.Electric);
                    break;
            }
        }

        return disableTypes;
    }

    /// <summary>
    /// 是否处于禁用
    /// </summary>
    /// <param name="disableTypes"></param>
    /// <param name="damageType"></param>
    /// <returns></returns>
    bool CheckMagicActive(List<MagicDamageType> disableTypes, MagicDamageType damageType)
    {
        // An empty list means every damage type stays active.
        for(int i = 0; i < disableTypes.Count; i++)
        {
            if(disableTypes[i] == damageType)
            {
                return false;
            }
        }
        return true;
    }

    //遍历 208, 211  看能否替换
    void DelDisableMagic()
    {
        // Each listed talent gets its own fresh disabled-type list from the saved data.
        int[] ids = { 208, 211 };
        for(int index = 0; index < ids.Length; index++)
        {
            TalentSaveItem tSave = TalentManager.LoadTalentSaveDataById(ids[index]);
            List<MagicDamageType> disableTypes = GetDisableMagicType();
            if (tSave != null && tSave.excludeSpellIds != null && tSave.excludeSpellIds.Count > 0)
            {
                // If any excluded spell's type is now disabled, the whole list is cleared, the
                // talent disabled, saved, and applied with the first excluded id. After Clear,
                // Count is 0, so the loop ends.
                for (int i = 0; i < tSave.excludeSpellIds.Count; i++)
                {
                    int id = tSave.excludeSpellIds[i];
                    MagicData mData = Singleton<DataSource>.Instance.magicsDatabase.GetData(id);

                    if (mData != null && !CheckMagicActive(disableTypes, mData.DamageType))
                    {
                        int disId = tSave.excludeSpellIds[0];
                        //处理禁用掉了
                        tSave.excludeSpellIds.Clear();
                        tSave.isEnabled = false;
                        TalentManager.SaveTalentSaveData(ids[index], tSave);
                        TalentManager.ApplyTalent(ids[index], tSave.level, disId);
                    }
                }
                
                
            }
        }
    }

    #endregion


}
