/*
 * Static entry point over one shared AdsforceCall. initAdsforceSDK runs once; after that, isInited
 * gates the purchase, event and deep-link methods, which only log if called earlier. The
 * configuration setters (Android ID, customer ID, logging, custom events, DNS) skip that gate and
 * create the bridge on demand, so they can run before init.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Adsforce {
	public class AdsforceApi {

		/// <summary>
		/// Set by the first initAdsforceSDK call and never reset.
		/// </summary>
		private static bool isInited = false;
        /// <summary>
        /// Created lazily by instanceOfCall and shared by every method here.
        /// </summary>
        private static AdsforceCall polyCall;

        public static void initAdsforceSDK(string devKey, string publicKey, string trackUrl, string channelId, string iosappid)
        {
            if (!isInited)
            {
                if (null == polyCall)
                {
                    instanceOfCall();
                }
                // iosappid is forwarded as the bridge's fifth argument.
                polyCall.initAdsforceSDK(devKey, publicKey, trackUrl, channelId, iosappid);

                // Set as soon as the call is forwarded, so any later call to this method does
                // nothing.
                isInited = true;
            }
            
        }

        public static bool isTraceSDKInited()
        {
            return isInited;
        }

        public static void getDeepLink(Action<AdsforceDeepLinkBean> callback)
        {
            // When isInited is true, polyCall exists because initAdsforceSDK created it.
            if (isInited)
            {
                polyCall.setDeepLink(callback);
            }
            else
            {
                Debug.Log("Fail to call getDeepLink(), please initialize the Adsforce SDK first!!!");
            }
        }

        /**
         * Call it when an iap is success on iOS, it's for reporting the iap event to Adsforce server
         */
        public static void thirdZFReportWithProductPrice(string price, string currency, string productId, string productType)
        {
            if (isInited)
            {
                polyCall.thirdZFReportWithProductPrice(price, currency, productId, productType);
            }
            else
            {
                Debug.Log("Fail to call thirdZFReportWithProductPrice(), please initialize the Adsforce SDK first!!!");
            }
        }
        /***
         * Used only for iOS, not available for Android platform.
         */
        public static void appStoreWithProductPrice(string productPrice, string productCurrencyCode, string receiptDataString, string pubkey, Dictionary<string, string> map)
        {
            if (!isInited) {
                Debug.Log("Fail to call appStoreWithProductPrice(), please initialize the Adsforce SDK first!!!");
                return;
            }
            
        }

        /**
         * Call it when an iap is success on Android, it's for reporting the iap event to Adsforce server
         */
        public static void googleZFReportWithProductPrice(string price, string currency, string publicKey, string dataSignature, string purchaseData, Dictionary<string, string> map)
        {
            if (isInited)
            {
                polyCall.googleZFReportWithProductPrice(price, currency, publicKey, dataSignature, purchaseData, map);
            }
            else
            {
                Debug.Log("Fail to call googleZFReportWithProductPrice(), please initialize the Adsforce SDK first!!!");
            }
        }

        /***
        * To upload the customer event information.
        * @param key limited to 256 characters,
        * @param value if exceeds 512 characters, it would be cut off from 513 characters
        */
        public static void customerEventWithValue(string key, string value)
        {
            if (isInited)
            {
                polyCall.customerEventWithValue(key, value);
            }
            else
            {
                Debug.Log("Fail to call customerEventWithValue(), please initialize the Adsforce SDK first!!!");
            }
        }
        /***
        * To upload the customer event information.
        * @param key limited to 256 characters,
        * @param map would be checked, if exceeds the limit would just be ignored
        */
        public static void customerEventWithMap(string key, Dictionary<string, string> dic)
        {
            if (isInited)
            {
                polyCall.customerEventWithMap(key, dic);
            }
            else
            {
                Debug.Log("Fail to call customerEventWithMap(), please initialize the Adsforce SDK first!!!");
            }
        }
        /***
        * To upload the customer event information.
        * @param key limited to 256 characters,
        * @param list would be checked, if exceeds 2KB would just be ignored
        */
        public static void customerEventWithList(string key, List<string> list)
        {
            if (isInited)
            {
                polyCall.customerEventWithList(key, list);
            }
            else
            {
                Debug.Log("Fail to call customerEventWithMap(), please initialize the Adsforce SDK first!!!");
            }
        }

        /***
         * Only for android, not available for iOS
         */
        public static void setAndroidId(string androidid)
        {
            // This setter and the ones below it do not need init; each one creates the bridge
            // first if it is missing.
            if (null == polyCall)
            {
                instanceOfCall();
            }
            polyCall.setAndroidId(androidid);
        }

        /**
         * enable automately customer envent log   value: true | false
         */
        public static void enableCustomerEvent(bool enable)
        {
            if (null == polyCall)
            {
                instanceOfCall();
            }
            polyCall.enableCustomerEvent(enable);
        }

        /**
         * enable DNS mode    value: true | false
         */
        public static void enableDnsMode(bool enable)
        {
            if (null == polyCall)
            {
                instanceOfCall();
            }
            polyCall.enableDnsMode(enable);
        }
        /***
         * not available for iOS
         */
        public static void enableLoggerForAndroid(bool enable)
        {
            if (null == polyCall)
            {
                instanceOfCall();
            }
            polyCall.enableLogger(enable);
        }

        public static bool isDnsModeEnableForAndroid()
        {
            if (null == polyCall)
            {
                instanceOfCall();
            }
            // Returns false if the Java class handle has never been created.
            return polyCall.isDnsModeEnable();
        }

        public static void addDnsMappingServers(string domain, List<string> dnsServerList)
        {

            if (null == polyCall)
            {
                instanceOfCall();
            }
            polyCall.addDnsMappingServers(domain, dnsServerList);
        }

        public static void setCustomerId(string customerid)
        {
            if (null == polyCall)
            {
                instanceOfCall();
            }
            polyCall.setCustomerId(customerid);
        }

        /// <summary>
        /// polyCall is assigned only here, and only when it is still null, so there is a single
        /// bridge instance.
        /// </summary>
        private static void instanceOfCall()
        {
            if (null == polyCall)
            {
                polyCall = new AdsforceCall();
            }
        }
    }
}
