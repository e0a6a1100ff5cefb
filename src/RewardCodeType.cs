/*
 * Kind of a reward code (CloudReward.CodeType).
 */
public enum RewardCodeType
{
}
