/*
 * One tutorial sequence: its finished state, network requirement, trigger stage, type and ordered
 * step list. The queries filter ftueItems by move step, by window name and action, or by the
 * player's stage count, and each returns a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class FtueProgress
{
    public bool finished { get; set; }
    public bool checkNet { get; set; }
    public int triggerStage { get; set; }
    public FtueType ftueType { get; set; }
    public List<FtueItem> ftueItems { get; set; }

    public List<FtueItem> GetGameFtue(int step)
    {
        return (from p in ftueItems
                where p.moveStep == step
                select p).ToList<FtueItem>();
    }

    public bool IsEndFtue(FtueItem ftueitem)
    {
        // An item is the end only when it is the last in the list. An empty list also returns true
        // for an item that is not in it, since both sides are -1.
        return ((this.ftueItems.IndexOf(ftueitem) == (this.ftueItems.Count - 1)));
    }

    public List<FtueItem> GetWindowFtue(string windowname, int windowOpt)
    {
        return (from p in ftueItems
                where p.triggerWindow == windowname && p.windowAction == windowOpt
                select p).ToList<FtueItem>();
    }

    public bool HasPopWindowFtue(string windowname)
    {
        // 0 is the Pop window action.
        return GetWindowFtue(windowname, 0).Count > 0;
    }

    public bool HasCloseWindowFtue(string windowname)
    {
        // 1 is the Close window action.
        return GetWindowFtue(windowname, 1).Count > 0;
    }

    public List<FtueItem> GetArrivedFtue()
    {
        // Uses LocalUser.Current, which must be set when this is called.
        return (from p in ftueItems
                where p.arrivedStage == LocalUser.Current.StageAvailableCount
                select p).ToList<FtueItem>();
    }
}
