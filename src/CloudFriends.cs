/// <summary>
/// Cloud object tagged Friends; its Friends string is an auto-property, not a keyed slot.
/// </summary>
public class CloudFriends:CloudObject
{
    public CloudFriends()
    {
        this["DataType"] = (int)CloudDataType.Friends;
    }

    public string Friends { get; set; }
}
