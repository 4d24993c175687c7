/*
 * Fires homing projectiles that hop between nearby enemies and explode on each hit.
 * FireHomingProjectile sends one projectile at each enemy found near the player, and each
 * projectile carries its own pierce counter. Each hit calls Explode, which deals area damage, may
 * apply a buff, and with item 32 owned scatters twelve small shards. FindNextEnemy then chains the
 * projectile to another enemy until the counter reaches zero or no target is left, and the effect
 * goes back to the pool at that point.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class Magic1:BaseMagic
{
	public override void OnInitData()
	{
		base.OnInitData();
	}

	public override void OnActivateMagic()
	{
		base.OnActivateMagic();
		
		// Fire first projectile
		FireHomingProjectile();
	}



	/// <summary>
	/// Enemies are picked within 2 units of the player's center, and up to AttackCountAdd of them
	/// are taken. Each one gets its own pooled effect and follow chain.
	/// </summary>
	private void FireHomingProjectile() 
	{
		Vector3 centerPos = Singleton<PlayerManager>.Instance.center.position;
		int curPenValue=PenValueAdd();
		var enemys=EnemyFinder.GetNearestEnemy(centerPos, 2f,AttackCountAdd);

		for (int i = 0; i < enemys.Count; i++)
		{
			var enemy = enemys[i];
			// The counter is copied for each projectile, so every lambda below decrements its own
			// count and not a count shared by the loop.
			int localPenValue=curPenValue;
			var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic1_0, 0f);
			effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
			// The range value is doubled to give the visual size, so a range of 1.5 gives a
			// uniform scale of 3.
			effect.transform.localScale = Vector3.one*AttackRangeAdd()*2;
			effect.transform.position = centerPos;
			effect.GetOrAddComponent<MagicHurtCollision>().baseMagic = this;
			var followTarget=effect.GetOrAddComponent<FollowTarget>();
			followTarget.followOffset = new Vector3(0, 0.2f, 0);
			// The second callback records a hit. With a pen value of 3 the hits give counts 2, 1
			// and 0, so there are three explosions before the effect is pooled. The third callback
			// goes straight to a new search and does not use up a pierce.
			followTarget.StartFollow(enemy.enemyManager.transform, magicData.MoveSpeed, ()=>{}, ()=> 
			{
				localPenValue--;
				Explode(enemy.transform.position);
				if(localPenValue==0)
				{
					UISingleton<EffectPool>.Instance.ReturnToPool(effect, EffectType.Magic1_0);
					return;
				}
				FindNextEnemy(enemy, effect,localPenValue);
			}, () => 
			{
				FindNextEnemy(enemy, effect,localPenValue);
			});
		}
	}

	/// <summary>
	/// Each search asks for one enemy within 2 units, skipping the enemy just hit. If none is found
	/// the effect is returned to the pool.
	/// </summary>
	private void FindNextEnemy(EnemyHurtCollision centerEnemy,GameObject effect,int penTimes)
	{
		// The search is centered on the enemy just hit and uses the same 2-unit radius, so a chain
		// only moves between enemies that are close together.
		var nextEnemys = EnemyFinder.GetNearestEnemy(centerEnemy.transform.position, 2f, 1,centerEnemy.enemyManager);
		if (nextEnemys.Count == 0)
		{
			UISingleton<EffectPool>.Instance.ReturnToPool(effect, EffectType.Magic1_0);
			return;
		}
		foreach (var enemy in nextEnemys)
		{
			effect.GetOrAddComponent<FollowTarget>().StartFollow(enemy.transform, magicData.MoveSpeed, ()=>{}, ()=> 
			{
				penTimes--;
				Explode(enemy.transform.position);
				if(penTimes==0)
				{
					UISingleton<EffectPool>.Instance.ReturnToPool(effect, EffectType.Magic1_0);
					return;
				}
				FindNextEnemy(enemy, effect,penTimes);
			}, () => 
			{
				// If the chained target is lost, the projectile is pooled rather than searching
				// again, unlike the first leg of the flight.
				UISingleton<EffectPool>.Instance.ReturnToPool(effect, EffectType.Magic1_0);
			});
		}

	}

	public override void OnEndMagic()
	{
		base.OnEndMagic();
	}

	private void Explode(Vector2 pos)
	{
		var boom = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic1_1, 0.9f);
		boom.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
		// The visual is scaled to twice ExtraValue1, and ExtraValue1 is also the damage radius
		// below, so the sprite's size matches the diameter of the damage area.
		boom.transform.localScale = Vector3.one * magicData.ExtraValue1*2;
		boom.transform.position = pos;
		
		//造成伤害
		var enemys=EnemyFinder.GetNearestEnemy(pos, magicData.ExtraValue1);
		for (int i = 0; i < enemys.Count; i++)
		{
			var enemy = enemys[i];
			// Each enemy in the radius takes the magic's damage at a 1x multiplier.
			DamageResult result = GetDamage(enemy.enemyManager, 1f);
			enemy.enemyManager.TakeDamage(result, this.gameObject, true, 0.12f);
			//爆破特效
			var boomEffect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Effect_Boom, 0.4f);
			boomEffect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
			boomEffect.transform.position = enemy.enemyManager.Center.position;
			var renders = boomEffect.GetComponentsInChildren<SpriteRenderer>(true);
			for (int j = 0; j < renders.Length; j++)
			{
				var render = renders[j];
				var c=render.color;
				// The alpha of the impact sprites comes from the saved setting magicOpatic. Child
				// renderers are included even when inactive.
				c.a = AppData.saveData.magicOpatic;
				render.color = c;
			}
			
			var buff = Singleton<DataSource>.Instance.buffsDatabase.GetData(magicData.BuffType);
			var chance=enemy.enemyManager.buffManager.ChanceValue(buff);
			// The buff is rolled per enemy. A chance of 0.25 succeeds when the roll in [0,1) falls
			// below it, which is about one in four.
			if (UnityEngine.Random.Range(0f, 1f) < chance)
				enemy.enemyManager.buffManager.AddBuff(magicData.BuffType, -1f);
		}
		
		if (AppData.HasItemById(32))
		{
			var flyDelay = 0.6f;
			// 大量投放效果
			for (int i = 0; i < 12; i++)
			{
				// This is the integer overload, so the angle is a whole number from 0 to 359.
				float angle = Random.Range(0, 360);
				float radian = angle * Mathf.Deg2Rad;
				Vector2 spawnDir = new Vector2(Mathf.Cos(radian), Mathf.Sin(radian));
				var smallBoom = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic1_2, flyDelay);
				smallBoom.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
				// The shards are a fifth of the main projectile's scale.
				smallBoom.transform.localScale = Vector3.one * 0.2f*AttackRangeAdd()*2;
				smallBoom.transform.rotation = Quaternion.Euler(0, 0, angle);
				smallBoom.transform.position = pos;
				var collision = smallBoom.GetOrAddComponent<MagicHurtCollision>();
				collision.baseMagic = this;
				collision.effectType = EffectType.Magic1_2;
				// Each shard tweens 1.5 units outward with an OutCubic ease. Its spawn uses the
				// same 0.6 value as the tween length.
				var randomPos = pos + spawnDir.normalized * 1.5f;
				smallBoom.transform.DOMove(randomPos, flyDelay).SetEase(Ease.OutCubic);
			}
		}
	}

	/// <summary>
	/// Returns the direction rotated counterclockwise by 0, 90, 180 and 270 degrees. For example,
	/// (1,0) gives (1,0), (0,1), (-1,0) and (0,-1).
	/// </summary>
	private Vector2[] GetSymmetricDirections(Vector2 direction) 
	{
		// 生成上下左右四个方向
		return new Vector2[] 
		{
			direction,                  // 上
			new Vector2(-direction.y, direction.x), // 左
			new Vector2(-direction.x, -direction.y), // 下
			new Vector2(direction.y, -direction.x)   // 右
		};
	}
}
