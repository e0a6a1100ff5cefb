using System.Collections.Generic;

// Run-time state of one board cell (GameArea.m_gridDatas); a struct so that AICopyArea copies it by value.
public struct GridCellData
{
    public int hp;
    public int hitID;
    public HitType hitBy;
    public bool hasChangedByEat;
    public bool hasProcessThingsAround;
    public int noActionStep;
    public int IndirectionEatCount;

    public bool doorOpen;
    public bool doorChange;
    public int doorRound;
    public int doorOpenRound;
    public int doorCloseRound;

    public TBlockColor gridColor;
    public List<TBlockColor> flowerColor;
    public BigGridData bigGridData;
    public Position bigGridAttachTo;

    public void Clear()
    {
        hp = 0;
        hitID = 0;
        hitBy = HitType.None;
        hasChangedByEat = false;
        hasProcessThingsAround = false;
        noActionStep = 0;
        IndirectionEatCount = 0;
        doorOpen = false;
        doorChange = false;
        doorRound = 0;
        doorOpenRound = 0;
        doorCloseRound = 0;
        gridColor = TBlockColor.None;
        flowerColor = null;
        bigGridData = null;
        bigGridAttachTo = Position.UnAvailablePos;
    }
}
