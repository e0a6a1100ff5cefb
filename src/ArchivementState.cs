// Achievement state; saved as a number, and ArchivementManager keeps the larger of saved and current.
public enum ArchivementState
{
    Collecting,
    CanGetReward,
    Finished,
}
