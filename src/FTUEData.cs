/*
 * Plain data record for one tutorial step: portrait and dialog text, a picture and its placement,
 * a from/to position pair, highlight settings, and a target object or window name.
 */
using System.Collections.Generic;
using UnityEngine;

public class FTUEData
{
    public string headImage;
    public string FTUEName;
    public string dialog;
    public string pic;
    public Position from;
    public Position to;
    public bool bHighLightBackground;
    public bool bHighLightBlock;
    public int hightLightUI;
    public List<Position> highLightPosList;
    public int dialogPos;
    public string pointToGameObject;
    public string waitForWindow;
    public int picturePos = 9;
}
