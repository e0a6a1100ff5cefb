/// <summary>
/// Plain data holder with three public integer fields and no behavior.
/// </summary>
public class AreaGenConfig
{
    public int elementType;
    public int actionType;
    public int range;
}
