// Outcome of an ad rule's ConditionMatch: Success, or the first condition that failed.
public enum AdsRuleState
{
    Success,
    NotOpen,
    NotArrivedStage,
    SpaceError,
    LimitPopCount
}
