/*
 * Plain data holder pairing a file name with an integer step change.
 */
using UnityEngine;

public class LevelMapItem
{
    public string fileName;
    public int stepChange;
}
