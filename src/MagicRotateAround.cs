/*
 * Moves its object on a circle around the player's center once StartRotation is called, until
 * EndRotation stops it.
 */
using UnityEngine;

public class MagicRotateAround : MonoBehaviour
{
    private float radius = 3f;     // 半径
    private float speed = 30f;
    private float angle = 0f;
    private float direction = 1f; // 1为逆时针，-1为顺时针
    private bool isStart = false;
    void Start()
    {

    }

    public void StartRotation(float distance, float initAngle, float angleSpeed, float rotationDir)
    {
        radius = distance;
        angle = initAngle;
        speed = angleSpeed;
        direction = rotationDir;
        isStart = true;
    }

    public void EndRotation()
    {
        isStart = false;
    }

    void Update()
    {
        if (isStart)
        {
            // Degrees advance by speed per second, signed by direction; 90 per second with
            // direction -1 moves 45 degrees clockwise in half a second.
            angle += speed * Time.deltaTime * direction; // 角度累加
            if (angle > 360) angle -= 360;

            float rad = angle * Mathf.Deg2Rad;
            Vector3 offset = new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0) * radius;
            Vector3 newPosition = PlayerManager.Instance.center.localPosition + offset;
            transform.localPosition = newPosition;
        }
    }
}
