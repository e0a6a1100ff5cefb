using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using BestHTTP;

using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

// use the script: `Window > Unity IAP > Receipt Validation Obfuscator`
// then goto: Services->In-App-Purchasing-> Trany Bundle ID Key

public class IAPManager : IStoreListener, PayImplement
{
#if UNITY_ANDROID || UNITY_EDITOR
	public static Action<string, string, string> verifySuccess;
#endif
	private Dictionary<string, string> introductory_info_dict;
	public static Action verifyFailed;
	private IStoreController controller;
	private IExtensionProvider extensions;
	private ConfigurationBuilder builder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance ());
	private string m_subscriptionReceipt;
	private bool m_isRestore = false;

	public IAPManager()
	{
		PaymentManager.GetInstance().PayingMethod = PaymentManager.PurchaseMethod.Unity_IAP;
	}

	// Unity IAP methods - START

	public  void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
        this.controller = controller;
        this.extensions = extensions;

        PaymentManager.GetInstance().InitPaymentSDKResult = true;
        PaymentManager.GetInstance().OnInitSucceed();

        Debug.Log("Init succeed with " + controller.products.all.Length + " products");

		//read subscription info from product.extendedInfo
		introductory_info_dict = extensions.GetExtension<IGooglePlayStoreExtensions> ().GetProductJSONDictionary ();
		foreach (var product in controller.products.all)
		{
			if (product.availableToPurchase){

                Debug.Log(string.Join(" - ",
                    new[]
                    {
                        product.metadata.localizedTitle,
                        product.metadata.localizedDescription,
                        product.metadata.isoCurrencyCode,
                        product.metadata.localizedPrice.ToString(),
                        product.metadata.localizedPriceString,
                        product.transactionID,
                        product.receipt
                    }));

				//process your store logic
				DB.DeleteKey("Subscription_"+product.definition.id);
				DB.DeleteKey("SubscriptionLeftTime_"+product.definition.id);
				if (product.receipt != null && product.definition.type == ProductType.Subscription) {
					if (checkIfProductIsAvailableForSubscriptionManager (product.receipt)) {
						string intro_json = (introductory_info_dict == null || !introductory_info_dict.ContainsKey (product.definition.storeSpecificId)) ? null : introductory_info_dict [product.definition.storeSpecificId];   
						var subscription_manager = new SubscriptionManager (product, intro_json);
						var info = subscription_manager.getSubscriptionInfo ();
						DB.SetInt("Subscription_"+product.definition.id,1);
						DB.SetLong("SubscriptionLeftTime_"+product.definition.id,((int)info.getRemainingTime().TotalSeconds));
						DB.SetInt("SubscriptionFreeTrial_"+product.definition.id,(int)info.isFreeTrial());

						Debug.Log("product id is: " + info.getProductId());
						Debug.Log("purchase date is: " + info.getPurchaseDate());
						Debug.Log("subscription next billing date is: " + info.getExpireDate());
						Debug.Log("is subscribed? " + info.isSubscribed().ToString());
						Debug.Log("is expired? " + info.isExpired().ToString());
						Debug.Log("is cancelled? " + info.isCancelled());
						Debug.Log("product is in free trial peroid? " + info.isFreeTrial());
						Debug.Log("product is auto renewing? " + info.isAutoRenewing());
						Debug.Log("subscription remaining valid time until next billing date is: " + info.getRemainingTime());
						Debug.Log("is this product in introductory price period? " + info.isIntroductoryPricePeriod());
						Debug.Log("the product introductory localized price is: " + info.getIntroductoryPrice());
						Debug.Log("the product introductory price period is: " + info.getIntroductoryPricePeriod());
						Debug.Log("the number of product introductory price period cycles is: " + info.getIntroductoryPricePeriodCycles());
					} else {
						Debug.Log ("This product is not available for SubscriptionManager class, only products that are purchase by 1.19+ SDK can use this class.");
					}
				}
			}
		}
	}

	public void RenewSubscriptions(){
			extensions.GetExtension<IAppleExtensions> ().RefreshAppReceipt (
				receiptData => {
					Console.WriteLine (receiptData);
					var validator = new CrossPlatformValidator(null, AppleTangle.Data(), Application.identifier);
					IPurchaseReceipt[] result;
					result = validator.Validate(receiptData);
					Debug.Log("Receipt is valid. Contents:");
					foreach (IPurchaseReceipt productReceipt in result)
					{
						Debug.Log(productReceipt.productID);
						Debug.Log(productReceipt.purchaseDate);
						Debug.Log(productReceipt.transactionID);
						AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
						if (apple != null)
						{
							Debug.Log(apple.originalTransactionIdentifier);
							Debug.Log(apple.subscriptionExpirationDate);
							Debug.Log(apple.cancellationDate);
							Debug.Log(apple.quantity);
							if (apple.subscriptionExpirationDate.Year > 2016)
							{
								PaymentManager.GetInstance().OnUpdateSubscriptionDate(apple.subscriptionExpirationDate, apple.cancellationDate);
							}

						}


					}

				},
				() => {
				}
			);
	}


	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("Init failed, reason = " + error);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
        bool validPurchase = true; 
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
		try {
            Debug.Log("Receipt start valid" + e.purchasedProduct.receipt);

            var result = validator.Validate(e.purchasedProduct.receipt);

            Debug.Log("Receipt is valid");

            foreach (IPurchaseReceipt productReceipt in result) {
                Debug.Log(productReceipt.productID);
                Debug.Log(productReceipt.purchaseDate);
                Debug.Log(productReceipt.transactionID);

                GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
                #if UNITY_ANDROID || UNITY_EDITOR
                 if( verifySuccess != null){
                        // 验证成功! 
                        verifySuccess(google.productID,google.purchaseToken,"developmentPayInfo");
                 }
                #endif
            }

        }
        catch (IAPSecurityException ex) {
            Debug.Log("Invalid receipt");
            Debug.Log(ex.Message);
            validPurchase = false;
        }

        if (validPurchase == true) {
			Debug.Log ("LandeTro IAP:" + e.purchasedProduct.definition.id + " " + e.purchasedProduct.definition.type);
			if (GameEnviroment.Instance.openServerPurchaseValidate) {
				//You may need to verify the receipt through a server if the app is being played on more than one device. To do so, send the receipt to the app’s server and validate it with the App Store using your shared secret key. You can retrieve your shared secret key in App Store Connect from the app’s In-App Purchases menu.
				//Note: Verifying the receipt through a server is not a substitute for validating it on a device. All apps should also include client-side receipt validation to know whether or not an in-app purchase was successful or if there was a problem.
				UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWaitWithoutPop (30f, "Waitting server validate!", null, null);
				var request = new HTTPRequest (new Uri("http://purchase.validation.example:8080/validate"), HTTPMethods.Post, (req, resp) =>
					{
						//success
						if (resp != null) {
							if (resp.IsSuccess) {
								//send cloud data
								CloudStore.Instance.SavePurchased (1, e.purchasedProduct.receipt);
								if (e.purchasedProduct.definition.id.Contains(".vip")){
									Debug.Log ("LandeTro IAP:Restore = " + m_isRestore);
									string intro_json = (introductory_info_dict == null || !introductory_info_dict.ContainsKey (e.purchasedProduct.definition.storeSpecificId)) ? null : introductory_info_dict [e.purchasedProduct.definition.storeSpecificId];   
									var subscription_manager = new SubscriptionManager (e.purchasedProduct, intro_json);
									var info = subscription_manager.getSubscriptionInfo ();
									DB.SetInt("Subscription_"+e.purchasedProduct.definition.id,1);
									DB.SetLong("SubscriptionLeftTime_"+e.purchasedProduct.definition.id,((int)info.getRemainingTime().TotalSeconds));
									DB.SetInt("SubscriptionFreeTrial_"+e.purchasedProduct.definition.id,(int)info.isFreeTrial());

									if (m_isRestore) {
										Debug.Log ("Restore Subscription:" + e.purchasedProduct.definition.id);
										PaymentManager.GetInstance().OnRestore (e.purchasedProduct.definition.id, e.purchasedProduct.receipt);
										m_isRestore = false;
									} else {
										PaymentManager.GetInstance ().OnPurchased (e.purchasedProduct.definition.id, e.purchasedProduct.receipt);
									}
								}else{
									PaymentManager.GetInstance ().OnPurchased (e.purchasedProduct.definition.id, e.purchasedProduct.receipt);
								}
							} else {
								Debug.LogError (resp.Message);
								PaymentManager.GetInstance().OnPurchaseFailed (e.purchasedProduct.definition.id, string.Empty);
								if( verifyFailed != null)
							        verifyFailed();
							}
						} else {
							Debug.LogError ("Server response is null!");
							PaymentManager.GetInstance().OnPurchaseFailed (e.purchasedProduct.definition.id, string.Empty);
							if( verifyFailed != null)
						        verifyFailed();
							//send cloud data
							CloudStore.Instance.SavePurchased (0, e.purchasedProduct.receipt);
						}
						UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWaitWithoutPop();
					});
				var data = new JObject ();
				data ["storedata"] = e.purchasedProduct.receipt;
				data ["appid"] = CloudInitializing.Instance.AppID;
				string jsonStr = data.ToString ();
				request.RawData = System.Text.Encoding.UTF8.GetBytes (jsonStr);
				request.AddHeader ("Content-Type", "application/json;charset=utf-8");
				HTTPManager.SendRequest (request);
			} else {
				if (e.purchasedProduct.definition.id.Contains(".vip")){
					Debug.Log ("LandeTro IAP:Restore = " + m_isRestore);
							string intro_json = (introductory_info_dict == null || !introductory_info_dict.ContainsKey (e.purchasedProduct.definition.storeSpecificId)) ? null : introductory_info_dict [e.purchasedProduct.definition.storeSpecificId];   
					var subscription_manager = new SubscriptionManager (e.purchasedProduct, intro_json);
							var info = subscription_manager.getSubscriptionInfo ();
					DB.SetInt("Subscription_"+e.purchasedProduct.definition.id,1);
					DB.SetLong("SubscriptionLeftTime_"+e.purchasedProduct.definition.id,((int)info.getRemainingTime().TotalSeconds));
					DB.SetInt("SubscriptionFreeTrial_"+e.purchasedProduct.definition.id,(int)info.isFreeTrial());

					if (m_isRestore) {
						Debug.Log ("Restore Subscription:" + e.purchasedProduct.definition.id);
						PaymentManager.GetInstance().OnRestore (e.purchasedProduct.definition.id, e.purchasedProduct.receipt);
						m_isRestore = false;
					} else {
						PaymentManager.GetInstance ().OnPurchased (e.purchasedProduct.definition.id, e.purchasedProduct.receipt);
					}
				}else{
					PaymentManager.GetInstance ().OnPurchased (e.purchasedProduct.definition.id, e.purchasedProduct.receipt);
				}
			}
		} else {
			PaymentManager.GetInstance().OnPurchaseFailed (e.purchasedProduct.definition.id, string.Empty);
			if( verifyFailed != null)
			    verifyFailed();
		}

		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
	{
		Debug.Log("Purchase failed " + p.ToString());
		if (p == PurchaseFailureReason.UserCancelled)
		{
			PaymentManager.GetInstance().OnPurchaseCanceled();
		}
		else
		{
		    PaymentManager.GetInstance().OnPurchaseFailed(i.definition.id, string.Empty);
            if( verifyFailed != null)
            verifyFailed();
		}
	}

	private bool IsInitialized()
	{
		return controller != null && extensions != null;
	}

	string PayImplement.GetProductPrice (string productID)
	{
		return controller.products.WithID(productID).metadata.localizedPriceString;
	}

	bool PayImplement.IsShowWaitUI ()
	{
		if (Application.platform == RuntimePlatform.Android)
			return false;
		return true;
	}

	void PayImplement.AddProduct(string productID)
	{
		builder.AddProduct (productID, ProductType.Consumable);
	}
	void PayImplement.InitPayment()
	{
		UnityPurchasing.Initialize(this, builder);
	}

	public PayImplementState GetInitState()
	{
		return PayImplementState.InitSuccess;
	}
	void PayImplement.RenewSubscriptions()
	{
		RenewSubscriptions ();
	}

	void PayImplement.Purchase(string productId, PaymentManager.PurchaseMethod payType, string sdkPayType)
	{
		// If Purchasing has been initialized ...
		if (IsInitialized())
		{
			// ... look up the Product reference with the general product identifier and the Purchasing 
			// system's products collection.
			Product product = controller.products.WithID(productId);

			// If the look up found a product for this device's store and that product is ready to be sold ... 
			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'",
					product.definition.id));// ... buy the product. Expect a response either 
				// through ProcessPurchase or OnPurchaseFailed 
				// asynchronously.
			   controller.InitiatePurchase(product,"developmentPayInfo");
			}// Otherwise ...
			else
			{
				// ... report the product look-up failure situation  
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		// Otherwise ...
		else
		{
			// ... report the fact Purchasing has not succeeded initializing yet. Consider 
			// waiting longer or retrying initiailization.
			Debug.Log("BuyProductID FAIL. Not initialized.");
		}
	}

	void PayImplement.RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!IsInitialized())
		{
			// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}
		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer || 
			Application.platform == RuntimePlatform.OSXPlayer)
		{
			// ... begin restoring purchases
			Debug.Log("RestorePurchases started ...");

			// Fetch the Apple store-specific subsystem.
			var apple = extensions.GetExtension<IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) => {
				// The first phase of restoration. If no more responses are received on ProcessPurchase then 
				// no purchases are available to be restored.
				m_isRestore = result;
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}
		// Otherwise ...
		else
		{
			// We are not running on an Apple device. No work is necessary to restore purchases.
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}


	public void AddSubscribe(string productID)
	{
		builder.AddProduct (productID, ProductType.Subscription);
	}

	public bool CheckSubscribe(string productID){
		return DB.GetInt ("Subscription_" + productID, 0) > 0;
	}
	public System.TimeSpan  GetSubcribeLeftTime(string productId){
		return new System.TimeSpan(DB.GetLong("SubscriptionLeftTime_"+productId,0));
	}

	public bool IsFreeTrial(string productId){
		return DB.GetInt("SubscriptionFreeTrial_"+productId,1) == 0;
	}
	/**
	 * Do not use this method to check. To know whether a product is available for SubscriptionManager class to process, check the following conditions in the receipt:
	 *		1. The receipt contains a processable Store property: AppleAppStore or GooglePlay.
	 *		2. The receipt contains a json payload.
	 *		3. (Google Play only) The payload has "developerPayload" property in the json, which can be converted to a json dictionary containing the 2 fields: "is_free_trial" and "has_introductory_price_trial".
	 */
	private bool checkIfProductIsAvailableForSubscriptionManager(string receipt) {
		var receipt_wrapper = (Dictionary<string, object>) MiniJson.JsonDecode(receipt);
		if (!receipt_wrapper.ContainsKey("Store") || !receipt_wrapper.ContainsKey("Payload")) {
			Debug.Log("The product receipt does not contain enough information");
			return false;
		}
		var store = (string)receipt_wrapper["Store"];
		var payload = (string)receipt_wrapper["Payload"];

		if (payload != null) {
			switch(store) {
			case GooglePlay.Name:
				{
					var payload_wrapper = (Dictionary<string, object>) MiniJson.JsonDecode(payload);
					if (!payload_wrapper.ContainsKey("json")) {
						Debug.Log("The product receipt does not contain enough information, the 'json' field is missing");
						return false;
					}
					var original_json_payload_wrapper = (Dictionary<string, object>) MiniJson.JsonDecode((string) payload_wrapper["json"]);
					if (original_json_payload_wrapper == null || !original_json_payload_wrapper.ContainsKey("developerPayload")) {
						Debug.Log("The product receipt does not contain enough information, the 'developerPayload' field is missing");
						return false;
					}
					var developerPayloadString = (string) original_json_payload_wrapper["developerPayload"];
					var developerPayload = (Dictionary<string, object>) MiniJson.JsonDecode(developerPayloadString);
					if (developerPayload == null || !developerPayload.ContainsKey("is_free_trial") || !developerPayload.ContainsKey("has_introductory_price_trial")) {
						Debug.Log("The product receipt does not contain enough information, the product is not purchased using 1.19 or later");
						return false;
					}
					return true;
				}
			case AppleAppStore.Name:
			case AmazonApps.Name:
			case MacAppStore.Name:
				return true;
			default:
				return false;
			}
		} else {
			return false;
		}
	}
}
