/*
 * Draws a chain between a start point and a movable head and keeps a damage collider in step with
 * it. Launch and Retract tween the head and the collider, and Update moves the segment objects
 * every frame to fill the gap. The segment count grows or shrinks to match the current length.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using System;

public class Magic11Chain : MonoBehaviour
{
	[Header("链条设置")]
	public Transform chainStart; // 起点
	/// <summary>
	/// The start and head are read in local space, and both are expected to share one parent.
	/// </summary>
	public Transform chainHead;  // 终点
	public GameObject chainSegmentPrefab; // 链条段预制体

	public float segmentSpacing = 0.6f; // 段之间的间距
	/// <summary>
	/// This length is kept clear in front of the head, so segments stop short of it.
	/// </summary>
	public float chainHeadLength = 0.5f; // 终点长度

	/// <summary>
	/// Holds the segments this component created itself, in order from start to head.
	/// </summary>
	private List<Transform> segments = new List<Transform>();

	void Start()
	{
	}

	void Update()
	{
		UpdateChainSegments();
	}

	void UpdateChainSegments()
	{
		// 计算起点到终点的方向和长度
		Vector2 direction = chainHead.localPosition - chainStart.localPosition;
		// A head closer to the start than chainHeadLength is clamped to zero length, which leaves
		// the segments bunched together.
		float totalLength = direction.magnitude - chainHeadLength;
		if (totalLength < 0)
		{
			totalLength = 0;
		}
		// 计算需要的段数
		int desiredSegments = Mathf.Max(2, Mathf.RoundToInt(totalLength / segmentSpacing));

		// 调整段数以匹配需要的数量
		AdjustSegmentCount(desiredSegments);

		// 方向向量
		Vector3 forwardDirection = direction.normalized;
		// In that example the step is (4-0.5)/5 = 0.7, which puts the last segment at 3.5, just
		// short of the head.
		Vector3 segmentStep = (chainHead.localPosition - (forwardDirection * chainHeadLength) - chainStart.localPosition) / (segments.Count - 1);

		// 计算垂直方向
		Vector3 perpendicular = new Vector3(-direction.y, direction.x, 0).normalized; // 垂直向量
		float angle = Mathf.Atan2(direction.y, direction.x);
		
		float time = Time.unscaledTime;
		for (int i = 0; i < segments.Count; i++)
		{
			float t = i / (float)(segments.Count - 1);
			Vector2 position = chainStart.localPosition + segmentStep * i;// 沿直线分布

			// 更新位置
			segments[i].localPosition = position;
		}
	}
	
	void AdjustSegmentCount(int desiredCount)
	{
		// 增加段数
		while (segments.Count < desiredCount)
		{
			// New segments are created as children of this transform and activated, in case the
			// prefab is stored inactive.
			var segment=Instantiate(chainSegmentPrefab,transform).transform;
			segment.gameObject.SetActive(true);
			segments.Add(segment);
		}

		// 减少段数
		while (segments.Count > desiredCount)
		{
			// Segments are removed from the end, which is nearest the head, so the ones near the
			// start stay in place.
			Destroy(segments[segments.Count - 1].gameObject);
			segments.RemoveAt(segments.Count - 1);
		}
		// Keeping the head last among its siblings draws it on top of the segments when sprite
		// order follows the hierarchy.
		chainHead.SetAsLastSibling(); // 确保头部物体在最后一层级
	}
	
	public void Launch(Vector3 target, float duration, Action finish)
	{
		chainHead.DOLocalMove(target, duration).SetEase(Ease.OutQuad).OnComplete(() =>
		{
			finish?.Invoke();
		});

		BoxCollider2D col = GetComponent<BoxCollider2D>();
		// The collider's length tweens to target.x with its center at half that distance, so the
		// box always runs from the pivot to the head. For a target of 4 it ends with a length of 4
		// and an offset of 2.
		DOTween.To(() => col.size, x => col.size = x, new Vector2(target.x, 0.15f), duration).SetEase(Ease.OutQuad);
		DOTween.To(() => col.offset, x => col.offset = x, new Vector2(target.x / 2f, 0), duration).SetEase(Ease.OutQuad);

	}

	public void Retract(float duration, Action finish)
	{
	
		// The head returns to 0.1 past the start rather than onto it, and the collider shrinks to
		// zero length over the same duration.
		chainHead.DOLocalMove(chainStart.localPosition + new Vector3(0.1f, 0, 0), duration)
			.SetEase(Ease.OutQuad).OnComplete(() =>
			{
				finish?.Invoke();
			});

		var col = GetComponent<BoxCollider2D>();
		DOTween.To(() => col.size, x => col.size = x, new Vector2(0, 0.15f), duration).SetEase(Ease.OutQuad);
		DOTween.To(() => col.offset, x => col.offset = x, new Vector2(0, 0), duration).SetEase(Ease.OutQuad);
	}
}
