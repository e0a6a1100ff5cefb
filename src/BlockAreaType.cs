// Kind of GameArea: the visible board (GameBlock) or a logic-only copy (AI).
public enum BlockAreaType
{
    EType_Normal,
    GameBlock,
}
