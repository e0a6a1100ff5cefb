// Achievement ids (column 1 of the Archivement table) that the code names; the others are used as
// numbers by ArchivementManager.RefreshArchivement.
public enum ArchivementIDEnum
{
    StartChallengeCount = 13,
    PassChallengeCount = 14,
    SentimentCount = 15,
    PetTotalLevelUp = 16,
}
