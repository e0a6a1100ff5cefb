// Distribution channel of the build: GameEnviroment.EditorChannel, an Inspector setting.
public enum Channel
{
    GooglePlay,
    IOS,
    oppo_India,
}
