/*
 * Draws a whole number with the child UISprites of its object, one digit per child from the left,
 * spaced NumberXInterval apart; digit d shows the sprite SurName + d and unused children are
 * hidden. SetNumberRapid shows the number at once (its digits again if hidden), SetNumber counts
 * up or down to it over a duration, SetEnable shows or hides the digits.
 */
using System.Collections.Generic;
using UnityEngine;

public class NumberDrawer : MonoBehaviour
{
    public string SurName;

    public float NumberXInterval = 24f;

    private UISprite[] m_digits;
    private bool m_enabled = true;
    private int m_shown;
    private int m_from;
    private int m_target;
    private float m_duration;
    private float m_time;
    private bool m_rolling;

    public void SetNumberRapid(int number)
    {
        m_rolling = false;
        m_enabled = true;
        m_target = number;
        Draw(number);
    }

    public void SetNumber(int number, float duration = 0.5f)
    {
        m_from = m_shown;
        m_target = number;
        m_duration = duration;
        m_time = 0f;
        m_rolling = true;
    }

    public void SetEnable(bool enable)
    {
        m_enabled = enable;
        Draw(m_shown);
    }

    public void Update()
    {
        if (!m_rolling)
        {
            return;
        }
        m_time += Time.deltaTime;
        float t = m_duration > 0f ? Mathf.Clamp01(m_time / m_duration) : 1f;
        Draw((int)Mathf.Lerp(m_from, m_target, t));
        if (t >= 1f)
        {
            m_rolling = false;
            Draw(m_target);
        }
    }

    private void Draw(int number)
    {
        m_shown = number;
        if (m_digits == null)
        {
            m_digits = new UISprite[transform.childCount];
            for (int i = 0; i < m_digits.Length; i++)
            {
                m_digits[i] = transform.GetChild(i).GetComponent<UISprite>();
            }
        }
        string text = Mathf.Abs(number).ToString();
        for (int i = 0; i < m_digits.Length; i++)
        {
            if (m_digits[i] == null)
            {
                continue;
            }
            bool used = m_enabled && i < text.Length;
            m_digits[i].gameObject.SetActive(used);
            if (used)
            {
                m_digits[i].spriteName = SurName + text[i];
                m_digits[i].LocalPositionX(i * NumberXInterval);
            }
        }
    }
}
