/// <summary>
/// Data holder for version information: the lowest and latest version numbers, update text,
/// download URL, channel, and integer Ban and ForceUpdate values, with no logic of its own.
/// </summary>
public class GameVersion
{
    public int LowVersion
    {
        get;
        set;
    }

    public int LatestVersion
    {
        get;
        set;
    }

    public string UpdateContent
    {
        get;
        set;
    }

    public string DownLoadUrl
    {
        get;
        set;
    }

    public string VersionChannel
    {
        get;
        set;
    }

    public int Ban
    {
        get;
        set;
    }

    public int ForceUpdate
    {
        get;
        set;
    }
}
