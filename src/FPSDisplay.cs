/*
 * Enables a debug overlay only when AppData.isBackdoorMode is set: the text object is shown, G
 * toggles it, and submitting an integer in the input field grants the magic with that id at Orange
 * quality.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FPSDisplay : MonoBehaviour
{
    public TextMeshProUGUI fpsText;
    public TMP_InputField myInputField;
    private float deltaTime;
    private bool isShow = false;
    private float timeCount = 0;
    void Start()
    {
        isShow = AppData.isBackdoorMode;
        fpsText.text = "";
        if (isShow)
        {
            fpsText.gameObject.SetActive(true);
            myInputField.onEndEdit.AddListener(a =>
            {
                OnSubmit(myInputField.text);
            });
        }
        else
        {
            fpsText.gameObject.SetActive(false);
        }
            
    }

    void Update()
    {
        if (isShow)
        {

            timeCount += Time.deltaTime;
            // Every three seconds of scaled time, deltaTime moves a tenth of the way toward the
            // latest unscaled frame time; from 0 toward 0.02 it becomes 0.002. With timeScale at 0
            // the counter stops and no update happens.
            if (timeCount > 3f)
            {
                timeCount = 0;
                deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f; // 降低FPS更新频率
            }

            if (Input.GetKeyDown(KeyCode.G))
            {
                fpsText.gameObject.SetActive(!fpsText.gameObject.activeSelf);
            }

        }
    }

    void OnSubmit(string text)
    {
        int value;
        // Non-numeric input or an unknown id leaves the field text in place; it is cleared only
        // once a magic is granted.
        if (!int.TryParse(myInputField.text, out value))
        {
            return;
        }
        
        MagicData data = Singleton<DataSource>.Instance.magicsDatabase.GetData(value);
        if (data != null)
        {
            myInputField.text = "";
            UpgradeChoiceDataInfo newInfo = new UpgradeChoiceDataInfo();
            newInfo.upgradeChoiceData = data;
            newInfo.finalQuality = QualityType.Orange;
            ScenePlayerData.upgradeChoiceDatas.Add(newInfo);
            UISingleton<MagicManger>.Instance.AddMagic(data.Id);
            MessageManager.Instance.ShowMessage(data);
        }
            

    }

    public void OnHide()
    {
        fpsText.gameObject.SetActive(false);

    }
}
