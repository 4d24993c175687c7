/*
 * Shows an arrow 1 unit from the player's center that points toward the exit building. The arrow's
 * scale pulses forever between its starting size and 1.2× that size. Its position and rotation are
 * recomputed every frame.
 */
using DG.Tweening;
using UnityEngine;

public class ItemEffect70 : MonoBehaviour
{
    private Vector3 targetDirection = Vector3.up;
    [SerializeField] private float scaleDuration = 0.5f; // 缩放持续时间
    [SerializeField] private float maxScaleMultiplier = 1.2f; // 最大缩放倍数

    private Tween punchTween; // 缩放效果的 Tween

    void Start()
    {
        // 定义目标缩放值
        Vector3 targetScale = transform.localScale * maxScaleMultiplier;

        // Loops of -1 with Yoyo repeat the scale-up and scale-down without end.
        punchTween = transform.DOScale(targetScale,
                scaleDuration).SetEase(Ease.InOutQuad)
            .SetLoops(-1, LoopType.Yoyo);
    }

    void Update()
    {
        Vector3 exitPosition = ScenePlayerData.exitBuilding.transform.position;
        targetDirection = (exitPosition - PlayerManager.Instance.transform.position).normalized;
        SetArrowDirection(targetDirection);
    }

    void OnEnable()
    {
    }

    public void SetArrowDirection(Vector3 direction)
    {
        // A zero direction (player standing at the exit) leaves the arrow where it is.
        if (direction == Vector3.zero)
            return;

        transform.position = PlayerManager.Instance.center.position + direction * 1;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

        // The angle is offset by 180°. For example, an exit straight to the right gives an angle
        // of 0 and a z rotation of -180°.
        transform.rotation = Quaternion.Euler(0f, 0f, angle - 180);
    }

}
