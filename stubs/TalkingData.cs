// Stand-in for the TalkingData Game Analytics SDK (TDGA* classes): records nothing and sends nothing; an account object keeps what is set on it.
public enum AccountType
{
    ANONYMOUS,
    REGISTERED
}

public class TDGAAccount
{
    public string AccountName { get; private set; }
    public AccountType Type { get; private set; }
    public int Level { get; private set; }

    public void SetAccountName(string accountName) { AccountName = accountName; }
    public void SetAccountType(AccountType type) { Type = type; }
    public void SetLevel(int level) { Level = level; }
}

public static class TDGAItem
{
    public static void OnPurchase(string item, int itemNumber, double priceInVirtualCurrency) { }
    public static void OnUse(string item, int itemNumber) { }
}

public static class TDGAMission
{
    public static void OnBegin(string missionId) { }
    public static void OnCompleted(string missionId) { }
    public static void OnFailed(string missionId, string cause) { }
}

public static class TDGAVirtualCurrency
{
    public static void OnChargeRequest(string orderId, string iapId, double currencyAmount, string currencyType, double virtualCurrencyAmount, string paymentType) { }
    public static void OnChargeSuccess(string orderId) { }
    public static void OnReward(double virtualCurrencyAmount, string reason) { }
}
