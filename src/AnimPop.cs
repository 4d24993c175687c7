/*
 * On every enable, kills any running tween, snaps to 80% of the Awake scale and springs back with
 * overshoot over 0.3 s of unscaled time.
 */
using DG.Tweening;
using UnityEngine;

public class AnimPop : MonoBehaviour
{
    private Vector3 originScale;

    private void Awake()
    {
        originScale = transform.localScale;
    }


    
    void Start()
    {
    }
    private void OnEnable()
    {
        transform.DOKill(false);
        transform.localScale = originScale*0.8f;
        transform.DOScale(originScale,0.3f).SetEase(Ease.OutBack).SetUpdate(true);
    }

    void Update()
    {
        
    }
}
