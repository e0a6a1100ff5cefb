/*
 * Kind of cloud account: a device account without a chosen name, or one with a name or a social
 * login.
 */
public enum KiiUserType
{
    Guest,
    Registered
}
