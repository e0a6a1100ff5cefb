/*
 * Replays every tweener and particle system under this object each time it is enabled. If
 * durations are set, it then enables the matching anims one after another at cumulative delays.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ReplayTweener : MonoBehaviour
{
    List<UITweener> tweeners = new List<UITweener>();
    List<ParticleSystem> particles = new List<ParticleSystem>();
    public GameObject[] anims;
    public float[] durations;
    float starTime;
    float[] m_delys;

    public void Start()
    {
        UIToolkits.FindComponents(gameObject.transform, particles);
        UIToolkits.FindComponents(gameObject.transform, tweeners);
    }

    public void OnEnable()
    {
        // OnEnable runs before Start on the first activation, so the components are collected here
        // while the list is still empty.
        if (tweeners.Count == 0)
        {
            Start();
        }

        starTime = Time.realtimeSinceStartup;

        m_delys = null;
        if (durations != null && durations.Length > 0)
        {
            m_delys = new float[durations.Length];
            for (int i = 0; i < durations.Length; i++)
            {
                // Running sums: durations {0.5, 1, 2} give delays of 0.5, 1.5 and 3.5 seconds.
                m_delys[i] = durations.Take(i + 1).Sum();
            }
        }

        foreach (var tweener in tweeners)
        {
            tweener.ResetToBeginning();
            tweener.PlayForward();
        }

        foreach (var particle in particles)
        {
            particle.Play();
        }

        if (m_delys == null)
        {
            enabled = false;
        }
    }

    void Update()
    {
        if (m_delys == null || m_delys.Length <= 0)
        {
            return;
        }

        for (int i = 0; i < m_delys.Length; i++)
        {
            if (m_delys[i] >= 0 && Time.realtimeSinceStartup - starTime >= m_delys[i])
            {
                // A negative value marks a step as fired. anims must be at least as long as durations, and
                // each entry needs a ReplayTweener.
                m_delys[i] = -1;
                anims[i].SetActive(true);
                anims[i].GetComponent<ReplayTweener>().enabled = true;
            }
        }
    }
}
