/*
 * How a friend came into the friend list (CloudFriendData.EnterMode).
 */
public enum KiiFriendEnterMode
{
}
