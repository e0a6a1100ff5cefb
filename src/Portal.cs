// A link between two cells: a portal (flag <= 1: blocks falling into "to" come out of "from")
// or a conveyor step (flag > 1: each step moves the block at "from" to "to").
public class Portal
{
    public Position from = Position.UnAvailablePos;
    public Position to = Position.UnAvailablePos;
    public int flag;
    public bool bProcessed;
    public bool bStoped;
}
