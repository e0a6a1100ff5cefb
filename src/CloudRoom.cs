/*
 * Data holder for a challenge room: counts, area, state, challenge day and top-three entries.
 */
using System.Collections.Generic;

public class CloudRoom
{
    public CloudRoom()
    {

    }
    public int RoomId { get; set; }
    public int EmptyPosition { get; set; }
    public int UserCount { get; set; }
    public int ChallengeUserCount { get; set; }
    public int Area { get; set; }
    public int State { get; set; }
    public string ChallengeDay { get; set; }
    /// <summary>
    /// The top three are kept both as a string and as a CloudChallenge list; nothing here keeps the
    /// two in step.
    /// </summary>
    public string Top3User { get; set; }
    public List<CloudChallenge> Top3 { get; set; }
    public string Area1 { get; set; }

    public string RoomName { get; set; }
}
