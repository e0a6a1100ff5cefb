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
