/*
 * Shows and hides a forge light effect. Show activates the object and spins two rings endlessly in
 * opposite directions on unscaled time. Hide stops those tweens before deactivating the object.
 */
using DG.Tweening;
using UnityEngine;

public class WeaponForgeLight : MonoBehaviour
{
    [SerializeField]
    private GameObject light1;

    [SerializeField]
    private GameObject light2;

    [SerializeField]
    private GameObject light3;

    private void Start()
    {
    }

    void Update()
    {
    }

    public void Show()
    {
        gameObject.SetActive(true);

        // Killing the old tweens first keeps repeated Show calls from stacking a second rotation
        // on each ring.
        light2.transform.DOKill();
        light3.transform.DOKill();

        // 环 2：逆时针
        light2.transform
            .DORotate(new Vector3(0, 0, 360), 20f, RotateMode.FastBeyond360)
            .SetEase(Ease.Linear)
            .SetLoops(-1)
            .SetUpdate(true);

        // 环 3：顺时针
        light3.transform
            .DORotate(new Vector3(0, 0, -360), 15f, RotateMode.FastBeyond360)
            .SetEase(Ease.Linear)
            .SetLoops(-1)
            .SetUpdate(true);
    }

    public void Hide()
    {
        light2.transform.DOKill();
        light3.transform.DOKill();
        gameObject.SetActive(false);
    }
}
