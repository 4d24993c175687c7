/// <summary>
/// Navigation layout choices: automatic, vertical, horizontal or grid, Auto by default.
/// </summary>
public enum NavLayout
{
    Auto,
    Vertical,
    Horizontal,
    Grid
}
