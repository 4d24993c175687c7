/*
 * Keeps pooled minimap icons that follow world objects relative to the player. AddIcon takes an
 * icon from EffectPool, binds it to a target and tracks it in activeIcons, and RemoveIcon returns
 * every icon bound to a target to the pool. The UpdatePos coroutine, started in Start, loops at
 * 0.05 s intervals and never ends. Each pass it drops icons whose target is gone or unavailable,
 * hides distant ones, picks a sprite by icon type and places each icon at a scaled offset from the
 * player. Start also writes the map index, level and difficulty into the title.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class UIMinMap : UISingleton<UIMinMap>
{

    [SerializeField] Transform enmeyIcons;
    [SerializeField] Transform heroIcon;
    [SerializeField] Sprite mineCartIcon;
    [SerializeField] Sprite gatheringIcon;
    [SerializeField] Sprite buffIcon;
    [SerializeField] Sprite chestIcon;
    [SerializeField] Sprite bossIcon;
    [SerializeField] Sprite teleportIcon;
    [SerializeField] TextMeshProUGUI txtTitle;

    /// <summary>
    /// Icon types that share the gathering sprite; UpdatePos checks membership with Contains on
    /// every pass.
    /// </summary>
    List<MinMapIconType> gatheringTypes = new List<MinMapIconType>()
    { 
        MinMapIconType.grave,//坟墓
        MinMapIconType.Crate,//木箱 
        MinMapIconType.Grassland//草地
    };
    /// <summary>
    /// Icon types that share the buff sprite.
    /// </summary>
    List<MinMapIconType> buffTypes = new List<MinMapIconType>()
    {
        MinMapIconType.BloodPool,//血池
        MinMapIconType.AttributeAltar,//属性祭坛
        MinMapIconType.Totem,//文字图腾
        MinMapIconType.Converter,//奉献祭坛
        MinMapIconType.SacrificialAltar,//献祭祭坛 
        MinMapIconType.Ballista,//弩车
    };
    /// <summary>
    /// Icons currently taken from the pool. Only AddIcon adds to this list, while RemoveIcon and
    /// UpdatePos remove from it.
    /// </summary>
    List<MinMapIcon> activeIcons = new List<MinMapIcon>();
    private float cameraRadius;
    void Start()
    {
        UpdateCameraView();
        StartCoroutine(UpdatePos());
        // Map level is shown cycling 1..3 within each 7-level chapter: levels 1,2,3,4 display as
        // L1,L2,L3,L1, and level 8 as L1.
        int level = UISelectLevel.GetModeByLevel(AppData.curMapLevel) + 1;
        txtTitle.text = string.Format("{0}-L{1}-D{2}", (AppData.curMapIndex + 1), level, AppData.curMapLevelDifficulty);
    }

    private void UpdateCameraView()
    {
        var cam = UISingleton<GameManager>.Instance.miniMapCamera;
        if (cam == null) return;
        // Stores the full view width, not half of it: orthographicSize 5 and aspect 1.5 give
        // height 10 and width 15. With no minimap camera the method returns early and cameraRadius
        // stays 0.
        float height = cam.orthographicSize * 2f;
        float width = height * cam.aspect;
        cameraRadius = width;
    }

    public void AddIcon(MinMapIconType type, GameObject target)
    {
        var go = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Min_Map_Icon);
        MinMapIcon minMapIcon = go.GetComponent<MinMapIcon>();
        minMapIcon.SetMinMapIconType(type, target);
        // Assigning parent directly keeps the world transform, so the scale is set after
        // parenting.
        go.transform.parent = enmeyIcons;
        go.transform.localScale = Vector3.one * 0.8f;
        activeIcons.Add(minMapIcon);
        // Moves heroIcon to the end of its sibling list, so in Unity UI draw order it renders over
        // earlier siblings.
        heroIcon.SetAsLastSibling();
    }

    public void RemoveIcon(GameObject target)
    {
        // Iterates a copy so removal is allowed; the icon object is returned to the pool and
        // dropped from tracking.
        foreach (var icon in activeIcons.ToList())
        {
            if (icon.target == target)
            {
                UISingleton<EffectPool>.Instance.ReturnToPool(icon.gameObject, EffectType.Min_Map_Icon);
                activeIcons.Remove(icon);
            }
        }
    }

    public List<GameObject> GetIconTarget(MinMapIconType type)
    {
        List<GameObject> result = new List<GameObject>();
        // Can include targets destroyed since the last UpdatePos pass, because pruning only
        // happens there.
        foreach (var icon in activeIcons)
        {
            if (icon.GetMapIconType() == type)
            {
                result.Add(icon.target);
            }
        }
        return result;
    }

    IEnumerator UpdatePos()
    {
        //角色周围的扫描半径 
        float worldScanRadius = 10;
        //大于此距离的不显示
        float scrrenWidth = AppData.GetScreenWidth() * 1.1f;
        //小地图半径
        float mapRadius = 50;
        while (true)
        {
            // Offsets are measured from the player on every pass, so a target at the player's
            // position lands at the local origin of enmeyIcons.
            Vector3 heroPos = PlayerManager.Instance.transform.position;
            // The ToList copy lets the loop remove icons from activeIcons while iterating.
            foreach (var icon in activeIcons.ToList())
            {
                // An icon is pruned when its target is gone, or when the target is a
                // MapBuildingBase with a buildingId other than 100 and isAvailable false. Building
                // 100 keeps its icon even when unavailable.
                if (icon.target == null || (icon.target.GetComponent<MapBuildingBase>() != null && icon.target.GetComponent<MapBuildingBase>().buildingId!=100 && !icon.target.GetComponent<MapBuildingBase>().isAvailable))
                {
                    UISingleton<EffectPool>.Instance.ReturnToPool(icon.gameObject, EffectType.Min_Map_Icon);
                    activeIcons.Remove(icon);
                }
                else
                {
                    // Vector2.Distance drops z, so only the x/y separation is compared with
                    // scrrenWidth.
                    float distance = Vector2.Distance(heroPos, icon.target.transform.position);
                    // Distance never hides MineCart, Boss or Teleport icons. Every other type
                    // hides beyond 1.1 times the screen width value.
                    if (icon.GetMapIconType()!= MinMapIconType.MineCart && icon.GetMapIconType() != MinMapIconType.Boss&&icon.GetMapIconType() != MinMapIconType.Teleport && (distance > scrrenWidth))
                    {
                        if (icon.gameObject.activeSelf)
                            icon.gameObject.SetActive(false);
                    }
                    else
                    {
                        if (!icon.gameObject.activeSelf)
                            icon.gameObject.SetActive(true);
                        var vDisPos = (Vector2)(icon.target.transform.position - heroPos);
                        MinMapIconType mapIconType = icon.GetMapIconType();
                        // Types that match no branch keep whatever sprite they already have.
                        if (mapIconType == MinMapIconType.MineCart)
                        {
                            icon.SetSprite(mineCartIcon);
                        }
                        else if (gatheringTypes.Contains(mapIconType))
                        {
                            icon.SetSprite(gatheringIcon);
                        }
                        else if (buffTypes.Contains(mapIconType))
                        {
                            icon.SetSprite(buffIcon);
                        }
                        else if (mapIconType == MinMapIconType.Chest)
                        {
                            icon.SetSprite(chestIcon);
                        }
                        else if (mapIconType == MinMapIconType.BossBirth)
                        {
                            icon.SetSprite(bossIcon);
                        }
                        else if (mapIconType == MinMapIconType.Teleport)
                        {
                            icon.SetSprite(teleportIcon);
                        }
                        // 计算图标在小地图上的偏移位置
                        Vector2 offset = vDisPos / worldScanRadius * mapRadius;
                        // Ten world units map to 50 local units, a fivefold scale with no clamp. A
                        // target 4 units right and 2 up of the player lands at (20, 10).
                        icon.transform.localPosition = offset;
                    }
                }
            }
            // WaitForSeconds runs on scaled time, so updates stop while Time.timeScale is 0.
            yield return new WaitForSeconds(0.05f);
        }
    }
}
