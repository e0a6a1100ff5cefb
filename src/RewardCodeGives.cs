/*
 * What a reward code gives (CloudReward.RewardType).
 */
public enum RewardCodeGives
{
}
