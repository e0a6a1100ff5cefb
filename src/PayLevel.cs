// Payer segment that LocalUser.GetPayLevel derives from the pay score thresholds.
public enum PayLevel
{
    Miser,
    Normal,
    PayTrender,
    Payer
}
