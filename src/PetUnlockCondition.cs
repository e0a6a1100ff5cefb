/// <summary>
/// Pairs a pet unlock condition kind with its single integer parameter.
/// </summary>
public class PetUnlock
{
	public enum PetUnlockCondition
	{
		Gold,
		PetPoint,
		ChallengeRank,
		Egg
	}

	public PetUnlockCondition condition;

	public int param;
}
