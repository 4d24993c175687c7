/*
 * Drives an on-screen skill indicator that shows a skill's icon and either fixed text or a
 * countdown. Show sets the icon and activates it, SetTextValue picks the mode, and in Timer mode
 * Update counts down each frame and hides it at zero.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;

public class UISkill : UISingleton<UISkill>
{

    [SerializeField] private Image imgIcon;

    [SerializeField] private Image imgMask;

    [SerializeField] private TextMeshProUGUI txtValue;

    [SerializeField] private List<Color> colors;

    /// <summary>
    /// Update counts down only in Timer mode; Percent leaves the text as set.
    /// </summary>
    private UISkillType type;

    private float curValue;

    private float timeCount;


    private void Start()
    {
        gameObject.SetActive(false);
    }
    
    public void Show(SkillData skillData)
    {
        imgIcon.sprite = skillData.Icon;
        gameObject.SetActive(true);
        Debug.Log($"UISkill-Show");
    }


    public void SetTextValue(string value)
    {
        // Switching to Percent also stops any running countdown.
        type = UISkillType.Percent;
        txtValue.text = value;
    }
    public void SetTextValue(float value, UISkillType type)
    {
        this.type = type;
        curValue = value;
        if (type == UISkillType.Percent)
        {
            txtValue.text = AppData.ToPercentString(value);
        }
        else if (type == UISkillType.Timer)
        {
            // For example, 3.7 shows "3", and 0.8 seconds later Update shows "2" from 2.9.
            timeCount = curValue;
            txtValue.text = ((int)value).ToString();
        }
    }
    public void UpdateTimeCount(float addValue)
    {
        timeCount += addValue;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }


    private void Update()
    {
        if (type == UISkillType.Timer)
        {
            timeCount -= Time.deltaTime;
            // Hide deactivates the object, which stops further Update calls until it is shown
            // again.
            if(timeCount < 0)
            {
                timeCount = 0;
                Hide();
            }
            txtValue.text = ((int)timeCount).ToString();
        }
    }


}
