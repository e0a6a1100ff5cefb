// Achievement category (column 6 of the Archivement table).
public enum ArchivementType
{
    Normal,
    Special,
}
