// The board that is shown (GameLogic.m_blockArea): its blocks are GameBlocks, reused through the free list.
public class GameBlockArea : GameArea
{
    public GameBlockArea()
    {
        type = BlockAreaType.GameBlock;
        m_blocks = new GameBlock[GameLogic.BlockCountX, GameLogic.BlockCountY];
    }

    public override LogicBlock CreateBlock()
    {
        return new GameBlock(this);
    }

    // Counts each eaten block of a colour once for the achievements, missions and statistics.
    public override void Collect(TBlockColor color, Position collectPos)
    {
        if (color >= TBlockColor.Purple && color <= TBlockColor.NotInUse)
        {
            ArchivementManager.Instance.AddEatBlock(color);
        }
    }

    public override LogicBlock GetFreeCapBlock()
    {
        if (m_capBlockFreeList.Count == 0)
        {
            return CreateBlock();
        }
        LogicBlock block = m_capBlockFreeList.First.Value;
        m_capBlockFreeList.RemoveFirst();
        return block;
    }
}
