/// <summary>
/// Data holder for a rollback from one version number to another.
/// </summary>
public class CloudRollBack
{
    public CloudRollBack()
    {
    }

    public int FromVersion { get; set; }
    public int ToVersion { get; set; }
    public bool IsOpen { get; set; }
    public string DebugAccounts { get; set; }
    public string Reason { get; set; }
}
