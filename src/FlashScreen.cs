/*
 * Flashes the assigned Image from clear white up to 60% alpha and back, each half lasting duration
 * seconds of unscaled time, so it also plays while paused.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FlashScreen : UISingleton<FlashScreen>
{
    [SerializeField] private Image img;
    
    public void StartFlash(float duration=0.2f)
    {
        img.color = new Color(1,1,1,0);
        img.DOFade(0.6f, duration).SetEase(Ease.OutQuad).SetUpdate(true).OnComplete(() =>
        {
            img.DOFade(0, duration).SetEase(Ease.OutQuad).SetUpdate(true);
        });
    }
    
    
    void Start()
    {
        
    }

    
    void Update()
    {
        
    }
}
