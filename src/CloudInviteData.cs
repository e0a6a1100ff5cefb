    /// <summary>
    /// Invite record in a generic cloud object, tagged with the Invite data type; PlatformUserId
    /// and Platform use the Value1 and Value2 slots.
    /// </summary>
    public class CloudInviteData : CloudObject
    {
        public CloudInviteData()
        {
            this["DataType"] = (int)CloudDataType.Invite;
        }

        public string PlatformUserId
        {
            get { return Get<string>("Value1"); }
            set { this["Value1"] = value; }

        }

        public int Platform
        {
            get { return Get<int>("Value2"); }
            set { this["Value2"] = value; }
        }
    }
