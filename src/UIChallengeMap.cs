using System.Collections.Generic;
using UnityEngine;

public class UIChallengeMap : UIWindow
{
    private bool m_playRoadAim;

    public bool IsPlayRoadAim
    {
        get { return m_playRoadAim; }
    }

    private SocialHeadTexture m_MapHead;
    private Transform m_moveTo;

    private Transform m_challengeBoard;

    private UILabel m_rankHint;
    private UILabel m_rank;

    private TweenPosition m_bodyMove;

    private Transform[] m_flags = new Transform[5];
    private Transform[] m_stages = new Transform[5];
    private Transform m_mapTrans;

    public override void OnCreate()
    {
        m_challengeBoard = GetChildComponent<Transform>("ChallengeBoard");

        m_MapHead = GetChildComponent<SocialHeadTexture>("MapHead");
        m_mapTrans = GetChildComponent<Transform>("map");
        m_stages[0] = GetChildComponent<Transform>("Stage1");
        for (var i = 0; i < 5; i++)
        {
            if (i != 0)
            {
                var tag = GetChildComponent<Transform>("StageTag" + (i + 1));
                var stage = Object.Instantiate(m_stages[0].gameObject);
                stage.transform.parent = m_stages[0].transform.parent;
                stage.transform.localPosition = tag.localPosition;
                stage.transform.localScale = Vector3.one;
                stage.name = "Stage" + (i + 1);
                m_stages[i] = stage.transform;
            }
            m_flags[i] = UI_Extensions.FindChild<Transform>(m_stages[i].transform, "Flag");
        }
        m_rankHint = GetChildComponent<UILabel>("RankHint");
        m_rank = GetChildComponent<UILabel>("RankTxt");

        m_bodyMove = GetChildComponent<TweenPosition>("Body");

        float whScale = BaseApplication.BaseSingleton.Height/1136.0f;
        if (whScale < 1.0f)
        {
            mUIObject.transform.localScale = new Vector3(whScale, whScale, whScale);
        }
    }
   

    public override void OnShow()
    {
        base.OnShow();
        for (int i = 0; i < 5; i++)
        {
            Transform pass = m_stages[i].Find("Pass");
            Transform firstPass = m_stages[i].Find("FirstPass");
            if (LocalUser.Current.HasPassedChallenge[i] == 0)
            {
                pass.gameObject.SetActive(false);
                firstPass.gameObject.SetActive(true);
                UILabel label = UI_Extensions.FindChild<UILabel>(firstPass, "Gold/Num");
                label.text = CapsConfig.ChallengeFirstReward[i].ToString();
            }
            else
            {
                pass.gameObject.SetActive(true);
                firstPass.gameObject.SetActive(false);
                UISprite img = UI_Extensions.FindChild<UISprite>(pass, "Gold/Img");
                UILabel label = UI_Extensions.FindChild<UILabel>(pass, "Gold/Num");
                img.spriteName = "Coin" + (i + 1);
                label.text = CapsConfig.ChallengeReward[i].ToString();
            }
        }
     
    }

    public override void OnUpdate()
    {
        if (m_moveTo != null)
        {
            m_MapHead.transform.position = Vector3.Slerp(m_MapHead.transform.position,
                                                            m_moveTo.position,
                                                            Time.deltaTime * 5.0f);
        }
    }

