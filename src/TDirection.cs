// Grid directions: the four sides (opposites two apart, see GameLogic.GetOtherDirection) and the four diagonals.
public enum TDirection
{
    EDir_Up,
    EDir_Right,
    EDir_Down,
    EDir_Left,
    EDir_UpRight,
    EDir_DownRight,
    EDir_LeftDown,
    EDir_LeftUp,
    EDir_End,
}
