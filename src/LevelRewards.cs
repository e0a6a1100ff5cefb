/// <summary>
/// Plain data holder grouping a sprite name, a description and a GameRewards value.
/// </summary>
public class LevelRewards
{
    public string spriteName;
    public string describe;
    public GameRewards rewards;
}
