/*
 * Gives a camera a zoom pulse by changing its orthographicSize. Shake records the start time, a
 * target size of 1 - power and a speed, but ignores calls while a shake is running. Update then
 * shrinks the size toward the target in the first half of the duration, grows it back toward 1 in
 * the second half, and resets it to 1 at the end.
 */
using UnityEngine;

//添加这个脚本让Camera产生震动效果

public class UICameraShaker : MonoBehaviour
{

    /// <summary>
    /// 开始振动的时间
    /// </summary>
    private float m_startShakeTime;
    /// <summary>
    /// 震动的持续时间
    /// </summary>
    private float m_duration;
    /// <summary>
    /// 震动的相机
    /// </summary>
    private Camera m_camera;

    /// <summary>
    /// 是否正在震动
    /// </summary>
    private bool m_isShake;

    /// <summary>
    /// 当前相机的大小
    /// </summary>
    private float m_currCamSize;
    /// <summary>
    /// 最终相机大小
    /// </summary>
    private float m_targetCamSize;
    /// <summary>
    /// 震动的密度
    /// </summary>
    private int m_level;

    private void Start()
    {
        m_camera = GetComponent<Camera>();
        if (m_camera == null)
        {
            Debug.LogError("这个脚本必须挂在摄像机下!");
        }
    }

    /// <summary>
    /// 产生一次摄像机震动
    /// </summary>
    /// <param name="duration">震动的时间</param>
    /// <param name="power">震动的波动值（0-1）,值越大相机的拉拽越小</param>
    /// <param name="shakeLevel">震动的密度，值越大，震动时间越小,如果你怕震动穿帮，你可以在震动过程中，画布全屏显示特效</param>
    public void Shake(float duration, float power, int shakeLevel)
    {
        // A new shake is ignored until the current one ends, and its parameters are not queued.
        if (!m_isShake)
        {
            if (power > 1 || power < 0)
            {
                Debug.LogError("震动值的范围是(1,0)");
                return;
            }
            m_duration = duration;
            m_startShakeTime = Timer.GetSysTimeSinceStartUp();
            m_targetCamSize = 1 - power;
            m_currCamSize = 1;
            m_level = shakeLevel;
            m_isShake = true;
        }
    }

    private void Update()
    {
        if (!m_isShake)
            return;

        if (Timer.GetSysTimeSinceStartUp() - m_startShakeTime < m_duration && m_duration > 0)
        {
            if (Timer.GetSysTimeSinceStartUp() - m_startShakeTime < m_duration / 2)
            {
                // shakeLevel is the change in size per second. For example, with power 0.2 and
                // level 5, the size drops about 0.083 per frame at 60 fps and reaches 0.8 in about
                // three frames.
                m_currCamSize = Mathf.Max(m_currCamSize - Time.deltaTime * m_level, m_targetCamSize);
            }
            else
            {
                m_currCamSize = Mathf.Min(m_currCamSize + Time.deltaTime * m_level, 1);
            }
            m_camera.orthographicSize = m_currCamSize;
        }
        else
        {
            // When the time is up, or the duration is zero or negative, the size is snapped back
            // to 1 whatever value it had reached.
            m_isShake = false;
            m_duration = 0;
            m_camera.orthographicSize = 1;
        }
    }
}
