/*
 * Pay score entries of CapsConfig.PayScoresMap: the first three are the score thresholds of
 * LocalUser.GetPayLevel, the rest are player actions that LocalUser.ChangePayScore scores; the value
 * indexes LocalUser.PayScoresCountArray.
 */
public enum PayScores
{
    MiserScore,
    NormalScore,
    PayTrendScore,
    WatchRewardedVideo,
    WatchGiftVideo,
    TryToBuy,
    Buy,
    ClickGiftInStore,
    CloseGiftIn2Sec,
    CloseMallIn2Sec,
    NoHeartQuit,
    Challenger,
    PetUser
}
