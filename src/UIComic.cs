/*
 * The opening comic for a new player: its pages (Page1, Page2, ...) come one at a time, NextBtn
 * turns the page and SkipBtn ends it. At the end the window closes, the comic counts as seen and
 * the map music starts.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIComic : UIWindow
{
    private readonly List<Transform> m_pages = new List<Transform>();
    private int m_page;

    /// <summary>Whether the comic is still to be shown to this player.</summary>
    public static bool NeedShow()
    {
        return GameEnviroment.Instance.useComic && LocalUser.Current.FinishedStageCount == 0 && DB.GetInt("ComicPlayed") == 0;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        for (Transform page = GetChildComponent<Transform>("Page1"); page != null; page = GetChildComponent<Transform>("Page" + (m_pages.Count + 1)))
        {
            m_pages.Add(page);
        }
        AddChildComponentMouseClick("NextBtn", NextPage);
        AddChildComponentMouseClick("SkipBtn", EndComic);
    }

    public override void OnShow()
    {
        base.OnShow();
        m_page = 0;
        ShowPage();
        if (GlobalVars.UseMusic)
        {
            AudioController.PlayMusic("StartComic");
        }
    }

    private void ShowPage()
    {
        for (int i = 0; i < m_pages.Count; i++)
        {
            m_pages[i].gameObject.SetActive(i == m_page);
        }
    }

    private void NextPage()
    {
        m_page++;
        if (m_page >= m_pages.Count)
        {
            EndComic();
            return;
        }
        ShowPage();
    }

    private void EndComic()
    {
        DB.SetInt("ComicPlayed", 1);
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
        if (GlobalVars.UseMusic)
        {
            AudioController.PlayMusic("MapMusic");
        }
    }
}
