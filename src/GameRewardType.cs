// Kind of one reward entry: coins, an item, pet points, or a whole gift bag (Value = GiftBag.Id).
public enum GameRewardType
{
    Gold,
    Item,
    PetPoint,
    Gift,
}
