/*
 * Shows a tooltip board while the pointer is over a spell icon. On enter, the board is filled with
 * the name, the description and a localized damage-type label from dt, then unfolded vertically.
 * On exit, it is folded and then deactivated. Both handlers first kill any running tweens on the
 * board's transform, so fast enter and exit events never leave two scale tweens competing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

public class MagicIconScript : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler
{
    public MagicData dt;
    public GameObject magic_board;
    public TMP_Text magic_name;
    public TMP_Text magic_desc;
    public TMP_Text magic_type;
    private bool isAnimating;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Looks up the localized label for a damage type through fixed prompts database keys; any type
    /// without a case gets an empty string.
    /// </summary>
    public string getMagicType(MagicDamageType damageType)
    {
        switch (damageType)
        {
            case MagicDamageType.Physical:
                return Singleton<DataSource>.Instance.promptsDatabase.GetData("物理伤害").Content;
            case MagicDamageType.Ice:
                return Singleton<DataSource>.Instance.promptsDatabase.GetData("寒冰伤害").Content;
            case MagicDamageType.Fire:
                return Singleton<DataSource>.Instance.promptsDatabase.GetData("火焰伤害").Content;
            case MagicDamageType.Poison:
                return Singleton<DataSource>.Instance.promptsDatabase.GetData("疫病伤害").Content;
            case MagicDamageType.Electric:
                return Singleton<DataSource>.Instance.promptsDatabase.GetData("雷电伤害").Content;
        }

        return "";
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        magic_board.transform.DOKill();
        magic_board.SetActive(true);
        magic_name.text = dt.Name;
        magic_desc.text = dt.Desc;
        magic_type.text = getMagicType(dt.DamageType);
        // The Y scale starts at zero, so after a 0.3 s delay the 0.2 s OutBack tween grows the
        // board from flat, and unscaled time keeps it running while paused.
        magic_board.transform.localScale = new Vector3(1, 0, 1);
        magic_board.transform.DOScaleY(1, 0.2f).SetDelay(0.3f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(() =>
        {
            isAnimating = false;
        });

    }

    public void OnPointerExit(PointerEventData eventData)
    {
        magic_board.transform.DOKill();
        magic_board.transform.DOScaleY(0, 0.1f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() =>
        {
            // Deactivation waits until the fold finishes; a later enter kills this tween first, so
            // the board is not hidden after it reappears.
            magic_board.SetActive(false);
            isAnimating = false;
        });
    }
}
