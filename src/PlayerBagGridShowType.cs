/// <summary>
/// Contexts in which the player bag grid is shown, with Bag as default.
/// </summary>
public enum PlayerBagGridShowType
{
    Bag,
    Forge,
    Shop,
    GameOver,
    MineCart,
    Convert
}
