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
        bool flag;
        if (Time.realtimeSinceStartup > (this.m_interval + this.m_startTime))
        {
            flag = true;
        }
        else
        {
            flag = false;
        }
        return flag;
    }
}
