// Stand-in for the phone's SDK plug-in whose Java class the scene's SdkManager is handed at start ("host.AndroidSdk").
// A video ad plays to its end and reports OnRewardADSuccess; a payment reports OnPayFailed, as billing here answers
// unpaid; Exit quits the application. Its banner and interstitial ads show nothing. Answers go by UnitySendMessage
// to the SdkManager object and so arrive on a later frame.
namespace UnityEngine
{
    internal class SdkPlugin : JavaObject
    {
        void PlayVideoAd() { AndroidJavaObject.UnitySendMessage("SdkManager", "OnRewardADSuccess", string.Empty); }

        void Pay(float price) { AndroidJavaObject.UnitySendMessage("SdkManager", "OnPayFailed", string.Empty); }

        void Exit() { Application.Quit(); }
    }
}
