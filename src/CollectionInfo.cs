/*
 * Holds one row of the collection-event table: weekday, hours, colours, reward file and level
 * range.
 */
using System.Collections.Generic;
using UnityEngine;


public class CollectionInfo
{
    public int openDayOfWeek;
    public int duration;
    public List<TBlockColor> collectColor;
    public string rewardPath;
    public int openLevel;
    public int closeLevel;
    public string icon;
}
