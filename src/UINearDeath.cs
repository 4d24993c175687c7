/*
 * Pulses deathImage while the player's HP is at or below 20 and fades it out once HP rises again.
 * SetDeathStatus forces a quick full fade-in.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UINearDeath : UISingleton<UINearDeath>
{
    [SerializeField] Image deathImage;
    /// <summary>
    /// Makes the looping fade start and stop once per threshold crossing, not every frame.
    /// </summary>
    bool isNearDeathStatus = false;
    void Start()
    {
        
    }

    public void SetDeathStatus()
    {
        deathImage.DOKill();
        // SetUpdate(true) runs this fade on unscaled time; isNearDeathStatus is left unchanged.
        deathImage.DOFade(1f, 0.3f).SetUpdate(true);
    }

    void Update()
    {
        if (Singleton<PlayerManager>.Instance.CharacterStats.CurrentHp <= 20)
        {
            if (!isNearDeathStatus)
            {
                isNearDeathStatus = true;
                deathImage.DOFade(1f, 0.8f).SetLoops(-1, LoopType.Yoyo);
            }
        }
        else
        {
            if (isNearDeathStatus)
            {
                isNearDeathStatus = false;
                deathImage.DOKill();
                deathImage.DOFade(0f, 0.5f);
            }
        }
    }
}
