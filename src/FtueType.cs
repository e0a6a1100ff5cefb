// Where a tutorial runs; the number is part of the Ftue config keys ("stage_type") and of "FtueType_n".
public enum FtueType
{
    Map,
    Game,
}
