/*
 * Bobs the object along local Y on a sine wave around the local position captured on enable, in
 * edit mode too, and returns it to that position when disabled or when motion is off.
 */
using UnityEngine;

[ExecuteAlways]
public class AnimFloatingMotion : MonoBehaviour
{
    [Header("移动参数")]
    [Tooltip("上下移动的距离（振幅）")]
    public float moveDistance = 0.5f;
    
    [Tooltip("完成一个上下周期所需的时间（秒）")]
    public float moveDuration = 2f;
    
    [Tooltip("是否启用移动效果")]
    public bool isMoving = true;
    
    private Vector3 startPos;
    private float timer;

    void OnEnable()
    {
        startPos = transform.localPosition;
    }

    void OnDisable()
    {
        transform.localPosition = startPos;
    }

    void Update()
    {
        if (!isMoving || moveDuration <= 0)
        {
            transform.localPosition = startPos;
            return;
        }
        
        // 使用正弦函数实现平滑上下移动
        timer += Application.isPlaying ? Time.deltaTime : Time.unscaledDeltaTime;
        // Each cycle takes moveDuration seconds: with 2 s and 0.5, the offset is +0.5 at 0.5 s and
        // −0.5 at 1.5 s.
        float yOffset = Mathf.Sin(timer / moveDuration * 2 * Mathf.PI) * moveDistance;
        transform.localPosition = startPos + new Vector3(0, yOffset, 0);
    }
}
