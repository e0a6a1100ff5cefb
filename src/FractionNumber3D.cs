using System.Collections.Generic;
using UnityEngine;

public class FractionNumber3D : MonoBehaviour
{
    public string NumeratorSurName;
    public string DenominatorSurName;
    public string PartSurName;
    private int m_numerator;
    private int m_denominator;
    private MeshAtlas[] m_numbers = new MeshAtlas[7];
    public float NumberXInterval = 0.7f;
    private int m_lastNumerator = -1;
    private int m_lastDenominator = -1;

    public void Start()
    {
        for (int i = 0; (i < this.transform.childCount) && (i < 7); i++)
        {
            Transform trans = this.transform.GetChild(i);
            this.m_numbers[i] = trans.GetComponent<MeshAtlas>();
            this.m_numbers[i].gameObject.SetActive(false);
        }
    }

    public void Update()
    {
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
        this.m_numbers[index].gameObject.SetActive(true);
        this.m_numbers[index].spriteName = this.PartSurName + "Part";
        this.m_numbers[index].LocalPositionX(posX);
        index++;
        posX += this.NumberXInterval;
        this.UpdateNum(denominator, this.DenominatorSurName, ref index, ref posX);
    }

    public void UpdateNum(int number, string SurName, ref int index, ref float posX)
    {
        number %= 0x3e8;
        List<int> list = new List<int>();
        do
        {
            int item = number % 10;
            list.Add(item);
            number /= 10;
        }
        while (number > 0);
        while (list.Count > 0)
        {
            int num3 = list[list.Count - 1];
            this.m_numbers[index].gameObject.SetActive(true);
            this.m_numbers[index].spriteName = SurName + num3;
            this.m_numbers[index].LocalPositionX(posX);
            index++;
            posX += this.NumberXInterval;
            list.RemoveAt(list.Count - 1);
        }
    }
}
