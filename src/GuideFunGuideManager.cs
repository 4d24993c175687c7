/*
 * Drives feature tutorials from the guide flowchart. It can freeze the hero, the camera, hotkeys
 * and the property, talent, tailor and forge panels with their bag grids. It can run named blocks
 * on the guide flowchart, open a panel and resume play, and play inspector-assigned tutorial
 * animations chosen by number. EndBlock reverses each setting StartBlock makes, but writes fixed
 * enabled values rather than restoring earlier ones. The only state held here is the serialized
 * animator references.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// 指引的详细配置管理类，所有具体指引的逻辑都在这里处理
/// </summary>
public class GuideFunGuideManager : UISingleton<GuideFunGuideManager>
{
    /// <summary>
    /// animation1 and animation2 share the GuideAnimator1 type and are played by ShowAnimation
    /// indices 1 and 2.
    /// </summary>
    [Header("动画1")]
    [SerializeField]
    private GuideAnimator1 animation1;
    /// <summary>
    /// Without its own Header attribute, this field is listed under the previous heading in the
    /// inspector.
    /// </summary>
    [SerializeField]
    private GuideAnimator1 animation2;

    [Header("五个货币旋转动画")]
    [SerializeField]
    private GuideAnimator3 animation3;

    [Header("发放两个背包碎片")]
    [SerializeField]
    private GuideAnimator4 animation4;

    [Header("按钮解锁和武器放入")]
    [SerializeField]
    private GuideAnimator5 animation5;

    /// <summary>
    /// Reuses animation5's heading. ShowAnimation runs the same three steps on it for indices 8 to
    /// 10 that it runs on animation5 for indices 5 to 7.
    /// </summary>
    [Header("按钮解锁和武器放入")]
    [SerializeField]
    private GuideAnimator6 animation6;

    #region  功能引导
    /// <summary>
    /// 开始遮挡 + 禁止移动 + 禁止UI界面交互
    /// </summary>
    public void StartBlock(){
        // Stopping hero movement, camera follow and hotkeys together keeps the scene still while a
        // guide step is shown.
        Singleton<PlayerManager>.Instance.StopHeroMove();
        CameraManager.instance.IsStopFollow = true;
        UISingleton<UIManager>.Instance.disableKeydown = true;

        // interactable false disables the panel's controls, and blocksRaycasts false lets clicks
        // pass through it. Each panel must have a CanvasGroup, or GetComponent returns null and
        // the assignment throws, skipping every later line.
        UISingleton<UIProperty>.Instance.GetComponent<CanvasGroup>().interactable = false;
        UISingleton<UITalent>.Instance.GetComponent<CanvasGroup>().blocksRaycasts = false;
        UISingleton<UITalent>.Instance.GetComponent<CanvasGroup>().interactable = false;
        UISingleton<UIProperty>.Instance.GetComponent<CanvasGroup>().blocksRaycasts = false;
        UISingleton<UITailor>.Instance.GetComponent<CanvasGroup>().interactable = false;
        UISingleton<UITailor>.Instance.GetComponent<CanvasGroup>().blocksRaycasts = false;
        UISingleton<UIForge>.Instance.GetComponent<CanvasGroup>().interactable = false;
        UISingleton<UIForge>.Instance.GetComponent<CanvasGroup>().blocksRaycasts = false;

        // The bag grids carry their own CanvasGroups, so they are blocked separately from the
        // panels that contain them.
        PlayerBagGrid.Instance.GetComponent<CanvasGroup>().interactable = false;
        PlayerBagGrid.Instance.GetComponent<CanvasGroup>().blocksRaycasts = false;
        StorageBagGrid.Instance.GetComponent<CanvasGroup>().interactable = false;
        StorageBagGrid.Instance.GetComponent<CanvasGroup>().blocksRaycasts = false;
        TailorBagGrid.Instance.GetComponent<CanvasGroup>().interactable = false;
        TailorBagGrid.Instance.GetComponent<CanvasGroup>().blocksRaycasts = false;
        ForgeSmeltBagGrid.Instance.GetComponent<CanvasGroup>().interactable = false;
        ForgeSmeltBagGrid.Instance.GetComponent<CanvasGroup>().blocksRaycasts = false;
        ForgeReforgeBagGrid.Instance.GetComponent<CanvasGroup>().interactable = false;
        ForgeReforgeBagGrid.Instance.GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    /// <summary>
    /// 结束遮挡 + 解除UI可交互
    /// </summary>
    public void EndBlock(){
        // Re-enables movement, camera follow and hotkeys in the same order StartBlock disabled
        // them.
        Singleton<PlayerManager>.Instance.ResumHeroMove();
        CameraManager.instance.IsStopFollow = false;
        UISingleton<UIManager>.Instance.disableKeydown = false;

        // Always writes true, so a panel that was disabled before StartBlock ends up enabled after
        // this call.
        UISingleton<UIProperty>.Instance.GetComponent<CanvasGroup>().interactable = true;
        UISingleton<UITalent>.Instance.GetComponent<CanvasGroup>().blocksRaycasts = true;
        UISingleton<UITalent>.Instance.GetComponent<CanvasGroup>().interactable = true;
        UISingleton<UIProperty>.Instance.GetComponent<CanvasGroup>().blocksRaycasts = true;
        UISingleton<UITailor>.Instance.GetComponent<CanvasGroup>().interactable = true;
        UISingleton<UITailor>.Instance.GetComponent<CanvasGroup>().blocksRaycasts = true;
        UISingleton<UIForge>.Instance.GetComponent<CanvasGroup>().interactable = true;
        UISingleton<UIForge>.Instance.GetComponent<CanvasGroup>().blocksRaycasts = true;

        PlayerBagGrid.Instance.GetComponent<CanvasGroup>().interactable = true;
        PlayerBagGrid.Instance.GetComponent<CanvasGroup>().blocksRaycasts = true;
        StorageBagGrid.Instance.GetComponent<CanvasGroup>().interactable = true;
        StorageBagGrid.Instance.GetComponent<CanvasGroup>().blocksRaycasts = true;
        TailorBagGrid.Instance.GetComponent<CanvasGroup>().interactable = true;
        TailorBagGrid.Instance.GetComponent<CanvasGroup>().blocksRaycasts = true;
        ForgeSmeltBagGrid.Instance.GetComponent<CanvasGroup>().interactable = true;
        ForgeSmeltBagGrid.Instance.GetComponent<CanvasGroup>().blocksRaycasts = true;
        ForgeReforgeBagGrid.Instance.GetComponent<CanvasGroup>().interactable = true;
        ForgeReforgeBagGrid.Instance.GetComponent<CanvasGroup>().blocksRaycasts = true;
    }


    /// <summary>
    /// 恢复游戏运行
    /// </summary>
    public void ResumGame()
    {
        // Delegates to UIManager.ResumeGame with no other work.
        UISingleton<UIManager>.Instance.ResumeGame();
    }

    /// <summary>
    /// 播放指定引导
    /// </summary>
    public void ShowCharacterAdv()
    {
        // The string must exactly match a block name in the flowchart returned by GetFlowchart.
        // Each Show method differs only in this name.
        UISingleton<GuideManager>.Instance.GetFlowchart().ExecuteBlock("CharacterAdv");
    }

    /// <summary>
    /// 播放指定引导
    /// </summary>
    public void ShowTalent()
    {
        UISingleton<GuideManager>.Instance.GetFlowchart().ExecuteBlock("Talent");
    }

    /// <summary>
    /// 播放指定引导
    /// </summary>
    public void ShowTail()
    {
        UISingleton<GuideManager>.Instance.GetFlowchart().ExecuteBlock("Tail");
    }

    /// <summary>
    /// 播放指定引导
    /// </summary>
    public void ShowForgeSmelt()
    {
        UISingleton<GuideManager>.Instance.GetFlowchart().ExecuteBlock("ForgeSmelt");
        // Only this guide logs when it starts, which makes it easy to spot in the console.
        Debug.Log("ShowForgeSmelt");
    }

    /// <summary>
    /// 播放指定引导
    /// </summary>
    public void ShowForgeReforge()
    {
        UISingleton<GuideManager>.Instance.GetFlowchart().ExecuteBlock("ForgeReforge");
    }

    /// <summary>
    /// 打开人物属性界面
    /// </summary>
    public void OpenCharacterAdv()
    {
        // Each Open method first opens the panel through UIManager and then calls ResumeGame, in
        // this same order.
        UISingleton<UIManager>.Instance.OpenUI(UISingleton<UIProperty>.Instance.gameObject);
        UISingleton<UIManager>.Instance.ResumeGame();
    }

    /// <summary>
    /// Talent counterpart of OpenCharacterAdv, with the same open-then-resume order.
    /// </summary>
    public void OpenTalent()
    {
        UISingleton<UIManager>.Instance.OpenUI(UISingleton<UITalent>.Instance.gameObject);
        UISingleton<UIManager>.Instance.ResumeGame();
    }

    /// <summary>
    /// Opens the tailor panel.
    /// </summary>
    public void OpenTair()
    {
        UISingleton<UIManager>.Instance.OpenUI(UISingleton<UITailor>.Instance.gameObject);
        UISingleton<UIManager>.Instance.ResumeGame();
    }

    /// <summary>
    /// Opens the forge panel.
    /// </summary>
    public void OpenForge()
    {
        UISingleton<UIManager>.Instance.OpenUI(UISingleton<UIForge>.Instance.gameObject);
        UISingleton<UIManager>.Instance.ResumeGame();
    }

    /// <summary>
    /// 关闭UI
    /// </summary>
    public void CloseUI()
    {
        // Closes only the topmost UI, so calling it once per opened panel unwinds them in reverse
        // order.
        UISingleton<UIManager>.Instance.CloseTopUI();
    }

    /// <summary>
    /// 播放动画
    /// </summary>
    public void ShowAnimation(int index){
        // Indices 5 to 10 call Show before the step method, so the animator is shown before its
        // step plays. For example, 9 runs animation6.Show and then PlaceWeaponAtSmelt. Values
        // outside 1 to 10 match no branch and do nothing.
        if (index == 1){
            this.animation1.Show();
        }else if (index == 2){
            this.animation2.Show();
        }else if (index == 3){
            this.animation3.Show();
        }else if (index == 4){
            this.animation4.Show();
        }else if (index == 5){
            this.animation5.Show();
            this.animation5.PlayButtonAnimation();
        }else if (index == 6){
            this.animation5.Show();
            this.animation5.PlaceWeaponAtSmelt();
        }else if (index == 7){
            this.animation5.Show();
            this.animation5.FreeMoney();
        }else if (index == 8){
            this.animation6.Show();
            this.animation6.PlayButtonAnimation();
        }else if (index == 9){
            this.animation6.Show();
            this.animation6.PlaceWeaponAtSmelt();
        }else if (index == 10){
            this.animation6.Show();
            this.animation6.FreeMoney();
        }
    }
    #endregion
}
