/*
 * Moves an effect in a straight line and reflects it off the edges of the main camera's view,
 * clamping it back onto the screen at each bounce. With a certain bag item owned, speed is
 * boosted. A bounce after the split delay then spawns two copies angled 30 degrees either side,
 * registers them with the owning Magic3, and fades this one out before returning it to the pool.
 * Copies inherit the split count, so a line of splits stops after two.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class MagicScreenBounceMover : MonoBehaviour
{
    [SerializeField] private float speed;
    [SerializeField] private Vector2 direction;

    public Magic3 magic3;

    //碰到屏幕边缘后分裂的次数
    public int splitTimes = 0;

    float delaySplitTime = 1.5f;
    private float delaySplitTimeCount;
    void Start()
    {

    }

    public void StartMove(Vector2 moveDir, float moveSpeed)
    {
        speed = moveSpeed;
        direction = moveDir;
        // The delay starts full, so no split happens during the first 1.5 seconds of movement.
        delaySplitTimeCount = delaySplitTime;
        var item = AppData.HasItemById(33);
        if (item)
        {
            // The item's first bonus multiplies speed; copies get the same boost because they also
            // go through StartMove.
            speed *= (item.BagItemBase as PropData).StarEffectBonus[0];
        }
    }

    void Update()
    {
        // Translate defaults to local space, so direction is taken relative to the object's
        // rotation.
        transform.Translate(direction * speed * Time.deltaTime);
        delaySplitTimeCount -= Time.deltaTime;
        CheckScreenBounds();
    }

    void CheckScreenBounds()
    {
        // Viewport values run from 0 to 1 across the visible screen; anything outside that range
        // has crossed an edge.
        Vector3 viewPos = Camera.main.WorldToViewportPoint(transform.position);

        bool bounced = false;
        bool willBeDel = false;

        // Both axes flip the direction and put the object back on the edge it passed, so it
        // does not stay outside.
        if (viewPos.x < 0f || viewPos.x > 1f)
        {
            direction.x = -direction.x;
            viewPos.x = Mathf.Clamp01(viewPos.x);
            bounced = true;
        }

        if (viewPos.y < 0f || viewPos.y > 1f)
        {
            direction.y *= -1f;
            viewPos.y = Mathf.Clamp01(viewPos.y);
            willBeDel = true;
        }

        if (bounced || willBeDel)
        {
            // Snaps the object back to the clamped edge point; the viewport z keeps its depth
            // unchanged.
            transform.position = Camera.main.ViewportToWorldPoint(viewPos);
            direction = direction.normalized;
            //看装备，有装备允许分裂两次
            var item = AppData.HasItemById(33);
            // A split needs fewer than two so far, the item, and an expired delay; from splitTimes
            // 1 the copies start at 2 and never split again.
            if (splitTimes < 2 && item && delaySplitTimeCount < 0)
            {
                splitTimes += 1;
                delaySplitTimeCount = delaySplitTime;
                float rotationAngle = 30;
                Vector3 rotateDir1 = RotateDirection(direction, rotationAngle);
                Vector3 rotateDir2 = RotateDirection(direction, -rotationAngle); // 反方向 -30°

                List<Vector3> directions = new List<Vector3> { rotateDir1, rotateDir2 };
                foreach (var rotDir in directions)
                {

                    GameObject attackEffect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic3_0, 0);
                    SpriteRenderer effectRenderer = attackEffect.transform.Find("Effect").GetComponent<SpriteRenderer>();
                    Color effectColor = effectRenderer.color;
                    effectColor.a = AppData.saveData.magicOpatic;
                    effectRenderer.color = effectColor;
                    attackEffect.transform.parent = GameManager.Instance.effectLayer;
                    attackEffect.transform.localScale = Vector3.one * magic3.AttackRangeAdd() * 1.5f;
                    // Copies start half a unit out along their new directions.
                    attackEffect.transform.position = transform.position + rotDir.normalized * 0.5f;
                    MagicScreenBounceMover mover = attackEffect.GetOrAddComponent<MagicScreenBounceMover>();
                    mover.magic3 = magic3;
                    mover.splitTimes = splitTimes;
                    mover.StartMove(rotDir, magic3.magicData.MoveSpeed);
                    magic3.effectTypes.Add(EffectType.Magic3_0);
                    magic3.effects.Add(attackEffect);
                    //伤害挂载
                    attackEffect.GetOrAddComponent<MagicHurtCollision>().baseMagic = magic3;
                }

                // The original keeps moving while its "Effect" sprite fades over 0.6 seconds, then
                // it goes back to the pool.
                transform.Find("Effect").GetComponent<SpriteRenderer>().DOFade(0, 0.6f).OnComplete(() =>
                {
                    UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, EffectType.Magic3_0);
                });
            }
        }
    }

    // 手动旋转方向向量（2D绕Z轴）
    Vector3 RotateDirection(Vector3 dir, float angleDegrees)
    {
        // Standard 2D rotation; rotating (1, 0) by 30 degrees gives about (0.866, 0.5).
        float angleRad = angleDegrees * Mathf.Deg2Rad;
        float cos = Mathf.Cos(angleRad);
        float sin = Mathf.Sin(angleRad);

        float rx = dir.x * cos - dir.y * sin;
        float ry = dir.x * sin + dir.y * cos;

        return new Vector3(rx, ry, 0);
    }
}
