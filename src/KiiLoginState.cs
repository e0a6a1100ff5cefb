/*
 * State of the login to the game's cloud server, reported by CloudLoginManager.
 */
public enum KiiLoginState
{
    LoginFailed,
    Logining,
    LoginSuccess,
    OffLine
}
