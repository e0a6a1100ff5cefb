/*
 * A payment backend as PaymentManager drives it: products and subscriptions are added before
 * InitPayment, then Purchase/RestorePurchases report back through PaymentManager's On* callbacks.
 */
public interface PayImplement
{
    void InitPayment();
    PayImplementState GetInitState();
    void AddProduct(string productID);
    void AddSubscribe(string productID);
    string GetProductPrice(string productID);
    bool IsShowWaitUI();
    void Purchase(string productId, PaymentManager.PurchaseMethod payType, string sdkPayType = null);
    void RestorePurchases();
    void RenewSubscriptions();
    bool CheckSubscribe(string productID);
    bool IsFreeTrial(string productId);
}
