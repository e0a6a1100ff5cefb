/*
 * Kind of cloud backend that CloudInitializing talks to; the user id and number id fields and the
 * update form differ between the two.
 */
public enum CloudServerType
{
    Kii,
    LandeTro
}
