/*
 * Configuration for one step of a tutorial sequence, filled from data loaded into FtueProgress.
 * FtueProgress selects steps by moveStep, by triggerWindow together with windowAction, or by
 * arrivedStage.
 */
using System.Collections.Generic;
using UnityEngine;

public class FtueItem
{
    // The window actions (windowAction) an FTUE step is triggered by.
    public static class FtueMode
    {
        /// <summary>
        /// These values match the literal 0 passed by HasPopWindowFtue and the literal 1 passed by
        /// HasCloseWindowFtue.
        /// </summary>
        public const int Pop = 0;
        public const int Close = 1;
    }

    /// <summary>
    /// GetGameFtue returns every item whose moveStep equals the requested step.
    /// </summary>
    public int moveStep { get; set; }
    public string headImage { get; set; }
    public string dialog { get; set; }
    public int dialogPos { get; set; }
    public int dialogX { get; set; }
    public int dialogY { get; set; }

    public string pic { get; set; }
    public int picturePos { get; set; }

    public Position from { get; set; }
    public Position to { get; set; }

    public string pointToGameObject { get; set; }
    public Vector3 pointArea { get; set; }
    public Vector3 pointAreaPos { get; set; }

    public Vector3 point { get; set; }
    public bool lockEvent { get; set; }

    public string triggerWindow { get; set; }
    public List<Position> highlightArea { get; set; }

    public int highlightType { get; set; }
    /// <summary>
    /// Compared with the FtueMode values, together with triggerWindow.
    /// </summary>
    public int windowAction { get; set; }
    public bool displayPoint { get; set; }
    /// <summary>
    /// Matched for equality against the player's StageAvailableCount in GetArrivedFtue.
    /// </summary>
    public int arrivedStage { get; set; }
    public int pointToObjAnim { get; set; }
    public DialogType dialogType { get; set; }
    public float delyTime { get; set; }
    public Vector3 animRange { get; set; }
    public int camMoveTo { get; set; }
    public float camStopTime { get; set; }
    public bool camMoveBack { get; set; }
    public bool camMoveBackOpenStage { get; set; }
    public int headPos { get; set; }
    public bool pointInvert { get; set; }
    public int orderIndex { get; set; }
    public int fingerType { get; set; }
}
