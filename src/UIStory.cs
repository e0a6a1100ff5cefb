/*
 * The story told when the player reaches a new map area: the lines of Resources/Config/Story
 * ("stage<TAB>image<TAB>text" rows, StoryData) whose stage is the first stage of the current area
 * come one at a time; a tap on the board shows the next. After the last line the caller's
 * function runs (it closes the window).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIStory : UIWindow
{
    private static List<StoryData> s_stories;

    private UILabel m_text;
    private UISprite m_image;
    private List<StoryData> m_lines = new List<StoryData>();
    private int m_line;
    private Action m_finishFunc;

    public override void OnCreate()
    {
        base.OnCreate();
        m_text = GetChildComponent<UILabel>("StoryText");
        m_image = GetChildComponent<UISprite>("StoryImg");
        AddChildComponentMouseClick("StoryBoard", NextLine);
    }

    private static List<StoryData> Stories
    {
        get
        {
            if (s_stories == null)
            {
                s_stories = new List<StoryData>();
                TextAsset table = Resources.Load("Config/Story") as TextAsset;
                if (table != null)
                {
                    foreach (string line in table.text.Split('\n'))
                    {
                        string[] cols = line.TrimEnd('\r').Split('\t');
                        int stage;
                        if (cols.Length >= 3 && int.TryParse(cols[0], out stage))
                        {
                            s_stories.Add(new StoryData { BlockStage = stage, Img = cols[1], Content = cols[2] });
                        }
                    }
                }
            }
            return s_stories;
        }
    }

    public void ShowAreaText(Action finishFunc)
    {
        m_finishFunc = finishFunc;
        int area = MapController.Instance.CurrentMapIndex;
        int firstStage = area == 0 ? 1 : CapsConfig.MapAreaEndStageArray[area - 1] + 1;
        m_lines = Stories.FindAll(p => p.BlockStage == firstStage);
        m_line = -1;
        NextLine();
    }

    private void NextLine()
    {
        m_line++;
        if (m_line >= m_lines.Count)
        {
            Action finishFunc = m_finishFunc;
            m_finishFunc = null;
            if (finishFunc != null)
            {
                finishFunc();
            }
            return;
        }
        m_text.text = m_lines[m_line].Content;
        m_image.spriteName = m_lines[m_line].Img;
    }
}
