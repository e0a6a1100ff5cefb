/*
 * Shakes a UI node around its place: AddAShake(duration, strength, frequency) moves it by up to
 * strength (world units), frequency times a second, fading out over duration seconds.
 */
using UnityEngine;

public class UIShaker : MonoBehaviour
{
    private Vector3 m_basePos;
    private float m_duration;
    private float m_strength;
    private float m_frequency;
    private float m_time;
    private bool m_shaking;

    public void AddAShake(float duration, float strength, float frequency)
    {
        if (!m_shaking)
        {
            m_basePos = transform.position;
        }
        m_duration = duration;
        m_strength = strength;
        m_frequency = frequency;
        m_time = 0f;
        m_shaking = true;
    }

    public void Update()
    {
        if (!m_shaking)
        {
            return;
        }
        m_time += Time.deltaTime;
        if (m_time >= m_duration)
        {
            m_shaking = false;
            transform.position = m_basePos;
            return;
        }
        float amount = m_strength * (1f - m_time / m_duration);
        float phase = m_time * m_frequency * 2f * Mathf.PI;
        transform.position = m_basePos + new Vector3(Mathf.Sin(phase), Mathf.Cos(phase * 1.3f), 0f) * amount;
    }
}
