/*
 * A pop-in / pop-out effect on a UI node: after Delay seconds the node grows from nothing to its
 * own scale over Duration seconds (ShowEffect), or shrinks back to nothing (HideEffect); the
 * callback runs when it is done. UIWindow plays these when its window shows or hides.
 */
using System;
using UnityEngine;

public class ShowSimpleUIEffect : MonoBehaviour
{
    public float Delay;

    public float Duration = 0.3f;

    private Vector3 m_scale;
    private bool m_hasScale;
    private bool m_playing;
    private bool m_forward;
    private float m_time;
    private Action m_callback;

    private Vector3 OriginalScale
    {
        get
        {
            if (!m_hasScale)
            {
                m_scale = transform.localScale;
                m_hasScale = true;
            }
            return m_scale;
        }
    }

    public void ShowEffect(Action callback)
    {
        Play(true, callback);
    }

    public void HideEffect(Action callback)
    {
        Play(false, callback);
    }

    private void Play(bool forward, Action callback)
    {
        Vector3 scale = OriginalScale;
        m_forward = forward;
        m_callback = callback;
        m_time = 0f;
        m_playing = true;
        transform.localScale = forward ? Vector3.zero : scale;
    }

    public void Update()
    {
        if (!m_playing)
        {
            return;
        }
        m_time += Time.deltaTime;
        float t = Duration > 0f ? Mathf.Clamp01((m_time - Delay) / Duration) : (m_time >= Delay ? 1f : 0f);
        transform.localScale = Vector3.Lerp(Vector3.zero, OriginalScale, m_forward ? t : 1f - t);
        if (t >= 1f)
        {
            m_playing = false;
            Action callback = m_callback;
            m_callback = null;
            if (callback != null)
            {
                callback();
            }
        }
    }
}
