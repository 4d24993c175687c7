using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Shows the weapon shape description popup for shapId while the pointer is over this item.
/// </summary>
public class ForgeRateItem : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler
{
    public Image icon;
    public TextMeshProUGUI txtContent;
    public int shapId;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        UISingleton<WeaponmShapDescPop>.Instance.Show(shapId,transform);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        UISingleton<WeaponmShapDescPop>.Instance.Hide();
    }
}
