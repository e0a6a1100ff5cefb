// Stand-in for Unity IAP's SubscriptionManager: reads subscription details from a product's receipt; the unpaid store gives none, so it has nothing to read.
using System;

namespace UnityEngine.Purchasing
{
    public enum Result
    {
        True,
        False,
        Unsupported
    }

    public class SubscriptionManager
    {
        readonly Product m_product;

        public SubscriptionManager(Product product, string introPriceJson)
        {
            m_product = product;
        }

        public SubscriptionInfo getSubscriptionInfo()
        {
            throw new InvalidOperationException("No receipt for " + m_product.definition.id + ": the billing stand-in sells no subscription.");
        }
    }

    // Details of a bought subscription; only a store receipt makes one, and the stand-in store has none.
    public class SubscriptionInfo
    {
        SubscriptionInfo() { }

        public string getProductId() { throw new NotSupportedException(); }
        public DateTime getPurchaseDate() { throw new NotSupportedException(); }
        public DateTime getExpireDate() { throw new NotSupportedException(); }
        public Result isSubscribed() { throw new NotSupportedException(); }
        public Result isExpired() { throw new NotSupportedException(); }
        public Result isCancelled() { throw new NotSupportedException(); }
        public Result isFreeTrial() { throw new NotSupportedException(); }
        public Result isAutoRenewing() { throw new NotSupportedException(); }
        public TimeSpan getRemainingTime() { throw new NotSupportedException(); }
        public Result isIntroductoryPricePeriod() { throw new NotSupportedException(); }
        public string getIntroductoryPrice() { throw new NotSupportedException(); }
        public TimeSpan getIntroductoryPricePeriod() { throw new NotSupportedException(); }
        public long getIntroductoryPricePeriodCycles() { throw new NotSupportedException(); }
    }
}
