/// <summary>
/// Holds one pet's level, data, collect power and item-waiting flag.
/// </summary>
public class PetObj
{
	public int level;
	public PetData petData;
	public int collectPower;
	public bool waitingToUseItem;
}
