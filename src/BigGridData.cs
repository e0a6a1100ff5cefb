/// <summary>
/// Plain record for a grid item covering PositionArray, with its sprite and generation settings.
/// </summary>
public class BigGridData
{
	public Position[] PositionArray;

	public int ID;

	public int Strenth;

	public string SpriteName;

	public Position SpriteSize;

	public Position SpriteOffset;

	public int GenObj;

	public int GenType;

	public string EditImg;
}
