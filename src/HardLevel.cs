// Player difficulty band that LocalUser.GetHardLevel derives from HardScore.
public enum HardLevel
{
    Easy,
    Normal,
    Hard,
    Master,
}
