/*
 * DataType tag of the records a player shares with others (public data, used reward codes).
 */
public enum UserDataType
{
    SpeechData = 1,
    UserUseCode
}
