/*
 * Moves this object toward a target transform plus offset at moveSpeed units per second, turning
 * its right axis along the movement, and reports following, arrival and loss through callbacks set
 * by StartFollow.
 */
using UnityEngine;
using System;

public class FollowTarget : MonoBehaviour {
    [Header("到达目标设置")]
    public float arrivalThreshold = 0.05f; // 到达判定距离

    public float moveSpeed;
    public Vector3 followOffset;
    public Transform currentTarget;

    private System.Action _OnTargetReached;
    private System.Action _OnTargetLost;
    private System.Action _OnFollowing;

    void Start() {

    }


    void Update() {
        if (currentTarget == null) {
            _OnTargetLost?.Invoke();
            return;
        }
        if (!currentTarget.gameObject.activeSelf) {
            _OnTargetLost?.Invoke();
        }
        Vector3 followTargetPos = currentTarget.position + followOffset;

        // Distance ignores z, so arrival is judged in the XY plane; returning on arrival also
        // avoids normalising a zero vector.
        float distance = Vector2.Distance(transform.position, followTargetPos);
        if (distance <= arrivalThreshold) {
            OnTargetReached();
            return;
        }

        // 计算移动方向
        Vector3 direction = (followTargetPos - transform.position).normalized;

        // 移动逻辑
        transform.position = Vector3.MoveTowards(transform.position, followTargetPos, moveSpeed * Time.deltaTime);

        transform.right = direction.normalized;

        _OnFollowing?.Invoke();

    }

    void OnTargetReached() {
        // Clearing the target ends the movement; after this, each Update takes the null branch and
        // invokes the lost callback every frame if one was given.
        currentTarget = null;
        _OnTargetReached(); 
    }


    /// <summary>
    /// 启动跟随
    /// </summary>
    /// <param name="target">拾取目标</param>
    public void StartFollow(Transform target, float speed, System.Action onFollowing, System.Action onReached, System.Action onTargetLost = null) {
        currentTarget = target;
        moveSpeed = speed;
        _OnTargetReached = onReached;
        _OnTargetLost = onTargetLost;
        _OnFollowing = onFollowing;
    }
}
