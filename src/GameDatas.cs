// Channel and version data that SdkManager receives from the Android side at start.
public static class GameDatas
{
    public static string ChannelStr;
    public static string ChannelId;
    public static string version;
    public static string UseAd;
}
