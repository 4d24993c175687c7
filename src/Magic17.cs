/*
 * On activation, spawns a 2 s Magic17_0 effect on the player. Its Tick child spins for 1 s, then
 * the spin hides and a particle burst plays. At that moment every enemy in a screen-sized
 * rectangle around the player receives the Ice buff for durationTimer. If item 66 is owned, a
 * coroutine also drops hailstones at random points around the player for durationTimer. Each
 * hailstone falls, is returned to the pool and leaves a damaging burst, while a marker shows its
 * landing point. A single coroutine handle keeps at most one storm running.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

#region 雪冻大地

public class Magic17 : BaseMagic
{
    [SerializeField] private Sprite defaultSprite;
    Coroutine _iceStormCoroutine;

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
        var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic17_0, 2f);
        effect.transform.parent = Singleton<PlayerManager>.Instance.transform;
        effect.transform.localScale = Vector3.one;
        effect.transform.localPosition = Singleton<PlayerManager>.Instance.center.localPosition;
        var tick = effect.transform.Find("Effect/Tick");
        tick.parent.gameObject.SetActive(true);
        var ps = effect.transform.Find("Ps").GetComponent<ParticleSystem>();
        // The particles stay hidden until the spin completes.
        ps.gameObject.SetActive(false);
        // Rotating by 1080° adds three full turns over one second.
        tick.DORotate(new Vector3(0f, 0f, 1080f), 1f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).OnComplete(() =>
        {
            tick.parent.gameObject.SetActive(false);
            ps.gameObject.SetActive(true);
            // Calling Stop before Play restarts the particle system from the beginning.
            ps.Stop();
            ps.Play();
            var enmey = EnemyFinder.GetRectRangeEnemy(Singleton<PlayerManager>.Instance.center.position, new Vector2(AppData.GetScreenWidth(), AppData.GetScreenHeight()));
            foreach (var enemy in enmey)
            {
                enemy.enemyManager.buffManager.AddBuff(BuffType.Ice, durationTimer);
            }
        });
        if (AppData.HasItemById(66))
        {
            // A new activation stops the previous storm instead of running two at once.
            if (_iceStormCoroutine != null) StopCoroutine(_iceStormCoroutine);
            _iceStormCoroutine = StartCoroutine(IceStormRoutine(durationTimer));
        }
    }
    IEnumerator IceStormRoutine(float duration)
    {
        float elapsed = 0f;
        float dropInterval = 0.2f; // 每隔 0.2秒丢一颗冰雹

        // The first hailstone drops immediately. Elapsed then advances by the nominal 0.2 s per
        // drop, so about duration/0.2 hailstones fall.
        while (elapsed < duration)
        {
            SpawnHailstone();
            yield return new WaitForSeconds(dropInterval);
            elapsed += dropInterval;
        }

        // Clearing the handle marks that no storm is running.
        _iceStormCoroutine = null;
    }

    void SpawnHailstone()
    {
        float screenWidth = AppData.GetScreenWidth() / 2;
        float screenHeight = AppData.GetScreenHeight() / 2;
        // The landing point is uniform within a screen-sized rectangle centered on the player.
        Vector3 randomPos = Singleton<PlayerManager>.Instance.center.position + new Vector3(Random.Range(-screenWidth, screenWidth), Random.Range(-screenHeight, screenHeight), 0);
        float fallDistance = screenHeight * 2f;
        // A lifetime of 0 is paired with the explicit ReturnToPool in OnComplete below.
        var hail = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic17_3, 0f);
        hail.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        // The hailstone starts one full screen height above its landing point.
        hail.transform.position = randomPos + new Vector3(0f, fallDistance);
        float duration = Random.Range(0.6f, 1f);

        hail.transform.DOMoveY(randomPos.y, duration).SetEase(Ease.InQuad).OnComplete(() =>
        {
            UISingleton<EffectPool>.Instance.ReturnToPool(hail, EffectType.Magic17_3);
            var boom = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic17_2, 0.33f);
            boom.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            boom.transform.transform.position = randomPos;
            boom.GetOrAddComponent<MagicHurtCollision>().baseMagic = this;
        });
        // The marker lasts for the fall time plus the burst's 0.33 s lifetime.
        var hailcd = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic17_4, duration + 0.33f);
        hailcd.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        hailcd.transform.transform.position = randomPos;
    }

    public override void OnEndMagic()
    {
        base.OnEndMagic();
    }
}

#endregion
