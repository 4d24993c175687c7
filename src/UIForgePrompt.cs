/*
 * Closes the topmost UI through UIManager as soon as any key goes down.
 */
using UnityEngine;

public class UIForgePrompt : UISingleton<UIForgePrompt>
{
    private void Start()
    {
    }

    private void Update()
    {
        if (Input.anyKeyDown)
        {
            UISingleton<UIManager>.Instance.CloseTopUI();
        }
    }
}
