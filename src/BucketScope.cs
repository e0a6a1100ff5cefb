/*
 * Owner of a cloud bucket: the whole app, the signed-in user, or a group.
 */
public enum BucketScope
{
    Application,
    User,
    Group
}
