/*
 * Fires straight projectiles toward the mouse angle from the player's center. With item 41 owned,
 * a single enlarged projectile is fired instead of a volley. In a volley the shots alternate below
 * and above the center and are delayed one after another so they follow in line.
 */
using DG.Tweening;
using UnityEngine;
	public class Magic10:BaseMagic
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
			
			var prop = AppData.HasItemById(41);
			Vector3 pos = Singleton<PlayerManager>.Instance.center.position;
			int curAttackCount = AttackCountAdd;
			float angle = AppData.GetInputMouseAngle(Singleton<PlayerManager>.Instance.transform);
			int curAngle = (int)magicData.ExtraValue1; //两枚之间的角度
			if (prop)
			{
				Vector3 curPos = pos;
				// The volley count is folded into the size, so with range 1, 3 shots and a bonus
				// of 1.5 the single shot gets a uniform scale of 9.
				Vector3 size = Vector3.one * AttackRangeAdd()*2*(int)curAttackCount*((prop.BagItemBase as PropData).StarEffectBonus[0]);
				StartEffect(curPos, angle, size, 0);
				return;
			}

			for (int i = 0; i < curAttackCount; i++)
			{
				Vector3 curPos = pos;
				Vector3 size=Vector3.one*AttackRangeAdd()*2; //x轴为长，y轴为宽 子弹角度是按照这个方向变换的
				// The vertical offset is 0.36 times the shot's width, so a size of 2 places shots
				// 0.72 below or above the center.
				float interval=size.y*0.18f*2f;//一左-右发射间隙
				float length = size.x / 2;// 计算偏移量
				if (i % 2 == 0)
				{ 
					curPos=pos+new Vector3(0,-interval,0);
				}
				else
				{
					curPos = pos + new Vector3(0, interval, 0);
				}
				//📌 计算时间延迟，确保大子弹也能衔接
				float delayTime = (length + 0.1f) / magicData.MoveSpeed; // 计算上一个子弹到达前
				StartEffect(curPos, angle, size,i*delayTime);
			}
	

		}

		private void StartEffect(Vector3 pos, float angle, Vector3 size,float delayTime)
		{
			var radian = angle * Mathf.Deg2Rad;
			Vector2 tweenDir = new Vector2(Mathf.Cos(radian), Mathf.Sin(radian));
			var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic10_0, magicData.Duration);
			// The effect stays hidden until its delayed tween starts, and any leftover tweens on
			// the pooled object are killed before it is reused.
			effect.SetActive(false);
			effect.transform.DOKill();
			effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
			effect.transform.localScale = size;
			effect.transform.position = pos;
			effect.transform.rotation = Quaternion.Euler(0, 0, angle);
			var rem=effect.GetOrAddComponent<MagicHurtCollision>();
			rem.effectType =EffectType.Magic10_0;
			rem.curPenValue = PenValueAdd();
			rem.baseMagic = this;
			// The travel distance is speed times duration along the mouse angle, so the shot
			// reaches its end just as its pooled lifetime runs out.
			Vector2 endPos = new Vector2(effect.transform.position.x, effect.transform.position.y) + tweenDir.normalized * magicData.MoveSpeed * magicData.Duration;
			effect.transform.DOMove(endPos, magicData.Duration).SetEase(Ease.Linear).SetDelay(delayTime).OnStart(() =>effect.SetActive(true));
		}

		public override void OnEndMagic()
		{
			base.OnEndMagic();
			
		}
	}
