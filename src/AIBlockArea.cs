// A logic-only copy of the board (GameLogic.m_aiBlockArea) on which the AI plays moves ahead.
public class AIBlockArea : GameArea
{
}
