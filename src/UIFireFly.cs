using DG.Tweening;
using UnityEngine;

/// <summary>
/// A spark that flies between a difficulty row's value and another point of the level select:
/// FlyToTarget brings it from that point into the row's target, FlyFromTarget sends it from the
/// target out to the point. The flight arcs and runs on unscaled time; with destroy-on-complete the
/// spark removes itself when it lands.
/// </summary>
public class UIFireFly : MonoBehaviour
{
    [Header("飞行时间")]
    [SerializeField] private float flyTime = 0.5f;
    [Header("弧线高度")]
    [SerializeField] private float jumpPower = 0.5f;
    [SerializeField] private Ease flyEase = Ease.InOutSine;

    private Transform target;
    private bool destroyOnComplete;

    /// <summary>
    /// The point the spark belongs to: where FlyToTarget ends and FlyFromTarget starts.
    /// </summary>
    public void SetTarget(Transform value)
    {
        target = value;
    }

    public void SetDestroyOnComplete(bool value)
    {
        destroyOnComplete = value;
    }

    public void FlyToTarget(Transform from)
    {
        Fly(from.position, target.position);
    }

    public void FlyFromTarget(Transform to)
    {
        Fly(target.position, to.position);
    }

    private void Fly(Vector3 start, Vector3 end)
    {
        transform.position = start;
        gameObject.SetActive(true);
        transform.DOJump(end, jumpPower, 1, flyTime)
            .SetEase(flyEase)
            .SetUpdate(true)
            .SetLink(gameObject)
            .OnComplete(Finish);
    }

    private void Finish()
    {
        if (destroyOnComplete)
        {
            Destroy(gameObject);
        }
    }
}
