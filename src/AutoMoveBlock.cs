// A block carried by a conveyor from one cell to the next (bGap: the cells are not neighbours).
public class AutoMoveBlock
{
    public Position from;
    public Position to;
    public LogicBlock block;
    public bool bGap;
}
