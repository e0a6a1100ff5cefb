// Grid directions: the four sides, opposites two apart (GameLogic.GetOtherDirection), so that EDir_Up..EDir_Left
// covers each axis once (GameArea.CheckEatLine, IsHaveLine); then the four diagonals.
public enum TDirection
{
    EDir_Up,
    EDir_Left,
    EDir_Down,
    EDir_Right,
    EDir_UpRight,
    EDir_DownRight,
    EDir_LeftDown,
    EDir_LeftUp,
    EDir_End,
}
