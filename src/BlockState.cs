// State of a LogicBlock on the board.
public enum BlockState
{
    Normal,
    Locked,
    Moving,
    MovingEnd,
    Eating,
}
