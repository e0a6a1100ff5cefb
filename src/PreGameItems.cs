// A block changed by a pre-game item, shown with a fly effect when the game starts.
public class PreGameItems
{
    public Position pos;
    public PurchasedItem item;
    public string img;
}
