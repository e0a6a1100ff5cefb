/*
 * Holds the plugin's iOS and Android version strings, both private.
 */
namespace Adsforce
{
    public class AdsforceConstant
    {
        private static readonly string Version_Of_Ios_In_Plugin = "1108";
        private static readonly string Version_Of_Android_In_Plugin = "1108";
    }
}
