/*
 * Replays the UITweener on each direct child every AnimInterval seconds, timed with
 * Timer.GetSysTimeSinceStartUp. Play restarts the cycle: it resets and disables those tweeners and
 * holds them until StartDelay has passed.
 */
using UnityEngine;

public class LoadingAnim : MonoBehaviour
{

    public float AnimInterval = 2f;

    private float m_lastLoadingAnimPlayTime = 0;
    public float StartDelay = 0;
    public float m_startTime = 0;

    void Start()
    {
        m_startTime = Timer.GetSysTimeSinceStartUp();
    }

    public void Play(float delay)
    {
        m_startTime = Timer.GetSysTimeSinceStartUp();
        StartDelay = delay;
        foreach (Transform subChild in transform)
        {
            UITweener myTweener = subChild.GetComponent<UITweener>();

            if (myTweener != null)
            {
                myTweener.enabled = false;
                myTweener.ResetToBeginning();
            }
        }
    }

    void Update()
    {
        // A start time of 0.1 or less skips the delay wait. After the delay, PlayLoading fires as
        // soon as AnimInterval has passed since the previous play.
        if (m_startTime > 0.1f && Timer.GetSysTimeSinceStartUp() < m_startTime + StartDelay)
        {

        }
        else if (Timer.GetSysTimeSinceStartUp() > m_lastLoadingAnimPlayTime + AnimInterval)
        {
            PlayLoading();
        }
    }

    void PlayLoading()
    {
        foreach (Transform subChild in transform)
        {
            UITweener myTweener = subChild.GetComponent<UITweener>();
            if (myTweener != null)
            {
                myTweener.ResetToBeginning();
                myTweener.PlayForward();
            }
        }
        m_lastLoadingAnimPlayTime = Timer.GetSysTimeSinceStartUp();

    }
}
