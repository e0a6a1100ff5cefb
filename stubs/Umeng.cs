// Stand-in for the Umeng analytics SDK (Umeng.Analytics): starting it only keeps the app key and channel.
namespace Umeng
{
    public static class Analytics
    {
        public static string AppKey { get; private set; }
        public static string ChannelId { get; private set; }

        public static void StartWithAppKeyAndChannelId(string appKey, string channelId)
        {
            AppKey = appKey;
            ChannelId = channelId;
        }
    }
}
