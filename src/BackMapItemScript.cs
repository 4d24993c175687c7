/*
 * Plays a trigger named play on up to six plant animators one after another when the object
 * starts, spacing them by animationDelay seconds through a coroutine, while ResetPlantAnimations
 * clears any pending play trigger on each assigned animator.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BackMapItemScript : MonoBehaviour
{
    [Header("动画设置")]
    public float animationDelay = 0.5f;
    public Animator plant1;
    public Animator plant2;
    public Animator plant3;
    public Animator plant4;
    public Animator plant5;
    public Animator plant6;

    void Start()
    {
        PlayPlantAnimations();
    }

    void Update()
    {
        
    }

    public void PlayPlantAnimations()
    {
        // Each call starts a separate coroutine, so calling it again before the first sequence
        // finishes runs two sequences at once.
        StartCoroutine(PlayPlantAnimationsSequentially());
    }

    /// <summary>
    /// 依次播放各植物的动画
    /// </summary>
    private IEnumerator PlayPlantAnimationsSequentially()
    {
        // An unassigned plant skips both its trigger and its wait, so the next assigned plant
        // fires without a gap.
        if (plant1 != null)
        {
            plant1.SetTrigger("play");
            yield return new WaitForSeconds(animationDelay);
        }
        
        if (plant2 != null)
        {
            plant2.SetTrigger("play");
            yield return new WaitForSeconds(animationDelay);
        }
        
        if (plant3 != null)
        {
            plant3.SetTrigger("play");
            yield return new WaitForSeconds(animationDelay);
        }
        
        if (plant4 != null)
        {
            plant4.SetTrigger("play");
            yield return new WaitForSeconds(animationDelay);
        }
        
        if (plant5 != null)
        {
            plant5.SetTrigger("play");
            yield return new WaitForSeconds(animationDelay);
        }
        
        if (plant6 != null)
        {
            // No wait follows the last plant, so the coroutine ends right after triggering it.
            plant6.SetTrigger("play");
        }
    }

    /// <summary>
    /// 重置所有植物动画到初始状态
    /// </summary>
    public void ResetPlantAnimations()
    {
        // ResetTrigger only clears a trigger the animator has not consumed yet; it does not rewind
        // animations already playing or stop a running sequence.
        if (plant1 != null)
        {
            plant1.ResetTrigger("play");
        }
        if (plant2 != null)
        {
            plant2.ResetTrigger("play");
        }
        if (plant3 != null)
        {
            plant3.ResetTrigger("play");
        }
        if (plant4 != null)
        {
            plant4.ResetTrigger("play");
        }
        if (plant5 != null)
        {
            plant5.ResetTrigger("play");
        }
        if (plant6 != null)
        {
            plant6.ResetTrigger("play");
        }
    }
}
