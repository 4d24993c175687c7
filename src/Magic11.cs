/*
 * Launches chain effects that extend outward and then retract, and each chain deals damage through
 * its collider. In the normal mode the chains are parented to the player at random angles, so they
 * move with the player. With item 42 owned, there is one extra chain, the range is multiplied by
 * the item bonus, and each chain starts on a wide circle around the player and is aimed inward.
 */
using System;
using DG.Tweening;
using UnityEngine;


	public class Magic11:BaseMagic
	{
		
		
		public override void OnInitData()
		{
			base.OnInitData();
		}
	

		public override void OnUpdate()
		{
			base.OnUpdate();
			
		}

		 public override void OnActivateMagic()
		{
			base.OnActivateMagic();
			
			//计算攻击范围单位
			var prop = AppData.HasItemById(42);
			var attackCount=AttackCountAdd;
			var attackRange = AttackRangeAdd();
			if(prop)
				attackRange *= (prop.BagItemBase as PropData).StarEffectBonus[0];
			 // The circle radius is 1.6 times half the screen width, so on a screen 20 units wide
			 // it is 16 units from the player.
			 float circleRadius = AppData.GetScreenWidth()/2*1.6f;
			
			
			//局部玩家范围内位置
			if (prop)
			{
				attackCount += 1;
				for (int i = 0; i < attackCount; i++)
				{
					// Normalizing the point inside the unit circle puts it on the circle's edge,
					// so every spawn lies exactly circleRadius away.
					Vector2 randomPoint = UnityEngine.Random.insideUnitCircle.normalized * circleRadius;
					Vector3 spawnPos = Singleton<PlayerManager>.Instance.center.position +new Vector3(randomPoint.x, randomPoint.y, 0);
					Vector2 direction = Singleton<PlayerManager>.Instance.center.position - spawnPos;
					float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
					// The integer overload adds a random offset from -20 to 19 degrees, so the
					// chains only roughly aim at the player.
					angle += UnityEngine.Random.Range(-20, 20);
					var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic11_0);
					effect.transform.DOKill();
					effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
					effect.transform.localScale = Vector3.one *attackRange;
					effect.transform.position = spawnPos;
					effect.transform.rotation = Quaternion.Euler(0, 0, angle);
					// The collider is reset to zero length before Launch, because a pooled effect
					// may still hold the size from its last retraction. Launch grows it back as
					// the head moves out.
					effect.GetComponent<BoxCollider2D>().size=new Vector2(0,0.15f);
					effect.GetOrAddComponent<MagicHurtCollision>().baseMagic = this;
					Magic11Chain chain = effect.GetComponent<Magic11Chain>();
					// These chains reach a local x of 4 over 1.4s and then retract over 1.4s
					// before being pooled.
					chain.Launch(new Vector3(4f,0, 0), 1.4f,() =>
					{
						chain.Retract(1.4F, () =>
						{
							UISingleton<EffectPool>.Instance.ReturnToPool(effect, EffectType.Magic11_0);
						});
					});
				}
				return;
			}


			//常规发射
			for (int i = 0; i < attackCount; i++)
			{
				float angle = UnityEngine.Random.Range(0, 360);
				var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic11_0);
				effect.transform.DOKill();
				// Parenting to the player makes the chain follow the player while it is out. This
				// mode reaches only 1 local unit, over 0.6s.
				effect.transform.parent = Singleton<PlayerManager>.Instance.transform;
				effect.transform.localScale = Vector3.one *attackRange;
				effect.transform.localPosition = Singleton<PlayerManager>.Instance.center.localPosition;
				effect.transform.rotation = Quaternion.Euler(0, 0, angle);
				var radian=angle*Mathf.Deg2Rad;
				Vector2 tweenDir = new Vector2(Mathf.Cos(radian), Mathf.Sin(radian)).normalized;
				Magic11Chain chain = effect.GetComponent<Magic11Chain>();
				effect.GetComponent<BoxCollider2D>().size=new Vector2(0,0.15f);
				chain.Launch(Vector3.right,0.6f,() =>
				{
					chain.Retract(1.4F, () =>
					{
						UISingleton<EffectPool>.Instance.ReturnToPool(effect, EffectType.Magic11_0);
					});
				});
				effect.GetOrAddComponent<MagicHurtCollision>().baseMagic = this;
			}

			
		}

		public override void OnEndMagic()
		{
			base.OnEndMagic();
			
		}
	}
