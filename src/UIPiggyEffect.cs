/*
 * Plays the post-level piggy bank animation on the game camera and then hands off to the retry or
 * devil-reward popup. OnShow picks one of two boards. The GetNew board appears once when
 * ThisLevelCanOpen is set and waits for its button. Otherwise the AddCoin board runs a timeline:
 * the pig slides in, the earned stars fly into the piggy, coin and item effects follow, and the
 * pig slides out at about five seconds. The sequence ends in OnEffectEnd, which calls
 * PopUpRetryUI. PiggyManager holds the shared state: coins, fullness and the AlreadyMinCoin and
 * PushOnFull flags. This class both reads and updates that state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPiggyEffect : UIWindow
{
    UIButton m_getNewBtn;
    UILabel m_getNewLable;
    UILabel m_currCoin;
    UILabel m_addCoin;
    Transform m_coinTo;
    /// <summary>
    /// Index 0 is the AddCoin board and index 1 the GetNew board, as selected by SetBoardState.
    /// </summary>
    GameObject[] m_stateBoards = new GameObject[2];

    TweenAlpha tweenMask;
    /// <summary>
    /// Tween on the AddCoin board that slides the pig in from x -600 and out to x +600.
    /// </summary>
    TweenPosition tweenPig;
    int m_starCount;
    /// <summary>
    /// Counts stars that have landed, so each arrival can show the coin total for that many stars.
    /// </summary>
    int currStarCount;

    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override void OnCreate()
    {
        m_stateBoards[0] = GetChildComponent<Transform>("AddCoinBoard").gameObject;
        m_stateBoards[1] = GetChildComponent<Transform>("GetNewBoard").gameObject;
        m_getNewBtn = GetChildComponent<UIButton>("GetNewBtn");
        AddChildComponentMouseClick("GetNewBtn", delegate () { PopUpRetryUI(); });
        m_coinTo = GetChildComponent<Transform>("CoinTo");
        m_getNewLable = GetChildComponent<UILabel>("GetNewLable");
        m_currCoin = GetChildComponent<UILabel>("CurrCoin");
        m_addCoin = GetChildComponent<UILabel>("AddCoin");
        tweenMask = GetChildComponent<TweenAlpha>("Mask");
        tweenPig = m_stateBoards[0].GetComponent<TweenPosition>();
    }

    public override void OnShow()
    {
        m_addCoin.gameObject.SetActive(false);
        if (PiggyManager.Instance.ThisLevelCanOpen)
        {
            SetMask(false);
            SetBoardState(1);
            // The flag is cleared right away so the GetNew board shows only once per time it is
            // set.
            PiggyManager.Instance.ThisLevelCanOpen = false;
            switch (PiggyManager.Instance.CurrType)
            {
                case PiggyType.Level1:
                    m_getNewLable.text = Localization.Get("Piggy_Tip_GetNew1");
                    break;
                case PiggyType.Level2:
                    m_getNewLable.text = Localization.Get("Piggy_Tip_GetNew2");
                    break;
                case PiggyType.Level3:
                    m_getNewLable.text = Localization.Get("Piggy_Tip_GetNew3");
                    break;
            }
        }
        else
        {
            SetMask(true);
            SetBoardState(0);
            
            m_currCoin.GetComponent<NumberDrawer>().SetNumberRapid(PiggyManager.Instance.CurrCoin);
            m_starCount = 0;
            // Scans the thresholds from the highest down and keeps the first one reached; with
            // progress 5000 and StarScore {1000, 3000, 8000}, index 1 matches and the count is 2,
            // and reaching none leaves 0.
            for (int i = 2; i >= 0; i--)
            {
                if (GameLogic.Singleton.GetProgress()>=GlobalVars.CurStageData.StarScore[i])
                {
                    m_starCount = i+1;
                    break;
                }
            }

            if (!PiggyManager.Instance.IsPiggyFull())
            {
                PlayStarsEffect(m_starCount, OnEffectEnd);
            }
            else
            {
                // A full piggy resets the finished-level counter and plays the variant in which no
                // coins are added.
                PiggyManager.Instance.FinishLevelTimes = 0;
                PlayStarsFullEffect(m_starCount, OnEffectEnd);
            }
        }
    }

    void SetMask(bool isActive)
    {
        tweenMask.gameObject.SetActive(isActive);
        if (isActive)
        {
            // Restarts the fade from its first frame on every show rather than leaving it at its
            // end state.
            tweenMask.ResetToBeginning();
            tweenMask.PlayForward();
        }
    }

    void OnEffectEnd()
    {
        UIWindowManager.Singleton.GetUIWindow<UIGameHead>().HideWindow(true);
        // The retry popup follows half a second after the game head is hidden.
        Timer.AddDelayFunc(0.5f, PopUpRetryUI);
    }

    public void PopUpRetryUI()
    {
        HardStage hardStage = CapsConfig.GetHardStage(GlobalVars.CurStageNum);
        // Offers the devil rewards only after a successful finish of the newest available stage
        // that is not yet finished and has hard-stage data; every other case goes to the retry
        // window.
        if (LocalUser.Current.StageAvailableCount == GlobalVars.CurStageNum
            && LocalUser.Current.FinishedStageCount < GlobalVars.CurStageNum
            && hardStage != null && GameLogic.Singleton.IsStageFinish()
            && GameLogic.Singleton.GetFailReason() == TGameFailReason.None)
        {
            GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIDevilRewards>());
        }
        else
        {
            GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRetry>());
        }
    }

    void SetBoardState(int index)
    {
        for (int i = 0; i < m_stateBoards.Length; i++)
        {
            if (i == index)
            {
                m_stateBoards[i].SetActive(true);
            }
            else
            {
                m_stateBoards[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Timeline: the pig slides in at 0 s, stars fly at 1 s, the coin label updates at 4 s, and the
    /// pig leaves at 5 s, when onFinish runs.
    /// </summary>
    void PlayStarsEffect(int stars, Action onFinish)
    {
        UIWindowManager.Singleton.GetUIWindow<UIGameHead>().ShowWindow();
        currStarCount = 0;
        tweenPig.from = new Vector3(-600, 0);
        tweenPig.to = Vector3.zero;
        tweenPig.ResetToBeginning();
        tweenPig.PlayForward();

        Timer.AddDelayFunc(1, () =>
        {
            Vector3[] starsPos = UIWindowManager.Singleton.GetUIWindow<UIGameHead>().GetStarsPosition();

            Vector2 posFrom = Vector3.zero;
            Vector2 posTo = UIToolkits.GetUIObjectScreenPos(m_coinTo, CurCamera);

            for (int i = 0; i < stars; i++)
            {
                posFrom = UIToolkits.GetUIObjectScreenPos(starsPos[i], CurCamera);
                if (PiggyManager.Instance.IsPiggyFull())
                {
                    // Fullness is checked again for each star, because earlier iterations have
                    // already added coins; once full, the remaining stars only spray coins.
                    FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISIngleSprite, "slot-star-star-big", "ItemToPiggy", "ScoreGetStar" + i,
                    posFrom, posTo, 0, i * 0.4f, () => { CoinFullEffect(); });
                }
                else
                {
                    // Stars leave 0.4 s apart, and each arrival raises the landed count and shows
                    // the coin value for that many stars.
                    FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISIngleSprite, "slot-star-star-big", "ItemToPiggy", "ScoreGetStar" + i,
                    posFrom, posTo, 0, i * 0.4f, () =>
                    {
                        currStarCount++;
                        m_addCoin.text = "+" + PiggyManager.Instance.GetStarsToCoin(currStarCount);

                        PlayLabelEffect();

                    });

                    // The coin is added when the star is scheduled, not when it lands, so the
                    // threshold checks below already see the new total.
                    PiggyManager.Instance.AddCoinToPiggy(1);
                }
            }
            // Reaching the open threshold plays the item effect only once, latched by
            // AlreadyMinCoin; after that, only becoming full plays it again, showing the remaining
            // items.
            if (PiggyManager.Instance.IsCanOpen() && !PiggyManager.Instance.AlreadyMinCoin)
            {
                PlayItemEffect(false);
                PiggyManager.Instance.AlreadyMinCoin = true;
            }
            else if (PiggyManager.Instance.IsPiggyFull())
            {
                PlayItemEffect(true);
                if (PiggyManager.Instance.CurrType != PiggyType.Free)
                {
                    // Paid piggies that become full queue the UIPiggyPush window for the map with
                    // the value 5.
                    PiggyManager.Instance.PushOnFull = true;
                    MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIPiggyPush>(), 5);
                }
            }
        });

        Timer.AddDelayFunc(4, () =>
        {
            // Runs after every star has landed, so the counter shows the final coin total.
            m_currCoin.GetComponent<NumberDrawer>().SetNumber(PiggyManager.Instance.CurrCoin);
        });

        Timer.AddDelayFunc(5, () =>
        {
            tweenPig.from = Vector3.zero;
            tweenPig.to = new Vector3(600, 0);
            tweenPig.ResetToBeginning();
            tweenPig.PlayForward();

            if (onFinish != null)
            {
                onFinish();
            }
        });
    }

    /// <summary>
    /// Same slide in and out as PlayStarsEffect, but no coins are added: stars leave 0.2 s apart,
    /// each landing sprays a coin, and the "coin full" text pops at 3 s.
    /// </summary>
    void PlayStarsFullEffect(int stars, Action onFinish)
    {
        UIWindowManager.Singleton.GetUIWindow<UIGameHead>().ShowWindow();
        tweenPig.from = new Vector3(-600, 0);
        tweenPig.to = Vector3.zero;
        tweenPig.ResetToBeginning();
        tweenPig.PlayForward();

        Timer.AddDelayFunc(1, () =>
        {
            Vector3[] starsPos = UIWindowManager.Singleton.GetUIWindow<UIGameHead>().GetStarsPosition();

            Vector2 posFrom = Vector3.zero;
            Vector2 posTo = UIToolkits.GetUIObjectScreenPos(m_coinTo, CurCamera);

            for (int i = 0; i < stars; i++)
            {
                posFrom = UIToolkits.GetUIObjectScreenPos(starsPos[i], CurCamera);
                FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISIngleSprite, "slot-star-star-big", "ItemToPiggy", "ScoreGetStar" + i,
                    posFrom, posTo, 0, i *0.2f, () => { CoinFullEffect(); });
            }
        });

        m_addCoin.text = Localization.Get("Piggy_CoinFull");
        Timer.AddDelayFunc(3, () =>
        {
            PlayLabelEffect();
        });

        Timer.AddDelayFunc(5, () =>
        {
            tweenPig.from = Vector3.zero;
            tweenPig.to = new Vector3(600, 0);
            tweenPig.ResetToBeginning();
            tweenPig.PlayForward();

            if (onFinish != null)
            {
                onFinish();
            }
        });
    }

    void CoinFullEffect()
    {
        Vector2 posFrom = UIToolkits.GetUIObjectScreenPos(m_coinTo, CurCamera);
        // Random.Range with int arguments excludes the upper bound, so the target is one of
        // FullTo1 to FullTo5.
        int rand = UnityEngine.Random.Range(1, 6);
        Vector2 posTo = UIToolkits.GetUIObjectScreenPos(GetChildComponent<Transform>("FullTo" + rand), CurCamera);
        FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISIngleSprite, "slot-star-star-big", "PiggyCoinFull", "ScoreGetStar",
                   posFrom, posTo, 0.3f, 0, null);
    }

    void PlayItemEffect(bool isFull)
    {
        Dictionary<PurchasedItem, int> items = PiggyManager.Instance.GetRewardItem();
        // When full, only the items beyond the can-open set fly in; with items {A:3} and can-open
        // {A:1}, two of A fly.
        if (isFull)
        {
            Dictionary<PurchasedItem, int> canOpenItem = PiggyManager.Instance.GetCanOpenRewardItem();
            Dictionary<PurchasedItem, int> reminderItem = new Dictionary<PurchasedItem, int>();
            foreach (var item in items)
            {
                if (canOpenItem.ContainsKey(item.Key))
                {
                    reminderItem.Add(item.Key, item.Value - canOpenItem[item.Key]);
                }
                else
                {
                    reminderItem.Add(item.Key, item.Value);
                }
            }
            items = reminderItem;
        }

        Vector2 posFrom = Vector3.zero;
        Vector2 posTo = UIToolkits.GetUIObjectScreenPos(m_coinTo, CurCamera);
        foreach (var item in items)
        {
            // One sprite flies per unit of count, each from a random ItemFrom1 to ItemFrom5
            // anchor, with delays of 0.2 s that restart for every item type.
            for (int i = 0; i < item.Value; i++)
            {
                int rand = UnityEngine.Random.Range(1, 6);
                posFrom = UIToolkits.GetUIObjectScreenPos(GetChildComponent<Transform>("ItemFrom" + rand), CurCamera);
                FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISIngleSprite, item.Key.ToString(), "ItemToPiggy", "ScoreGetStar",
                   posFrom, posTo, 0, i * 0.2f, null);
            }
        }
    }

    /// <summary>
    /// Pops the add-coin label up and scales it back down 0.8 s later.
    /// </summary>
    void PlayLabelEffect()
    {
        m_addCoin.gameObject.SetActive(true);
        m_addCoin.GetComponent<TweenScale>().PlayForward();
        Timer.AddDelayFunc(0.8f, () =>
        {
            m_addCoin.GetComponent<TweenScale>().PlayReverse();
        });
    }
}
