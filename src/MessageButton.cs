using UnityEngine;
using UnityEngine.UI;

public class MessageButton : MonoBehaviour
{
    
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    
    /// <summary>
    /// Opens or closes the message history through MessageManager.
    /// </summary>
    public void OnClick()
    {
        MessageManager.Instance.ToggleHistory();
    }
}
