/// <summary>
/// Builds the SDK and ads rule objects for an ad platform. Only when openRule is true and the
/// platform is upltv are the Upltv subclasses built; every other combination builds the base
/// SDKRule or AdsRule. Each result comes back from its Init call, and adid is passed on only to ads
/// rules.
/// </summary>
public class RuleFactory
{
    public static SDKRule CreateSDKRule(TelviDor.AdPlatform sdk,string adid="",bool openRule = false)
    {
        if (openRule)
        {
            if (sdk == TelviDor.AdPlatform.upltv)
            {
                return new UpltvSDKRule().Init(sdk);
            }
            else
            {
                return new SDKRule().Init(sdk);
            }
        }
        else
        {
            return new SDKRule().Init(sdk);
        }
        
    }

    public static AdsRule CreateADSRule(SDKRule sdkRule,TelviDor.AdPlatform sdk, TelviDor.AdType adtype, string adid="",bool openRule=false)
    {
        if (openRule)
        {
            if (sdk == TelviDor.AdPlatform.upltv)
            {
                return new UpltvAdsRule().Init(sdkRule, sdk, adtype, adid);
            }
            else
            {
                return new AdsRule().Init(sdkRule, sdk, adtype, adid);
            }
        }
        else
        {
            
            return new AdsRule().Init(sdkRule, sdk, adtype, adid);
        }
        

    }
}
