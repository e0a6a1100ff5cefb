// A difficulty band (row of the GameDifficulty table): from FaileCount failures on a stage between
// StartLevel and EndLevel, GameLogic raises the drop help by DropAmplification percent.
public class GameDifficulty
{
    public int StartLevel;
    public int EndLevel;
    public int FaileCount;
    public int DropAmplification;
}
