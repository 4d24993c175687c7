using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Village scene root. Holds the layers that village drops and hammer sparks are parented to and
/// the drops still lying on the ground. It also starts the village: the title menu shows only on
/// the first visit of a session (AppData.hasShownMain is set when the player leaves it), and the
/// village proper starts once the menu reports OnStart, or at once when the menu was already seen.
/// </summary>
public class VillageManager : UISingleton<VillageManager>
{
    [Header("掉落物层")]
    public Transform dropLayer;

    [Header("粒子画布")]
    public Transform particleCanvas;

    [Header("主菜单")]
    [SerializeField] private UIMain uiMain;

    [Header("乡村音乐淡入时间")]
    [SerializeField] private float musicFadeTime = 3f;

    /// <summary>
    /// Drops spawned in the village (task gifts, guide rewards) that the player has not picked up
    /// yet; a pickup removes its drop.
    /// </summary>
    [HideInInspector]
    public List<GameObject> unPickItems = new List<GameObject>();

    /// <summary>
    /// Decided in Awake, before any Start: a menu hidden here never runs its Start, which would
    /// lock player movement until its start fade.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (uiMain == null)
        {
            uiMain = FindObjectOfType<UIMain>(true);
        }
        if (uiMain == null)
        {
            return;
        }
        if (AppData.hasShownMain)
        {
            uiMain.gameObject.SetActive(false);
        }
        else
        {
            uiMain.OnStart = StartVillage;
            uiMain.gameObject.SetActive(true);
        }
    }

    private void Start()
    {
        // Without a menu to wait for, the village starts right away.
        if (uiMain == null || AppData.hasShownMain)
        {
            StartVillage();
        }
    }

    /// <summary>
    /// The village proper begins: its music starts. AppData.isInBattle is already false, cleared by
    /// the scene change.
    /// </summary>
    private void StartVillage()
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayMusic(AudioHash.BGM_Village, musicFadeTime, true);
        }
    }
}
