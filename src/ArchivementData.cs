// One achievement: its row of the Archivement table (id, tier targets, rewards, image, type, order,
// block colour) and the player's progress (tier index, count reached, state).
using System.Collections.Generic;

public class ArchivementData
{
    public ArchivementIDEnum id;
    public ArchivementType type;
    public ArchivementState state;
    public List<int> targets;
    public int currentProgress;
    public int getNum;
    public bool showProgress;
    public GameRewards rewards;
    public string targetImg;
    public int order;
    public TBlockColor Color;
}
