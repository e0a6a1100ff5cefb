// The ad operations the game asks of its ad adapter (GlobalVars.Ads); AdsAdapter implements them.
using System;

public interface IAdsAdapter
{
    bool CanPlayVideo(string id = "");
    void ShowVideo(Action callBack, string id = "");
    bool IsInsertADReady(string id = "");
    bool ShowInsertAD(bool withInterval = true, string id = "");
    void ShowBanner(string bannerId = "");
    void HideBanner();
    bool IsGiftAdAvailable(string id = "");
    void ShowGiftAd(Action callBack, string id = "");
    T GetAdData<T>(string id, T defaultValue, string datakey = "");
}
