/*
 * Sets a row's text, coloured green when finished and white otherwise.
 */
using TMPro;
using UnityEngine;

public class UIGuideTaskRow : MonoBehaviour {
    public TextMeshProUGUI txtInfo;

    public void SetInfo(string content, bool isFinished = false) {
        this.txtInfo.text = content;
        this.txtInfo.color = (isFinished ? Color.green : Color.white);
    }
}
