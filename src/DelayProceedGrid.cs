/*
 * Holds grid coordinates, a block and a bombed position with a start time.
 */
using UnityEngine;

class DelayProceedGrid
{
    public int x;
    public int y;
    public float startTime;
    public bool bProceeThingsAround;
    public LogicBlock block;
    public Position bombedPos;
}
