// Named pay indexes of PaymentManager's items (Initor gives every skin's remove-ads product index 24).
public enum PayIndex
{
    RemoveAds = 24
}
