/*
 * Plain data for one puzzle level: map, unlock requirements, box range and rewards.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class RiddleData
{
    public int mapIndex;
    public int level;
    public int unlockStage;
    public List<int> unlockStars;
    public int startBox;
    public int endBox;
    public List<GameRewards> rewards;

    /// <summary>
    /// Public parameterless constructor, as XmlSerializer requires.
    /// </summary>
    public RiddleData()
    {

    }
}
