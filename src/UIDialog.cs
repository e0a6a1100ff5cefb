/*
 * Story dialogs of a stage: the rows of Resources/Config/Dialog ("stage<TAB>trigger<TAB>head
 * sprite<TAB>text", trigger as a DialogTriggerPos name) for the stage and moment come one at a
 * time, a tap on the board shows the next, and the callback runs after the last (at once when the
 * stage has none there).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIDialog : UIWindow
{
    private static List<string[]> s_rows;

    private UILabel m_text;
    private UISprite m_head;
    private List<string[]> m_lines = new List<string[]>();
    private int m_line;
    private Action m_finishFunc;

    public override void OnCreate()
    {
        base.OnCreate();
        m_text = GetChildComponent<UILabel>("DialogText");
        m_head = GetChildComponent<UISprite>("Head");
        AddChildComponentMouseClick("DialogBoard", NextLine);
    }

    private static List<string[]> Rows
    {
        get
        {
            if (s_rows == null)
            {
                s_rows = new List<string[]>();
                TextAsset table = Resources.Load("Config/Dialog") as TextAsset;
                if (table != null)
                {
                    foreach (string line in table.text.Split('\n'))
                    {
                        string[] cols = line.TrimEnd('\r').Split('\t');
                        if (cols.Length >= 4 && !line.StartsWith("//"))
                        {
                            s_rows.Add(cols);
                        }
                    }
                }
            }
            return s_rows;
        }
    }

    public void TriggerDialog(int stageNum, DialogTriggerPos pos, Action finishFunc)
    {
        m_finishFunc = finishFunc;
        m_lines = Rows.FindAll(p => p[0] == stageNum.ToString() && p[1] == pos.ToString());
        m_line = -1;
        if (m_lines.Count > 0)
        {
            ShowWindow();
        }
        NextLine();
    }

    private void NextLine()
    {
        m_line++;
        if (m_line >= m_lines.Count)
        {
            if (Visible)
            {
                HideWindow(true);
            }
            Action finishFunc = m_finishFunc;
            m_finishFunc = null;
            if (finishFunc != null)
            {
                finishFunc();
            }
            return;
        }
        m_head.spriteName = m_lines[m_line][2];
        m_text.text = m_lines[m_line][3];
    }
}
