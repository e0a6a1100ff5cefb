/*
 * Popup that lists every unlocked stage with fewer than 3 stars as a grid of cloned buttons, so
 * the player can pick one to replay. OnShow rebuilds the grid and clears the selection. Clicking a
 * stage marks it and enables Play, and OnPlay closes the popup, moves the map to that stage and
 * clicks it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIGetMoreStar : UIWindow
{
    UIScrollView m_levelList;
    UIButton m_levelItem;
    List<UIButton> m_levels = new List<UIButton>();
    UIButton m_curSelect;
    UIButton m_playButton;
    int m_curSelectIndex;

	public override void OnCreate()
	{
        AddChildComponentMouseClick("CancelBtn", () => {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        AddChildComponentMouseClick("PlayBtn", OnPlay);

        m_levelList = this.GetChildComponent<UIScrollView>("ListLevel");
        m_playButton = this.GetChildComponent<UIButton>("PlayBtn");
        m_levelItem = m_levelList.transform.Find("Level").GetComponent<UIButton>();
    }
    
    public override void OnShow()
    {
        // Destroys the clones from the previous showing so stages aren't listed twice.
        Clear();
        int showCount = 0;
        for (int i = 0; i < LocalUser.Current.StageAvailableCount; ++i)
        {
            if (LocalUser.Current.StageStars[i] < 3)
            {
                GameObject levelObj = GameObject.Instantiate(m_levelItem.gameObject);
                levelObj.transform.parent = m_levelItem.transform.parent;
                levelObj.transform.localPosition = m_levelItem.transform.localPosition;
                levelObj.transform.localScale = m_levelItem.transform.localScale;
                // Three columns 120 apart and rows 150 apart: the fifth shown stage (showCount 4)
                // lands in column 1, row 1, at x + 120, y - 150.
                levelObj.transform.LocalPositionX(m_levelItem.transform.localPosition.x + (showCount % 3) * 120);
                levelObj.transform.LocalPositionY(m_levelItem.transform.localPosition.y - (showCount / 3) * 150);
                levelObj.SetActive(true);

                UIButton button = levelObj.GetComponent<UIButton>();
                // i is the zero-based stage index; the button shows i + 1.
                InitItem(button, i);

                m_levels.Add(button);
                ++showCount;
            }
        }

        m_curSelect = null;
        m_curSelectIndex = -1;
        m_playButton.isEnabled = false;

    }

    void Clear()
    {
        for (int i = 0; i < m_levels.Count; ++i)
        {
            GameObject.Destroy(m_levels[i].gameObject);
        }
        m_levels.Clear();
    }

    void OnPlay()
    {
        // -1 means nothing is selected, and then Play only closes the popup.
        if (m_curSelectIndex != -1)
        {
            Clear();
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            // Stage numbers are one-based, hence + 1; the stage is clicked once the map move
            // finishes.
            MapController.Instance.MoveToStage(m_curSelectIndex + 1, () => {
                MapController.Instance.ClickStage(m_curSelectIndex + 1);
            });
        }
        else
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        }
    }

    private void InitItem(UIButton button, int index)
    {
        var levelBg = button.transform.Find("LevelFrame").GetComponent<UISprite>();
        levelBg.gameObject.SetActive(false);

        var levelTxt = button.transform.Find("LevelTxt").GetComponent<UILabel>();
        levelTxt.text = (index + 1).ToString();

        UISprite selectImg = button.transform.FindComponent<UISprite>("Select");

        // Stages listed in CapsConfig.HardStages use the star sprite variant ending in _hard.
        if (CapsConfig.HardStages.Count(p => (p.StageNum == index + 1)) > 0)
        {
            button.transform.FindChild<UISprite>("Star").spriteName =  "MapPointStar" + LocalUser.Current.StageStars[index] + "_hard";
        }else
        {
            button.transform.FindChild<UISprite>("Star").spriteName =  "MapPointStar" + LocalUser.Current.StageStars[index];
        }

        // The handler captures this call's button and index, so each clone selects its own stage;
        // the previous selection's highlight is turned off first.
        button.gameObject.AddChildComponentMouseClick(() =>
        {
            if (m_curSelect != null)
            {
                m_curSelect.transform.FindComponent<UISprite>("Select").gameObject.SetActive(false);
            }
            m_curSelect = button;
            m_curSelectIndex = index;
            m_playButton.isEnabled = true;
            selectImg.gameObject.SetActive(true);
        });
    }
}
