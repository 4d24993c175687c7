/*
 * Sets the Animator's "active" flag when the object starts; its per-frame update does nothing.
 */
using UnityEngine;

public class Ballista : MonoBehaviour
{
    private Animator animator;
    private void Start()
    {
        animator = GetComponent<Animator>();
        animator.SetBool("active", true);
    }
    private void Update()
    {

    }
}
