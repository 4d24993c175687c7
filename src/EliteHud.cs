/*
 * Keeps an elite enemy's HP bar filled and pinned on screen over the enemy's HpPoint child. Each
 * frame it projects that point through the main camera into the main canvas's local space.
 */
using UnityEngine;
using UnityEngine.UI;

public class EliteHud : MonoBehaviour
{
    [SerializeField] Image imgHp;
    /// <summary>
    /// Starts at -1 so the first frame always refreshes the fill.
    /// </summary>
    float lastHp = -1;

    public EnemyManager enemyTarget;

    void Start()
    {
    }

    void Update()
    {
        if (enemyTarget)
        {
            // The fill is recomputed only when Hp changes; for example, 30 of 120 HP gives 0.25.
            if (lastHp != enemyTarget.EnemyStats.Hp)
            {
                lastHp = enemyTarget.EnemyStats.Hp;
                imgHp.fillAmount = enemyTarget.EnemyStats.Hp / enemyTarget.EnemyStats.MaxHP;
            }

            // The target needs a child named HpPoint, which is looked up again every frame.
            Vector3 anchorPointWorldPos = enemyTarget.transform.Find("HpPoint").position;
            //world space 2 screen space
            Vector3 screenPos = Camera.main.WorldToViewportPoint(anchorPointWorldPos);
            screenPos = Camera.main.ViewportToScreenPoint(screenPos);

            Vector2 slot;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(UISingleton<GameManager>.Instance.mainCanvas.GetComponent<RectTransform>(), screenPos, Camera.main, out slot);
            GetComponent<RectTransform>().anchoredPosition = slot;
        }
    }
}
