// Why a stage was lost (GameLogic.GetFailReason); None while it is not lost.
public enum TGameFailReason
{
    None,
    StepLimit,
    TimeBombIsBombed,
    StepLimitAndTimeBombIsBombed,
    CanNotRestore,
    ScoreNotEnough,
    QuitBySelf,
}
