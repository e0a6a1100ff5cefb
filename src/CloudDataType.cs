/*
 * DataType tag of the records a player keeps in the cloud (backups, friends, invites).
 */
public enum CloudDataType
{
    Bank = 1,
    Friend,
    Friends,
    Invite
}
