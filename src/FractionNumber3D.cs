/*
 * Draws a fraction with MeshAtlas children, using the same dirty-check and left-to-right layout as
 * the UISprite version. There are exactly seven slots, filled from at most the first seven
 * children. Each number is cut to its lowest three digits. The widest fraction, such as 999/999,
 * therefore needs 3 + 1 + 3 = 7 slots.
 */
using System.Collections.Generic;
using UnityEngine;

public class FractionNumber3D : MonoBehaviour
{
    public string NumeratorSurName;
    public string DenominatorSurName;
    public string PartSurName;
    private int m_numerator;
    private int m_denominator;
    /// <summary>
    /// Slots with no matching child stay null, which is why the hide loop in UpdateNum checks for
    /// null.
    /// </summary>
    private MeshAtlas[] m_numbers = new MeshAtlas[7];
    public float NumberXInterval = 0.7f;
    private int m_lastNumerator = -1;
    private int m_lastDenominator = -1;

    public void Start()
    {
        for (int i = 0; (i < this.transform.childCount) && (i < 7); i++)
        {
            Transform child = this.transform.GetChild(i);
            this.m_numbers[i] = child.GetComponent<MeshAtlas>();
            this.m_numbers[i].gameObject.SetActive(false);
        }
    }

    public void Update()
    {
        // Last values start at -1, so the first Update draws 0/0.
        if ((this.m_numerator != this.m_lastNumerator) || (this.m_denominator != this.m_lastDenominator))
        {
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
            if (this.m_numbers[i] != null)
            {
                this.m_numbers[i].gameObject.SetActive(false);
            }
        }
        float posX = 0f;
        int index = 0;
        this.UpdateNum(numerator, this.NumeratorSurName, ref index, ref posX);
        // The separator takes the slot right after the numerator digits, e.g. index 2 after "12".
        this.m_numbers[index].gameObject.SetActive(true);
        this.m_numbers[index].spriteName = this.PartSurName + "Part";
        this.m_numbers[index].LocalPositionX(posX);
        index++;
        posX += this.NumberXInterval;
        this.UpdateNum(denominator, this.DenominatorSurName, ref index, ref posX);
    }

    public void UpdateNum(int number, string SurName, ref int index, ref float posX)
    {
        // Reduces modulo 1000, so 1234 is drawn as 234.
        number %= 0x3e8;
        List<int> digits = new List<int>();
        // Collects digits least significant first, and zero still yields one "0" digit.
        do
        {
            int digit = number % 10;
            digits.Add(digit);
            number /= 10;
        }
        while (number > 0);
        // Pops from the end so the most significant digit is placed first, at the current posX.
        while (digits.Count > 0)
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
