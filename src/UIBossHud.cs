/*
 * Shows a boss health bar. Start loops a fade on the tag and reads the maximum HP from the config
 * component that matches boss id 1000 or 1001. Update acts only when HP changes: it sets the main
 * fill at once, eases the trailing fill to it over 0.5 s, and moves the tag along 190 units, so
 * half HP puts the tag at x 95.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIBossHud : MonoBehaviour
{
    [SerializeField]
    private Image imgHp;
    [SerializeField]
    private Image imgHpEx;
    [SerializeField]
    private Image imgTag;
    public EnemyManager bossManager;
    private float lastCurrentHp = -1f;
    private float maxHp;

    private void Start()
    {
        DOTween.Sequence().Append(imgTag.DOFade(0f, 0.6f)).Append(imgTag.DOFade(1f, 0.6f))
            .SetLoops(-1, LoopType.Yoyo);
        if (bossManager.EnemyStats.Id == 1000)
        {
            maxHp = bossManager.GetComponent<EnemyBoss1000Config>().GetMaxHp();
        }
        else if (bossManager.EnemyStats.Id == 1001)
        {
            maxHp = bossManager.GetComponent<EnemyBoss1001Config>().GetMaxHp();
        }
    }

    private void Update()
    {
        if (!bossManager)
        {
            return;
        }
        EnemyStats enemyStats = bossManager.EnemyStats;
        if (lastCurrentHp != enemyStats.Hp)
        {
            imgHp.fillAmount = enemyStats.Hp / maxHp;
            imgHpEx.DOKill();
            imgHpEx.DOFillAmount(imgHp.fillAmount, 0.5f);
            lastCurrentHp = enemyStats.Hp;
            Vector2 anchoredPosition = imgTag.GetComponent<RectTransform>().anchoredPosition;
            anchoredPosition.x = imgHp.fillAmount * 190f;
            imgTag.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
        }
    }
}
