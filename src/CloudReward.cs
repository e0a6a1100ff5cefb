/*
 * Data holder for a reward code: its kind, what it gives, two values, an active period and the
 * user ids it applies to.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class CloudReward
{
    public CloudReward()
    {
        // A new instance always starts with an empty user list, never a null one.
        UserIds = new List<string>();
    }
    public string RewardCode { get; set; }
    public string Name { get; set; }
    public RewardCodeType CodeType { get; set; }
    public RewardCodeGives RewardType { get; set; }
    public string Value1 { get; set; }
    public string Value2 { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public List<string> UserIds { get; set; }
}
