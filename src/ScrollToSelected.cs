using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Empty component with no behavior yet.
/// </summary>
public class ScrollToSelected : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
