/*
 * Plain data holder with public fields only and no methods or logic.
 */
using UnityEngine;

public class FlyAttractor
{
    public float attractorAcc;
    public Vector2 attractor;
    public float startAttractWaitTime;
    public float gravity;
    public float startTime;
    public Vector2 startSpeed;
    public Transform toTrans;
}
