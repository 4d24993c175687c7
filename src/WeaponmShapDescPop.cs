using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tooltip for a weapon shape in the forge's shape-rate list: its icon, name and the stat
/// modifiers of the shape, placed beside the hovered row.
/// </summary>
public class WeaponmShapDescPop : UISingleton<WeaponmShapDescPop>
{
    [SerializeField] private Image icon;
    [SerializeField] private TextMeshProUGUI txtName;
    [SerializeField] private TextMeshProUGUI txtDesc;

    [Header("相对锚点的偏移")]
    [SerializeField] private Vector3 offset = new Vector3(1f, 0f, 0f);

    /// <summary>
    /// Fills the popup from the shape table and moves it next to the anchor.
    /// </summary>
    public void Show(int shapeId, Transform anchor)
    {
        WeaponShapeData data = Singleton<DataSource>.Instance.weaponShapesDatabase.GetData(shapeId);
        gameObject.SetActive(true);
        icon.sprite = data.Icon;
        icon.SetNativeSize();
        txtName.text = data.Name;
        txtDesc.text = AppData.GetWeaponDesc(shapeId, true);
        transform.position = anchor.position + offset;
        // The text sizes the background, so the layout is rebuilt before the frame is drawn.
        AppData.ForceRebuildLayoutDeep(transform);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