    public void ShowChallengeStage()
    {
        m_challengeBoard.gameObject.SetActive(false);
        this.ShowWindow();  
        if (GameEnviroment.Instance.CurSkin == SkinName.SugarCrush)
        {
            UI_Extensions.LocalPositionY(m_mapTrans, 230.0f);
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
        {
            UI_Extensions.LocalPositionY(m_mapTrans, 80.0f);
        }
        else
        {
            UI_Extensions.LocalPositionY(m_mapTrans, 180.0f);
        }
    }

    public void ShowGameEnd()
    {
        m_challengeBoard.gameObject.SetActive(true);
        this.ShowWindow();
        this.MoveMap(0.2f);
        UI_Extensions.LocalPositionY(m_mapTrans,180.0f);
    }

    void MoveMap(float delay)
    {
        m_bodyMove.to = new Vector2(0, (BaseApplication.BaseSingleton.Height - 1000) / 2);
        m_bodyMove.delay = delay;
        m_bodyMove.ResetToBeginning();
        m_bodyMove.PlayForward();
    }

    public void Refresh(bool playRoadAnim = true)
    {
        m_moveTo = null;
        for (int i = 0; i < 5; i++)
        {
            Transform earnGold = m_stages[i].transform.Find("Pass/Gold");
            if (ChallengeManager.CanGetChallengeRewardLevelToday[i] == 0)
                earnGold.gameObject.SetActive(true);
            else
                earnGold.gameObject.SetActive(false);
            if (ChallengeManager.CurrChallengeProgress == 0)
            {
                m_flags[i].gameObject.SetActive(false);
                if (i < 4)
                {
                    var parent = GetChildComponent<Transform>("Road" + (i + 1));
                    List<TweenAlpha> arrows = new List<TweenAlpha>();
                    UIToolkits.FindComponents<TweenAlpha>(parent, arrows);
                    foreach (var trans in arrows)
                    {
                        trans.gameObject.SetActive(false);
                    }
                }
            }
        }
        if (ChallengeManager.CurrChallengeProgress == 0)
        {
            m_MapHead.transform.localPosition = m_stages[0].transform.localPosition;
        }

        if (GameLogic.Singleton.IsStageFinish() && GameLogic.Singleton.GetFailReason() == TGameFailReason.None)
        {
            m_playRoadAim = true;
        }
        m_MapHead.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr(null));
       
    }

    public void DisplayFlagAndRoad(int levelIndex, bool getGold)
    {
        m_flags[levelIndex].gameObject.SetActive(true);
        TweenAlpha alphaTween = m_flags[levelIndex].GetComponent<TweenAlpha>();
        TweenPosition posTween = m_flags[levelIndex].GetComponent<TweenPosition>();
        posTween.@from = new Vector3(posTween.transform.localPosition.x, posTween.transform.localPosition.y + 50.0f, 0);
        posTween.ResetToBeginning();
        posTween.PlayForward();

        alphaTween.ResetToBeginning();
        alphaTween.PlayForward();

        //显示下一个
        if (levelIndex < 4)
        {
            EventDelegate.Set(alphaTween.onFinished, () =>
            {
                var parent = GetChildComponent<Transform>("Road" + (levelIndex + 1));
                parent.gameObject.SetActive(true);
                alphaTween.onFinished.Clear();
                List<TweenAlpha> arrows = new List<TweenAlpha>();
                UIToolkits.FindComponents<TweenAlpha>(parent, arrows);
                for (int i = 0; i < arrows.Count; i++)
                {
                    int tmp = i;
                    arrows[i].gameObject.SetActive(true);
                    arrows[i].ResetToBeginning();
                    arrows[i].PlayForward();
                    EventDelegate.Set(arrows[i].onFinished, () =>
                    {
                        if (tmp == arrows.Count - 1)
                        {
                            m_playRoadAim = false;
                            if (ChallengeManager.CurrChallengeProgress < 5)
                            {
                                m_moveTo = m_stages[ChallengeManager.CurrChallengeProgress].transform;
                            }
                            if (!getGold && ChallengeManager.CurrChallengeProgress < 5)
                            {
                                UIWindowManager.Singleton.GetUIWindow<UIChallengeStage>().RoadAnimEnd();
                            }
                        }
                    });
                }
            });
        }
        else
        {
            m_playRoadAim = false;
        }
    }

    public Transform GetGoldTrans(int index)
    {
        Transform pass = m_stages[index].Find("Pass");
        Transform firstPass =m_stages[index].Find("FirstPass");
        if (pass.gameObject.activeSelf)
        {
            return pass.Find("Gold");
        }
        return firstPass.Find("Gold");
    }

    public void RefreshRank()
    {
        int rank = RankManager.Singleton.MyRank;
        if (rank == 0)
        {
            rank = RankManager.Singleton.CurrChallengeUserCount;
            if (rank == 0)
            {
                rank = 1;
            }
        }
        var friends = CloudStore.Instance.CurrLevelChallengeRankList;
        var finalRank = rank + friends.Count;
        if (finalRank < 10)
        {
            m_rankHint.text = Localization.Get("UIChallengeMapRank");
            m_rank.text = string.Format(Localization.Get("ChallengeRank1"), finalRank);
        }
        else if(finalRank != rank)
        {
            m_rankHint.text = Localization.Get("UIChallengeMapRankUp");
            m_rank.text = string.Format(Localization.Get("ChallengeRank2"), finalRank - rank);
        }
        else
        {
            m_rankHint.text = Localization.Get("UIChallengeMapRankNoChange");
            m_rank.text = string.Empty;
        }
    }
}
