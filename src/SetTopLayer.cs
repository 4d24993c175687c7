/*
 * Moves its object to the last sibling once, at Start, so in UI it renders above its siblings.
 */
using UnityEngine;

public class SetTopLayer : MonoBehaviour
{   

    void Start()
    {
        transform.SetAsLastSibling();
    }
    
    void Update()
    {
        
    }
}
