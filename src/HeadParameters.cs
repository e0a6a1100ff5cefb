/*
 * The values a request header is written from: app id and key, server URL, access token and kind
 * of server.
 */
public class HeadParameters
{
    public string AppId { get; set; }
    public string Appkey { get; set; }
    public string Url { get; set; }
    public string Token { get; set; }
    public CloudServerType ServerType { get; set; }
}
