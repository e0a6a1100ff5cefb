// A hard stage (row of the HardLevel table): its stage number and the rewards for first clearing it.
public class HardStage
{
    public int StageNum;
    public GameRewards Rewards;
}
