/*
 * Closes the topmost UI as soon as any key is pressed.
 */
using UnityEngine;



public class UITailorPrompt : UISingleton<UITailorPrompt> {
    void Start() {
    }

    void Update() {
        if (Input.anyKeyDown)
        {
            UIManager.Instance.CloseTopUI();
        }
    }
}
