/*
 * Draws a fraction such as 12/5 as a row of child UISprites, in the order numerator digits,
 * separator, denominator digits. Start caches every child sprite and hides it. SetNumber only
 * stores the values. Update redraws only when either value differs from the last one drawn. Each
 * redraw hides all slots, then fills them left to right, moving each sprite NumberXInterval
 * further along X.
 */
using System.Collections.Generic;
using UnityEngine;

public class FractionNumber : MonoBehaviour
{
    private UISprite[] m_numbers;
    public string NumeratorSurName;
    public string DenominatorSurName;
    public string PartSurName;
    private int m_numerator;
    private int m_denominator;
    public float NumberXInterval = 0.7f;
    /// <summary>
    /// Starting at -1 means the first Update always draws, even for the default 0/0, which shows as
    /// "0", separator, "0".
    /// </summary>
    private int m_lastNumerator = -1;
    private int m_lastDenominator = -1;

    public void Start()
    {
        this.m_numbers = new UISprite[this.transform.childCount];
        for (int i = 0; i < this.m_numbers.Length; i++)
        {
            Transform child = this.transform.GetChild(i);
            this.m_numbers[i] = child.GetComponent<UISprite>();
            this.m_numbers[i].gameObject.SetActive(false);
        }
    }

    public void Update()
    {
        if ((this.m_numerator != this.m_lastNumerator) || (this.m_denominator != this.m_lastDenominator))
        {
            // The values are remembered only after a successful draw, so a skipped draw is retried
            // on the next frame.
            if (this.m_numbers[0] != null)
            {
                this.UpdateNum(this.m_numerator, this.m_denominator);
                this.m_lastNumerator = this.m_numerator;
                this.m_lastDenominator = this.m_denominator;
            }
        }
    }

    public void SetNumber(int numerator, int denominator)
    {
        this.m_numerator = numerator;
        this.m_denominator = denominator;
    }

    public void UpdateNum(int numerator, int denominator)
    {
        for (int i = 0; i < m_numbers.Length; i++)
        {
            this.m_numbers[i].gameObject.SetActive(false);
        }
        // Worked layout for 12/5 with interval 0.7: "1" at 0, "2" at 0.7, separator at 1.4, "5" at
        // 2.1.
        float posX = 0f;
        int index = 0;
        this.UpdateNum(numerator, this.NumeratorSurName, ref index, ref posX);
        // If the numerator digits used every slot, the separator and denominator are dropped.
        if (index >= this.m_numbers.Length) return;
        this.m_numbers[index].gameObject.SetActive(true);
        this.m_numbers[index].spriteName = this.PartSurName + "Part";
        this.m_numbers[index].LocalPositionX(posX);
        index++;
        posX += this.NumberXInterval;
        this.UpdateNum(denominator, this.DenominatorSurName, ref index, ref posX);
    }

    public void UpdateNum(int number, string SurName, ref int index, ref float posX)
    {
        if (index < this.m_numbers.Length)
        {
            // Keeps only the lowest four digits, so 12345 is drawn as 2345.
            number %= 0x2710;
            List<int> digits = new List<int>();
            // The do/while gives zero one digit "0". Digits are collected least significant first,
            // e.g. 305 gives [5,0,3].
            do
            {
                int digit = number % 10;
                digits.Add(digit);
                number /= 10;
            }
            while (number > 0);
            // Popping from the end draws the most significant digit first (3, 0, 5). Drawing stops
            // early when the sprite slots run out.
            while ((digits.Count > 0) && (index < this.m_numbers.Length))
            {
                int digit = digits[digits.Count - 1];
                this.m_numbers[index].gameObject.SetActive(true);
                this.m_numbers[index].spriteName = SurName + digit;
                this.m_numbers[index].LocalPositionX(posX);
                index++;
                posX += this.NumberXInterval;
                digits.RemoveAt(digits.Count - 1);
            }
        }
    }
}
