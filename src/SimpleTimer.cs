/*
 * Measures an interval in unscaled real time, so changing Time.timeScale does not affect it.
 */
using UnityEngine;

public class SimpleTimer
{
    private float m_startTime;
    private float m_interval;

    public void Start(float interval)
    {
        this.m_startTime = Time.realtimeSinceStartup;
        this.m_interval = interval;
    }

    public bool IsEnd()
    {
        bool ended;
        // Strictly greater: Start(2) at 10.0 s ends only after 12.0 s.
        if (Time.realtimeSinceStartup > (this.m_interval + this.m_startTime))
        {
            ended = true;
        }
        else
        {
            ended = false;
        }
        return ended;
    }
}
