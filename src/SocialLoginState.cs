/*
 * Progress of a social (Facebook) login, kept by SocialLoginManager.
 */
public enum SocialLoginState
{
    UnLogin,
    LoginingToSDK,
    LoginingToKii,
    Success,
    Failed
}
