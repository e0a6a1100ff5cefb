/// <summary>
/// Describes a purchasable gift bag and decides whether it can be offered. Availability combines
/// the IsOpen flag, a purchase limit checked against the player's per-id purchase counts, and the
/// presence of a payment item with sub-items at PayIndex. IsGiftBagAvailable looks a bag up by Id
/// among the configured bags.
/// </summary>
public class GiftBag
{
    public int Id;

    public float PayPrice;

    public string Name;

    public int type;

    public int BuyCount;

    public string ImgBg;

    public int Order;

    public int PayType;

    public float Price; 

    public GameRewards Rewards;

    public int PayIndex;

    public bool IsOpen; // 是否开启

    public float[] Discount;


    public bool ShowInStore { get; set; }



    /// <summary>
    /// An Id outside the player's purchase array counts as 0 purchases instead of failing.
    /// </summary>
    public int GetHasBuyCount()
    {
        if (Id < 0 || Id >= LocalUser.Current.HasBuyGiftBags.Length)
        {
            return 0;
        }

        return LocalUser.Current.HasBuyGiftBags[Id];
    }

    /// <summary>
    /// A BuyCount of -1 means no limit. For example, with BuyCount 2 and 2 purchases made, the bag
    /// is no longer available.
    /// </summary>
    public bool IsAvailable()
    {
        bool result = false;
        if (IsOpen)
        {
            if (BuyCount == -1 || GetHasBuyCount() < BuyCount)
            {
                var tmp = PaymentManager.GetInstance().GetPaymentItemByIndex(PayIndex);
                if (tmp != null && tmp.SubItems.Count > 0)
                {
                    result = true;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns false when no configured bag has the id.
    /// </summary>
    public static bool IsGiftBagAvailable(int id)
    {
        for (int i = 0; i < CapsConfig.GiftBags.Count; i++)
        {
            GiftBag giftbag = CapsConfig.GiftBags[i];
            if (giftbag.Id == id)
            {
                return giftbag.IsAvailable();
            }
        }
        return false;
    }
}
