/*
 * Plain data describing a suggested friend. HasSendRequest is client-side state, and its
 * [JsonIgnore] makes Newtonsoft serialization skip it.
 */
using Newtonsoft.Json;

public class CloudFriendNomination
{
    public CloudFriendNomination()
    {
    }

    public int AvailabeStage { get; set; }
    public int FriendCount { get; set; }
    public int Repuation { get; set; }
    public string UserId { get; set; }
    public int TotalStar { get; set; }
    public string DisplayName { get; set; }
    public string HeadUrl { get; set; }

    [JsonIgnore]
    public bool HasSendRequest { get; set; }
}
