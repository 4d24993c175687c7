/*
 * Lays out a chain of spawned segments each frame between a start point and a movable head,
 * keeping the segment count matched to the current gap. Launch tweens the head's anchored position
 * toward a target in unscaled time and turns the head along the chain as it moves. Retract kills
 * that tween and brings the head back to the start, either at once or by a tween. StartSwing rocks
 * this whole object about Z for 0.6 real seconds, and a coroutine then resets its rotation. Update
 * reads chainStart and chainHead every frame, so both must be assigned.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
public class ForgeChainSegments : MonoBehaviour
{
    [Header("链条设置")]
    public Transform chainStart;
    public Transform chainHead;
    public float segmentSpacing = 0.6f;
    public GameObject chainSegmentPrefab;

    [Header("动态表现")]
    public float swingAmplitude = 0.1f;
    public float swingFrequency = 6f;
    public float shakeStrength = 0.05f;
    public float shakeSpeed = 15f;

    List<Transform> segments = new List<Transform>();
    bool isSwinging;
    float swayAmplitude = 0.2f;
    float swayFrequency = 2f;
    float swayTime;
    void Start()
    {

    }
    void Update()
    {
        UpdateChainSegments();
        if (isSwinging)
        {
            swayTime += Time.deltaTime * swayFrequency;
            float z = Mathf.Sin(swayTime) * swayAmplitude;
            // The sine sway is scaled by 10, so the default amplitude of 0.2 gives a rocking of
            // about plus or minus 2 degrees.
            transform.rotation = Quaternion.Euler(0f, 0f, z * 10f);
        }
    }
    void UpdateChainSegments()
    {
        Vector3 diff = chainHead.position - chainStart.position;
        float dist = diff.magnitude;

        // 链头长度（世界单位）
        float headSizeWorld = 0.52f;

        // 链身可用距离需要去除头部大小
        float usableLen = dist - headSizeWorld;
        if (usableLen < 0)
            usableLen = 0;

        // Example: a gap of 3.52 minus the 0.52 head leaves 3.0, and 3.0 / 0.6 gives 5 segments;
        // the floor of 2 keeps the divisions by Count - 1 below from dividing by zero.
        int desiredCount = Mathf.Max(2, Mathf.RoundToInt(usableLen / segmentSpacing));
        AdjustSegmentCount(desiredCount);

        Vector3 dir = diff.normalized;

        // 链条每节距离也应该是扣除头部之后的长度
        Vector3 step = (chainHead.position - dir * headSizeWorld - chainStart.position) / (segments.Count - 1);
        // This is the chain direction turned 90 degrees in the XY plane, and the swing offset is
        // applied along it.
        Vector3 normal = new Vector3(-diff.y, diff.x, 0).normalized;

        float midAngle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
        // Unscaled time keeps the wobble moving when timeScale is zero.
        float t = Time.unscaledTime;

        for (int i = 0; i < segments.Count; i++)
        {
            float progress = (float)i / (segments.Count - 1);

            Vector3 p = chainStart.position + step * i;

            // 上下牵引摆动
            float swing = Mathf.Sin(t * swingFrequency + progress * Mathf.PI * 2f) * swingAmplitude;
            p += normal * swing;

            // 噪声抖动
            float noiseX = (Mathf.PerlinNoise(t * shakeSpeed + i, 0f) - 0.5f) * shakeStrength;
            float noiseY = (Mathf.PerlinNoise(0f, t * shakeSpeed + i) - 0.5f) * shakeStrength;
            p += new Vector3(noiseX, noiseY, 0);

            segments[i].position = p;
            segments[i].rotation = Quaternion.Euler(0, 0, midAngle);
        }
    }

    /// <summary>
    /// Segments are only added or removed at the end of the list, so the existing ones keep their
    /// order.
    /// </summary>
    void AdjustSegmentCount(int desiredCount)
    {
        while (segments.Count < desiredCount)
        {
            var seg = Instantiate(chainSegmentPrefab, transform).transform;
            seg.gameObject.SetActive(true);
            segments.Add(seg);

        }
        while (segments.Count > desiredCount)
        {
            Destroy(segments[segments.Count - 1].gameObject);
            segments.RemoveAt(segments.Count - 1);

        }
        // Later siblings draw on top in UI, so the head stays above any segments that share its
        // parent.
        chainHead.SetAsLastSibling();
    }

    public void Launch(Vector3 target, float duration)
    {

        // The target is an anchored UI position rather than a world position, and the tween runs
        // in unscaled time.
        chainHead.GetComponent<RectTransform>().DOAnchorPos(target, duration, false).SetEase(Ease.OutQuad).SetUpdate(true).OnUpdate(() =>
        {
            // 设置链头朝向：沿链方向
            Vector3 dir = (chainHead.position - chainStart.position).normalized;
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            chainHead.rotation = Quaternion.Euler(0f, 0f, angle);
        }); ;


    }
    public void Retract(float duration = 0)
    {
        // Stops a launch still under way, so it does not carry the head back out.
        chainHead.DOKill();
        // A zero duration snaps the head back; any other value tweens it in world space.
        if (duration == 0)
        {
            chainHead.transform.position = chainStart.position;
        }
        else
        {
            chainHead.DOMove(chainStart.position, duration, false).SetEase(Ease.OutQuad);
        }
    }

    public void StartSwing(float amplitude = 0.2f, float frequency = 2f)
    {
        swayAmplitude = amplitude;
        swayFrequency = frequency;
        swayTime = 0f;
        isSwinging = true;
        // The swing always ends after 0.6 real seconds, whatever amplitude and frequency are
        // passed.
        StartCoroutine(StopSwing(0.6f));
    }


    IEnumerator StopSwing(float time)
    {
        yield return new WaitForSecondsRealtime(time);
        isSwinging = false;
        transform.rotation = Quaternion.identity;
    }
}
