/*
 * Operation a CloudBucket builds its URL for.
 */
public enum BucketOpt
{
    Query,
    Delete
}
