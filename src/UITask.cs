/*
 * Shows one task line whose text comes from the prompts database by key and is re-read on each
 * language change. SetFinish switches between finished (yellow text, tick shown) and pending
 * (white text, tick hidden), and Start sets it to pending.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITask : UISingleton<UITask>
{
    [SerializeField] private GameObject tick;
    [SerializeField] private TextMeshProUGUI text;
    PromptData promptData;

    private void Start()
    {
        SetFinish(false);
    }
    protected override void Awake()
    {
        base.Awake();
        EventBus.AddLanugeChangeEvent(UpdateText);
    }
    private void OnDestroy()
    {
        EventBus.RemoveLanugeChangeEvent(UpdateText);
    }
    private void Update()
    {
    }
    /// <summary>
    /// Does nothing until SetContnt has loaded a prompt.
    /// </summary>
    void UpdateText()
    {
        if (promptData != null)
        {
            text.text = promptData.Content;
        }
    }
    public void SetContnt(string key)
    {
        promptData = Singleton<DataSource>.Instance.promptsDatabase.GetData(key);
        UpdateText();
    }

    public void SetFinish(bool value)
    {
        if (value)
        {
            text.color = Color.yellow;
            tick.SetActive(true);
        }
        else
        {
            text.color = Color.white;
            tick.SetActive(false);
        }
    }
}
