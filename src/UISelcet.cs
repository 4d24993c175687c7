/*
 * Fires the Animator's "play" trigger each time this object is enabled.
 */
using UnityEngine;

public class UISelcet : MonoBehaviour
{
    [SerializeField] Animator animator;
    void OnEnable()
    {
        animator.SetTrigger("play");
    }
}
