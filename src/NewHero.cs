/*
 * Makes a character wander left and right: it alternates a random wait with a random run in a
 * random direction, firing animator triggers and flipping its x scale to face the way it moves.
 * The loop runs as a coroutine tied to the object's enabled state.
 */
using System.Collections;
using UnityEngine;

public class NewHero : MonoBehaviour
{
	[SerializeField]
	[Header("Animation")]
	private Animator animator;

	[SerializeField]
	private string runTrigger = "run";

	[SerializeField]
	private string waitTrigger = "wait";

	[SerializeField]
	[Header("Move")]
	private float moveSpeed = 0.6f;

	[SerializeField]
	private float minRunDuration = 1.2f;

	[SerializeField]
	private float maxRunDuration = 2.4f;

	[SerializeField]
	private float minWaitDuration = 1f;

	[SerializeField]
	private float maxWaitDuration = 2f;

	private Vector3 _baseScale;

	private Coroutine _behaviourCoroutine;

	private void Awake()
	{
		if (animator == null)
		{
			animator = GetComponentInChildren<Animator>();
		}
		// The scale is stored once so facing is rebuilt from its magnitude, not flipped from the
		// current value.
		_baseScale = base.transform.localScale;
	}

	private void OnEnable()
	{
		// Stops any earlier loop so re-enabling never runs two loops at once.
		if (_behaviourCoroutine != null)
		{
			StopCoroutine(_behaviourCoroutine);
		}
		_behaviourCoroutine = StartCoroutine(RandomMoveLoop());
	}

	private void OnDisable()
	{
		if (_behaviourCoroutine != null)
		{
			StopCoroutine(_behaviourCoroutine);
			_behaviourCoroutine = null;
		}
	}

	private IEnumerator RandomMoveLoop()
	{
		while (true)
		{
			PlayTrigger(waitTrigger);
			float waitForSeconds = Random.Range(minWaitDuration, maxWaitDuration);
			yield return new WaitForSeconds(waitForSeconds);
			// Random.value below 0.5 gives left (-1), otherwise right (+1).
			int dir = ((!(Random.value < 0.5f)) ? 1 : (-1));
			SetFacing(dir);
			PlayTrigger(runTrigger);
			float runDuration = Random.Range(minRunDuration, maxRunDuration);
			// Moves once per frame until the run time passes; at the default speed 0.6 a 1.2 s run
			// covers about 0.72 units.
			for (float timer = 0f; timer < runDuration; timer += Time.deltaTime)
			{
				base.transform.position += Vector3.right * ((float)dir * moveSpeed * Time.deltaTime);
				yield return null;
			}
		}
	}

	private void SetFacing(int dir)
	{
		float sign = ((dir < 0) ? (-1f) : 1f);
		// Using the absolute x keeps repeated flips from compounding: dir -1 gives -|x|, any other
		// value +|x|.
		base.transform.localScale = new Vector3(Mathf.Abs(_baseScale.x) * sign, _baseScale.y, _baseScale.z);
	}

	private void PlayTrigger(string triggerName)
	{
		// No trigger fires when there is no animator or the trigger name is empty.
		if (!(animator == null) && !string.IsNullOrEmpty(triggerName))
		{
			animator.SetTrigger(triggerName);
		}
	}
}
