// Priority of PaymentManager's payment channel.
public enum PayPriority
{
    Normal
}
