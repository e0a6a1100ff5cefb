/// <summary>
/// Plain record pairing a map index and stage with their unlock values.
/// </summary>
public class BlockerData
{
	public int MapIndex;

	public int Stage;

	public int UnLockUser;

	public int UnLockStar;
}
