/*
 * Sets down gas clouds behind the player's direction of movement, falling back to the facing
 * direction when the player is standing still. Each cloud starts at the player's center and flies
 * to its slot in 0.3s. With item 61 owned and at least 3 clouds, the clouds form a cross: a line
 * behind the player plus pairs to either side of its midpoint.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Magic12:BaseMagic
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
		
		var prop = AppData.HasItemById(61);
		int curCount = AttackCountAdd;
		// The item bonus is truncated to an integer and added to the cloud count.
		if(prop)
			curCount+=(int)(prop.BagItemBase as PropData).StarEffectBonus[0];
		
		// 获取玩家的位置和方向
		Vector3 origin = Singleton<PlayerManager>.Instance.transform.position;
		Vector3 direction = Singleton<PlayerManager>.Instance.GetCurMoveDirection();
		if (direction == Vector3.zero)
			direction = Singleton<PlayerManager>.Instance.GetFaceDirection();
		// 归一化方向向量
		var normalizedDirection = ((Vector2)direction).normalized;
		
		// 计算正交方向（用于扇形分布）
		var orthogonalDirection = new Vector2(-normalizedDirection.y, normalizedDirection.x);
    
		// 控制每排气弹之间的距离（可调整）
		float spacing = 0.35f;
		//跟随放置
		if (prop&&curCount>=3)
		{
			// An even count is raised by one so the line has a true middle cloud.
			if (curCount % 2 == 0)
				curCount++;
			
			// 确保排列总是有一个中线
			int middleIndex = curCount / 2;
			int offset = curCount / 2;
			Vector2 middleGasPos = Vector2.zero;
			
			// 先生成中线的气弹
			for (int i = 0; i < curCount; i++)
			{
				// With a count of 5, the line clouds are placed 0, 0.35, 0.7, 1.05 and 1.4 behind
				// the origin, and index 2 at 0.7 is the middle.
				Vector2 gasPos = (Vector2)origin - (normalizedDirection * i * spacing);
				StartCoroutine(ShootGas(gasPos, 0));
        
				// 记录中线位置，用于左右扩展
				if (i == middleIndex)
				{
					middleGasPos = gasPos;
				}
			}
	

			// 左右扩展
			for (int i = 1; i <= offset; i++)
			{
				// 左方向气弹
				Vector2 leftGasPos = middleGasPos + orthogonalDirection * (i * spacing);
				StartCoroutine(ShootGas(leftGasPos, 0));

				// 右方向气弹
				Vector2 rightGasPos = middleGasPos - orthogonalDirection * (i * spacing);
				StartCoroutine(ShootGas(rightGasPos, 0));
			}
		}
		//普通向后放置
		else
		{
			for (int i = 0; i < curCount; i++)
			{
				// 计算每排气弹的位置
				Vector3 gasPos = origin - (direction * i * spacing);
			
				// 使用协程来延迟射出气弹
				StartCoroutine(ShootGas(gasPos, 0));

			}
		}
	}

	// 气弹射出的协程
	private IEnumerator ShootGas(Vector3 pos,float timer)
	{
		// Every caller passes 0, so no real delay is added before the cloud spawns.
		yield return new WaitForSeconds(timer);

		// 创建气弹效果
		var  attackRange=AttackRangeAdd();
		var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic12_0);
		effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
		effect.transform.localScale = Vector3.one*attackRange;
		effect.transform.position = Singleton<PlayerManager>.Instance.center.position;
		
		//为了应对法术背包清除不完全导致的异常
		effects.Add(effect);
		effectTypes.Add(EffectType.Magic12_0);
		
		// 气弹飞出的动画（向前移动）
		effect.transform.DOMove(pos, 0.3f); // 气弹飞出的效果

		effect.GetOrAddComponent<MagicHurtCollision>().baseMagic = this;
	}

	public override void OnEndMagic()
	{
		base.OnEndMagic();
		
	}
}
