/*
 * Runs a reward chest that receives prepared drop objects through SetDropObjs and keeps them
 * hidden at its position. On Start it plays a delayed drop-in animation. When applied, it plays
 * the open animation, shows each stored object and throws it to a random point within one unit. It
 * also spawns an open teleporter at the recorded boss point.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class MapBuilding12 : MapBuildingBase
{
    [SerializeField]
    private Animator animator;

    private List<GameObject> dropObjs;

    private void Awake()
    {
        animator.speed = 0f;
    }

    /// <summary>
    /// This must run before OnApply, which reads dropObjs. The crystal effect is added to the
    /// caller's own list. Every object is hidden and moved onto the chest, and magnet drops get
    /// isAbsorbItem set.
    /// </summary>
    public void SetDropObjs(List<GameObject> objects)
    {
        dropObjs = objects;

        GameObject crystalEffect = EffectPool.Instance.SpawnEffect(EffectType.Crystal_Drop, 0);
        crystalEffect.transform.parent = GameManager.Instance.effectLayer;
        crystalEffect.transform.position = transform.position;

        dropObjs.Add(crystalEffect);
        foreach (GameObject dropOb in dropObjs)
        {
            dropOb.SetActive(false);
            dropOb.transform.position = transform.position;

            MagnetDrop mag = dropOb.GetComponent<BaseDrop>() as MagnetDrop;
            if (mag != null)
            {
                mag.isAbsorbItem = true;
            }
        }
    }

    public override void Start()
    {
        base.Start();

        PlayChestDrop();
    }

    public void PlayChestDrop()
    {
        // The chest starts at zero scale. After a 1.6 s delay it jumps in place (height 0.8, 0.4
        // s) while growing to 1.1, squashes to 1.1 by 0.9 over 0.15 s, then settles at 1 over 0.1
        // s. SetUpdate(true) runs this on unscaled time.
        transform.localScale = Vector3.zero;

        Sequence seq = DOTween.Sequence();
        seq.SetDelay(1.6f);
        seq.SetUpdate(true);

        float jumpPower = 0.4f;
        float jumpHeight = 0.8f;

        seq.Append(transform
            .DOLocalJump(transform.position, jumpHeight, 1, jumpPower)
            .SetEase(Ease.OutQuad)
        );

        seq.Join(transform.DOScale(1.1f, jumpPower)
            .SetEase(Ease.Linear)
        );

        seq.Append(transform.DOScale(new Vector3(1.1f, 0.9f, 1f), 0.15f)
            .SetEase(Ease.OutSine)
        );

        seq.Append(transform.DOScale(Vector3.one, 0.1f)
            .SetEase(Ease.OutQuad)
        );

        seq.AppendCallback(() =>
        {

        });
    }

    protected override void OnApply()
    {
        base.OnApply();

        animator.speed = 1f;
        AudioManager.Instance.PlaySound(AudioHash.Open_Box, 1f, 1f);

        for (int i = 0; i < dropObjs.Count; i++)
        {
            GameObject item = dropObjs[i];
            item.SetActive(true);
            // Each revealed drop is given a delay of 3 before its jump starts.
            item.GetComponent<BaseDrop>().SetDelayTime(3);

            float jumpPower = Random.Range(0.3f, 0.5f);
            float radius = 1;
            // Each target is a random point within one unit of the chest, reached by a jump 1.2
            // high lasting a random 0.3 to 0.5 s, also on unscaled time.
            Vector2 offset = Random.insideUnitCircle * radius;
            Vector3 jumpTargetPos = transform.position + new Vector3(offset.x, offset.y, 0);

            Sequence seqJump = DOTween.Sequence();
            seqJump.SetUpdate(true);

            float jumpHeight = 1.2f;

            seqJump.Append(item.transform
                .DOJump(jumpTargetPos, jumpHeight, 1, jumpPower)
                .SetEase(Ease.OutQuad)
            );
        }

        // The teleporter is loaded from Resources, skips the early leave confirmation, opens, and
        // is placed at curBossPoint, which MapBuilding13 records when it creates the boss.
        GameObject mapTel = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Map/Map_Building_Teleport_100"), GameManager.Instance.effectLayer);
        MapBuildingTeleport100 mapTeleport = mapTel.GetComponent<MapBuildingTeleport100>();
        mapTeleport.skipEarlyLeaveConfirm = true;
        mapTeleport.SetOpen(true);
        mapTel.transform.position = ScenePlayerData.curBossPoint;
    }
}
