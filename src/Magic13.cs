/*
 * Throws bombs from the player that land, explode, and then leave a lingering damage area. With
 * item 62 owned, the landing points are spread evenly around a random starting direction at 1.5
 * units. Otherwise each bomb lands at a random point 1 to 2.5 units away. Each landing spawns an
 * instant blast, and 0.5s later a zone whose lifetime is durationTimer.
 */
using DG.Tweening;
using UnityEngine;
using System;
	public class Magic13:BaseMagic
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
			
			var prop=AppData.HasItemById(62);
			int curCount = AttackCountAdd;
			float attackRange = AttackRangeAdd();
			DurationAdd();
			// The item bonus is truncated to an integer and added to the bomb count.
			if(prop)
				curCount+=(int)(prop.BagItemBase as PropData).StarEffectBonus[0];
			
			// 炸弹从玩家位置开始
			Vector3 origin = Singleton<PlayerManager>.Instance.center.position;
			// Integer division means 7 bombs get a step of 51 degrees, so they cover 357 degrees
			// rather than a full circle.
			var smallBombAngleStep = 360 / curCount;
			// This direction is shared by every bomb in the even ring, so only the ring's starting
			// angle is random.
			Vector3 direction = UnityEngine.Random.insideUnitCircle.normalized;

			for (int i = 0; i < curCount; i++)
			{ 
				var spawnPos=Vector3.zero;
				//旋转向量应对一字形发射
				if (prop)
				{
					var offset = RotateVector(direction, i * smallBombAngleStep);
					spawnPos = origin + offset * 1.5f;
				}
				else
				{
					Vector2 randomPoint=UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(1f, 2.5f);
					spawnPos = origin + new Vector3(randomPoint.x, randomPoint.y, 0);
				}

				

				// 生成炸弹预制体
				var boomEffect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic13_0);
				boomEffect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
				boomEffect.transform.localScale = Vector3.one;
				// The bomb starts at the player and jumps to spawnPos.
				boomEffect.transform.position = origin;

				// 炸弹抛射动画
				boomEffect.transform.DOJump(spawnPos, 2f, 1, 0.8f)
					.SetEase(Ease.OutQuad)
					.OnComplete(() =>
					{
						// The bomb is pooled on landing, and the blast takes its place at the same
						// point.
						UISingleton<EffectPool>.Instance.ReturnToPool(boomEffect, EffectType.Magic13_0);
						// 炸弹爆炸
						var effect0 = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic13_1, 0.5f);
						effect0.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
						effect0.transform.localScale = Vector3.one * attackRange;
						effect0.transform.position = spawnPos;
						var rM0=effect0.GetOrAddComponent<MagicHurtCollision>();
						rM0.baseMagic = this;
						
						// 炸弹持续范围伤害
						DOVirtual.DelayedCall(0.5f, () =>
						{
							// durationTimer is read when the zone spawns, 0.5s after landing,
							// rather than when the spell is cast.
							var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic13_2, durationTimer);
							effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
							effect.transform.localScale = Vector3.one * attackRange;
							effect.transform.position = spawnPos;
							var rM=effect.GetOrAddComponent<MagicHurtCollision>();
							rM.baseMagic = this;
							
						});
					});
				
				
				
				boomEffect.transform.DORotate(new Vector3(0, 0, 360),0.8f,RotateMode.FastBeyond360);
			}
		}

		public override void OnEndMagic()
		{
			base.OnEndMagic();
		}

		/// <summary>
		/// Rotates counterclockwise by the given number of degrees. For example, (1,0) by 90 gives
		/// about (0,1). The result is returned with z set to 0.
		/// </summary>
		private Vector3 RotateVector(Vector2 v, float angleDegrees)
		{
			float angleRadians = angleDegrees* Mathf.Deg2Rad;
			float cos = Mathf.Cos(angleRadians);
			float sin = Mathf.Sin(angleRadians);

			// 旋转公式
			float rotatedX = v.x * cos - v.y * sin;
			float rotatedY = v.x * sin + v.y * cos;

			return new Vector2(rotatedX, rotatedY);
		}
	}
