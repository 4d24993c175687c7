/*
 * Level exit that stays greyed out and inert until the player first touches it, then finishes the
 * level through the win screen. Leaving is immediate when an override flag or a scene condition
 * allows it; otherwise the game pauses and asks for confirmation of an early leave.
 */
using UnityEngine;

public class MapBuildingTeleport100 : MapBuildingBase
{
	[SerializeField]
	private SpriteRenderer sprite;

	[SerializeField]
	private Animator animator;

	public bool skipEarlyLeaveConfirm;

	private void Awake()
	{
		// Registers itself as the scene's exit building and starts closed.
		SetOpen(value: false);
		ScenePlayerData.exitBuilding = base.gameObject;
	}

	public void SetOpen(bool value)
	{
		if (value)
		{
			sprite.color = Color.white;
			animator.speed = 1f;
		}
		else
		{
			sprite.color = new Color(0.35f, 0.35f, 0.35f, 1f);
			animator.speed = 0f;
		}
		// isAvailable drives the base Update, so a closed exit ignores the hero and cannot be
		// applied.
		isAvailable = value;
	}

	public void SetFind()
	{
		SetOpen(value: true);
	}

	protected override void OnApply()
	{
		// Overrides the base use without calling it, so no use count applies and the exit can be
		// used again.
		if (CanLeaveWithoutConfirm())
		{
			EnterWin(earlyLeave: false);
			return;
		}
		UISingleton<UIManager>.Instance.PauseGame();
		string message = Singleton<DataSource>.Instance.promptsDatabase.GetData("提前撤离提示").Content;
		string confirmText = Singleton<DataSource>.Instance.promptsDatabase.GetData("提前撤离").Content;
		UISingleton<ModalDialog>.Instance.Show(message, delegate
		{
			EnterWin(earlyLeave: true);
		}, delegate
		{
			UISingleton<UIManager>.Instance.ResumeGame();
		}, confirmText);
	}

	private bool CanLeaveWithoutConfirm()
	{
		// Any one of these flags lets the player leave without the dialog.
		if (skipEarlyLeaveConfirm)
		{
			return true;
		}
		if (ScenePlayerData.isBossDead)
		{
			return true;
		}
		if (ScenePlayerData.isTimerFinished)
		{
			return true;
		}
		if (ScenePlayerData.lastProgressMineCartSpawned)
		{
			return true;
		}
		return false;
	}

	private void EnterWin(bool earlyLeave)
	{
		UISingleton<UIGameWin>.Instance.PrepareTitle(earlyLeave);
		UISingleton<UIManager>.Instance.OpenUI(UISingleton<UIGameWin>.Instance.gameObject);
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (!other.gameObject.CompareTag("Player"))
		{
			return;
		}
		// Only the first touch in the scene adds the map indicator and marks the task done; later
		// touches just reopen the exit if it is closed.
		if (!ScenePlayerData.isFindExitBuilding)
		{
			ScenePlayerData.isFindExitBuilding = true;
			UISingleton<GameManager>.Instance.targetIndicatorManager.AddIndicatorTeleport(ScenePlayerData.exitBuilding.transform);
			UISingleton<UITask>.Instance.SetFinish(true);
		}
		if (!isAvailable)
		{
			SetOpen(value: true);
		}
	}
}
