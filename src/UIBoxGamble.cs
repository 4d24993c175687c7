/*
 * Declares a UISingleton component whose Start and Update are empty.
 */
using UnityEngine;

public class UIBoxGamble : UISingleton<UIBoxGamble>
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
