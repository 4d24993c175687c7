/*
 * Pushes a 2D rigidbody each physics step with a sine-driven sideways force and a weaker cosine
 * vertical force, phase-shifted by sibling index so neighbouring links sway as a travelling wave.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class ChainWindLoop : MonoBehaviour
{
    private Rigidbody2D rb;
    private int chainOrder;

    [Header("持续风力全局")]
    public float windPower = 0.25f;

    public float windSpeed = 1.5f;
    public float waveOffset = 0.4f;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        chainOrder = transform.GetSiblingIndex();
    }

    private void FixedUpdate()
    {
        // Sibling index times waveOffset delays each link, so with the default 0.4 the link at
        // index 2 lags the first by 0.8 radians.
        float time = Time.time * windSpeed + chainOrder * waveOffset;
        float forceX = Mathf.Sin(time) * windPower;
        float forceY = Mathf.Cos(time * 0.7f) * windPower * 0.3f;

        rb.AddForce(new Vector2(forceX, forceY), ForceMode2D.Force);
    }
}
