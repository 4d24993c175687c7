/// <summary>
/// Scene identifiers for the village, game and loading scenes, in that order.
/// </summary>
public enum SceneName 
{
    VillageScene,
    GameScene,
    LoadingScene,
}
