/*
 * How a [CloudSyncFlag] field of LocalUser is merged with the cloud copy. UseBetter is the default
 * (first) value, so progress fields without a mode keep the higher of the two.
 */
public enum CloudSyncMode
{
    UseBetter,
    UseLower,
    UseClient,
    UseServer,
    Mix,
    Customer
}
