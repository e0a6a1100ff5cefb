/*
 * Draws a stage number of up to three digits with child MeshAtlas sprites and centres the visible
 * digits around the parent's origin. SetStageNumber only stores the value. Update redraws through
 * UpdateNum once the number changes, but only after Start has cached the children.
 */
using UnityEngine;

public class StageNumber3D : MonoBehaviour
{
    public int StageNum;

    public string SurName;

    int m_num;

    /// <summary>
    /// Slot 0 holds the units digit, slot 1 the tens and slot 2 the hundreds, taken in order from
    /// the first three children.
    /// </summary>
    MeshAtlas[] m_stageNumber = new MeshAtlas[3];
    // 相邻数字的间隔
    public float NumberXInterval = 0.7f;

    /// <summary>
    /// Starts at -1 so the first Update after Start always draws, even for stage 0.
    /// </summary>
    int m_lastNum = -1;

    // Use this for initialization
    public void Start()
    {
        for (int i = 0; i < transform.childCount && i < 3; ++i)
        {
            Transform numobject = transform.GetChild(i);
            m_stageNumber[i] = numobject.GetComponent<MeshAtlas>();
        }
    }

    public void Update()
    {
        if (m_num != m_lastNum && m_stageNumber[0] != null)
        {
            UpdateNum(m_num);
            m_lastNum = m_num;
        }
    }

    public void SetStageNumber(int number)
    {
        m_num = number;
    }

    public void UpdateNum(int number)
    {
        StageNum = number;
        // Three digits sit at -interval, 0 and +interval, two digits at minus and plus half an
        // interval, and one digit at 0. With 0.7, the number 45 puts the tens at -0.35 and the
        // units at 0.35.
        float xpos = 0;
        //hundreds
        if (StageNum > 99)
        {
            m_stageNumber[2].gameObject.SetActive(true);
            xpos = -NumberXInterval;
            m_stageNumber[2].spriteName = SurName + StageNum / 100;
            m_stageNumber[2].LocalPositionX(xpos);
            xpos += NumberXInterval;
        }
        else
        {
            m_stageNumber[2].gameObject.SetActive(false);
            // 如果百位，十位只有一个，那么需要偏移一半
            xpos = -NumberXInterval / 2;
        }
        //tens
        if (StageNum > 9)
        {
            m_stageNumber[1].gameObject.SetActive(true);
            m_stageNumber[1].spriteName = SurName + StageNum % 100 / 10;
            m_stageNumber[1].LocalPositionX(xpos);
            xpos += NumberXInterval;
        }
        else
        {
            m_stageNumber[1].gameObject.SetActive(false);
            xpos = 0;
        }
        //mod
        m_stageNumber[0].spriteName = SurName + StageNum % 10;
        m_stageNumber[0].LocalPositionX(xpos);
    }
}
