// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK.GameAnalytics): business events go nowhere.
namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType) { }

        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature) { }
    }
}
