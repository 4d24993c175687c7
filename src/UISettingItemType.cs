/// <summary>
/// Setting row control kinds: toggle, slider or dropdown, Toggle by default.
/// </summary>
public enum UISettingItemType
{
    Toggle,
    Slider,
    Dropdown,
}
