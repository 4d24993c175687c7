/*
 * Moves a pickup toward a target Transform once it is allowed to be absorbed. The pickup waits out
 * a delay, then StartAbsorb plays a short DOTween knockback away from the target, and only when
 * that tween completes does BeginFlyAbsorb hand the target to Update. Update accelerates the
 * pickup each frame and snaps it onto the target when close, then marks it obtained and calls the
 * OnAbsorbed hook. OnEnable and SetDealyAbsorb kill any running tween and clear the absorb state,
 * so a pooled pickup starts fresh.
 */
using DG.Tweening;
using UnityEngine;

public class BaseDrop : MonoBehaviour
{
	public float acceleration = 4f;

	public float maxSpeed = 2f;

	public float absorbDistance = 0.1f;

	[SerializeField]
	private bool isAbsorbing;

	[SerializeField]
	private Transform target;

	[SerializeField]
	private float speed;

	public bool isObtained;

	[SerializeField]
	protected float delayTime;

	[SerializeField]
	private float autoDeleteTime;

	private void Awake()
	{
		base.gameObject.layer = LayerMask.NameToLayer(LayerTag.Gold.ToString());
	}

	/// <summary>
	/// Runs on each reuse from a pool: the tween kill comes before the reset so a pending knockback
	/// cannot finish and restart the flight.
	/// </summary>
	public virtual void OnEnable()
	{
		DOTween.Kill(base.transform);
		ResetAbsorbState();
		delayTime = 0.8f;
		autoDeleteTime = 1.2E+06f;
		base.transform.Find("Light")?.gameObject.SetActive(true);
	}

	/// <summary>
	/// Same reset as OnEnable but with a 5 second wait before StartAbsorb will accept the pickup.
	/// </summary>
	public void SetDealyAbsorb()
	{
		DOTween.Kill(base.transform);
		ResetAbsorbState();
		delayTime = 5f;
	}

	private void ResetAbsorbState()
	{
		isAbsorbing = false;
		target = null;
		speed = 0f;
		isObtained = false;
	}

	private void Start()
	{
	}

	private void Update()
	{
		// While the player is dead nothing happens, including the countdown of the delay.
		if (!Singleton<PlayerManager>.Instance.IsAlive)
		{
			return;
		}
		if (delayTime > 0f)
		{
			delayTime -= Time.deltaTime;
		}
		else
		{
			// After the delay, movement needs both the absorbing flag and a target; target stays
			// null during the knockback, so the pickup holds still until BeginFlyAbsorb runs.
			if (!isAbsorbing || target == null)
			{
				return;
			}
			autoDeleteTime -= Time.deltaTime;
			if (autoDeleteTime <= 0f)
			{
				OnRecycle();
				return;
			}
			Vector3 direction = (target.position - base.transform.position).normalized;
			Vector3 currentPos = base.transform.position;
			Vector3 targetPos = target.position;
			speed += acceleration * Time.deltaTime;
			float step = speed * Time.deltaTime;
			Vector3 nextPos = currentPos + direction * step;
			float distance = Vector3.Distance(currentPos, targetPos);
			// Snapping when the distance is within one step stops overshoot: with speed 4 and a
			// frame of 0.02 s the step is 0.08, so any distance up to 0.08 lands exactly on the
			// target.
			if (distance < absorbDistance || distance <= step)
			{
				base.transform.position = targetPos;
				isObtained = true;
				isAbsorbing = false;
				target = null;
				OnAbsorbed();
			}
			else
			{
				base.transform.position = nextPos;
			}
		}
	}

	protected virtual void OnRecycle()
	{
	}

	public void StartAbsorb(Transform absorbTarget, float maxAbsorbTime = 0f, bool ignoreDelay = false)
	{
		if (ignoreDelay)
		{
			delayTime = 0f;
		}
		// ignoreDelay clears the delay first so this check can pass at once; a pickup that is
		// already flying or obtained ignores further calls.
		if (!isAbsorbing && delayTime <= 0f && !isObtained)
		{
			isAbsorbing = true;
			base.transform.Find("Light")?.gameObject.SetActive(false);
			Vector3 direction = (base.transform.position - absorbTarget.position).normalized;
			// A pickup sitting on the target gives a zero direction, so it is pushed up instead.
			if (direction.sqrMagnitude < 0.0001f)
			{
				direction = Vector3.up;
			}
			float knockbackDistance = 0.3f;
			float knockbackDuration = 0.15f;
			bool knockbackFinished = false;
			DOTween.Kill(base.transform);
			base.transform.DOMove(base.transform.position + direction * knockbackDistance, knockbackDuration).SetEase(Ease.OutCubic)
				.OnComplete(delegate
				{
					knockbackFinished = true;
					BeginFlyAbsorb(absorbTarget, maxAbsorbTime);
				})
				.OnKill(delegate
				{
					if (!knockbackFinished)
					{
						CancelKnockbackAbsorb();
					}
				});
		}
	}

	private void BeginFlyAbsorb(Transform absorbTarget, float maxAbsorbTime)
	{
		if (isAbsorbing && !isObtained)
		{
			float distance = Vector3.Distance(base.transform.position, absorbTarget.position);
			target = absorbTarget;
			speed = 0.2f;
			if (maxAbsorbTime > 0f)
			{
				// Average speed under constant acceleration from 0.2 over maxAbsorbTime. With
				// distance 2, acceleration 4 and maxAbsorbTime 0.5: 0.2 + 4 × 0.5 × 0.5 = 1.2, and
				// 2 / 1.2 ≈ 1.67 > 0.5, so the start speed becomes 2 / 0.5 = 4.
				float averageSpeed = speed + acceleration * maxAbsorbTime * 0.5f;
				if (distance / averageSpeed > maxAbsorbTime)
				{
					speed = distance / maxAbsorbTime;
				}
			}
		}
	}

	private void CancelKnockbackAbsorb()
	{
		// Only acts while the flight has not begun; it restores the pickup so a later StartAbsorb
		// can try again.
		if (target == null)
		{
			ResetAbsorbState();
			base.transform.Find("Light")?.gameObject.SetActive(true);
		}
	}

	private void OnDisable()
	{
		DOTween.Kill(base.transform);
	}

	public virtual void OnAbsorbed()
	{
	}

	public void SetDelayTime(float time)
	{
		delayTime = time;
	}
}
