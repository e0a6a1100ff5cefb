/*
 * The HUD over the map and the levels (base of CookyHudManager). It is not built by
 * UIWindowManager: the application puts the UIPerfab/UIHud layout under NGUIRootUI/CenterAnchor,
 * names it "UIHud", and then constructs the HUD, which takes that object and calls InitMenu.
 * The HUD holds the main button with its pop-out menu (MainMenu and the menu buttons, each with a
 * TweenPosition), the item boards along the top (shown per SetShowItem, each with a Num label and
 * an Icon sprite), the heart board, and the left and right side menus of the map. Update runs
 * OnUpdate each frame while the HUD is shown and refreshes the hearts and numbers once a second.
 * The fly helpers grant and fly rewards to the boards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HudManager : UIWindow
{
    public static HudManager Instance;

    /// <summary>Boards shown by SetShowItem, in its parameter order.</summary>
    private static readonly string[] ItemBoardNames =
    {
        "StarItem", "MapStarItem", "ReputationItem", "PetPointItem", "HeartBtn", "RubyItem", "GoldItem", "EnergyItem"
    };

    private const int StarIndex = 0;
    private const int ReputationIndex = 2;
    private const int PetPointIndex = 3;
    private const int GoldIndex = 6;

    public UISprite Heart;

    public bool m_bShowMainMenu;

    protected bool m_bShowFakeHeart;

    protected TweenPosition m_mainMenu;
    protected UIButton m_mainBtn;
    protected UIButton m_achivementBtn;
    protected UIButton m_bagBtn;
    protected UIButton m_settingBtn;
    protected UIButton m_musicBtn;
    protected UIButton m_soundBtn;
    protected UIButton m_outBtn;
    protected UIButton m_helpBtn;
    protected UIButton m_addHeartBtn;
    protected Transform m_maxHeart;
    protected Transform m_flyBag;
    protected Transform m_giftBoard;

    private Transform[] m_itemBoards;
    private Transform m_leftMenu;
    private Transform m_rightMenu;
    private int m_flyingCount;
    private float m_refreshTime;

    public HudManager()
    {
        Instance = this;
        prefabName = "UIHud";
        mUIObject = GameObject.Find("UIHud");
        uiWindowState = UIWindowStateEnum.Show;
        InitMenu();
    }

    public bool IsMainMuneShowingExtend
    {
        get { return m_bShowMainMenu; }
    }

    protected virtual void InitMenu()
    {
        m_mainMenu = GetChildComponent<TweenPosition>("MainMenu");
        m_mainBtn = GetChildComponent<UIButton>("MainBtn");
        m_achivementBtn = GetChildComponent<UIButton>("AchivementBtn");
        m_bagBtn = GetChildComponent<UIButton>("BagBtn");
        m_settingBtn = GetChildComponent<UIButton>("SettingBtn");
        m_musicBtn = GetChildComponent<UIButton>("MusicBtn");
        m_soundBtn = GetChildComponent<UIButton>("SoundBtn");
        m_outBtn = GetChildComponent<UIButton>("OutBtn");
        m_helpBtn = GetChildComponent<UIButton>("HelpBtn");
        m_addHeartBtn = GetChildComponent<UIButton>("AddHeartBtn");
        Heart = GetChildComponent<UISprite>("Heart");
        m_maxHeart = GetChildComponent<Transform>("MaxHeart");
        m_flyBag = GetChildComponent<Transform>("FlyBag");
        m_giftBoard = GetChildComponent<Transform>("GiftBoard");
        m_leftMenu = GetChildComponent<Transform>("LeftMenu");
        m_rightMenu = GetChildComponent<Transform>("RightMenu");
        m_itemBoards = new Transform[ItemBoardNames.Length];
        for (int i = 0; i < ItemBoardNames.Length; i++)
        {
            m_itemBoards[i] = GetChildComponent<Transform>(ItemBoardNames[i]);
        }

        AddChildComponentMouseClick("MainBtn", OnMainBtn);
        AddChildComponentMouseClick("OutBtn", OnQuitClicked);
        AddChildComponentMouseClick("MusicBtn", OnMusicBtn);
        AddChildComponentMouseClick("SoundBtn", OnSoundBtn);
        AddChildComponentMouseClick("SettingBtn", () =>
        {
            ShowMainMenuItem(m_musicBtn.GetComponent<TweenPosition>());
            ShowMainMenuItem(m_soundBtn.GetComponent<TweenPosition>());
        });
        AddChildComponentMouseClick("HelpBtn", OnHelpBtn);
        AddChildComponentMouseClick("BagBtn", () => PopUp(UIWindowManager.Singleton.GetUIWindow<UIBaggage>()));
        AddChildComponentMouseClick("AchivementBtn", () => PopUp(UIWindowManager.Singleton.GetUIWindow<UIArchivement>()));
        AddChildComponentMouseClick("AddHeartBtn", () => PopUp(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>()));
        AddChildComponentMouseClick("BlockerBtn", () => PopUp(UIWindowManager.Singleton.GetUIWindow<UIBlockerSelector>()));
        AddChildComponentMouseClick("MissionBtn", () => PopUp(UIWindowManager.Singleton.GetUIWindow<UIMission>()));
        AddChildComponentMouseClick("SocialBtn", () => UIWindowManager.Singleton.GetUIWindow<UISocial>().ShowSocialUI());
        AddChildComponentMouseClick("StoreBtn", () => BaseApplication.BaseSingleton.mCurGameState.PopUpStoreUI(UIStore.StoreTab.COIN, false));
        AddChildComponentMouseClick("MyInfoBtn", OnClickMyInfo);
        AddChildComponentMouseClick("ChallengeBtn", OnChallengeBtnClick);
        AddChildComponentMouseClick("DevelopBtn", () => PopUp(UIWindowManager.Singleton.GetUIWindow<UIDevelopControl>()));
    }

    private static void PopUp(UIWindow window)
    {
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(window);
    }

    private static bool InGame()
    {
        return GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
            || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
            || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle;
    }

    public void Update()
    {
        if (!Visible)
        {
            return;
        }
        OnUpdate();
        m_refreshTime += Time.deltaTime;
        if (m_refreshTime >= 1f)
        {
            m_refreshTime = 0f;
            RefreshHeart();
            if (m_flyingCount == 0)
            {
                UpdateItems(true);
            }
        }
    }

    #region menu

    public void OnMainBtn()
    {
        if (m_bShowMainMenu)
        {
            OnShowMenu(false);
            if (InGame())
            {
                GameLogic.Singleton.ResumeGame();
            }
        }
        else
        {
            OnShowMenu(true);
        }
    }

    protected virtual void OnShowMenu(bool forward)
    {
        m_bShowMainMenu = forward;
        RefreshIcons();
        if (forward)
        {
            m_mainMenu.gameObject.SetActive(true);
            PlayForward(m_mainMenu);
        }
        else
        {
            m_mainMenu.PlayReverse();
            EventDelegate.Set(m_mainMenu.onFinished, () =>
            {
                if (!m_bShowMainMenu)
                {
                    m_mainMenu.gameObject.SetActive(false);
                }
            });
        }
    }

    protected void PlayForward(UITweener tweener)
    {
        tweener.onFinished.Clear();
        tweener.tweenFactor = 0f;
        tweener.PlayForward();
    }

    public void ShowMainMenuItem(TweenPosition item)
    {
        item.gameObject.SetActive(true);
        PlayForward(item);
    }

    public void HideMainMenuItem(TweenPosition item, Action callback = null)
    {
        item.PlayReverse();
        EventDelegate.Set(item.onFinished, () =>
        {
            item.gameObject.SetActive(false);
            if (callback != null)
            {
                callback();
            }
        });
    }

    /// <summary>Closes the pop-out menu at once, with its buttons.</summary>
    public void HideAllExtendBtn()
    {
        m_bShowMainMenu = false;
        UIButton[] buttons = { m_achivementBtn, m_bagBtn, m_settingBtn, m_musicBtn, m_soundBtn, m_outBtn, m_helpBtn };
        foreach (UIButton button in buttons)
        {
            button.gameObject.SetActive(false);
        }
        m_mainMenu.gameObject.SetActive(false);
    }

    public void OnQuitClicked()
    {
        if (m_bShowMainMenu)
        {
            OnShowMenu(false);
        }
        if (InGame())
        {
            GameState.Instance.PopUpQuitGameUI();
        }
        else
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.CreateWindow<UIQuitConfirm>());
        }
    }

    private void OnMusicBtn()
    {
        GlobalVars.UseMusic = !GlobalVars.UseMusic;
        DB.SetInt("Music", GlobalVars.UseMusic ? 1 : 0);
        SingletonMonoBehaviour<AudioController>.Instance.musicEnabled = GlobalVars.UseMusic;
        RefreshIcons();
    }

    private void OnSoundBtn()
    {
        GlobalVars.UseSFX = !GlobalVars.UseSFX;
        DB.SetInt("SFX", GlobalVars.UseSFX ? 1 : 0);
        RefreshIcons();
    }

    /// <summary>Shows the level's goals again.</summary>
    private void OnHelpBtn()
    {
        OnMainBtn();
        UIStageTarget target = UIWindowManager.Singleton.GetUIWindow<UIStageTarget>();
        target.Mode = UIStageTarget.TargetMode.StageTarget;
        target.ShowWindow(() => Timer.AddDelayFunc(1.5f, () => target.HideWindow(true)));
    }

    public void OnClickMyInfo()
    {
        UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId();
    }

    /// <summary>Opens the challenge; the list joins a room if need be and loads that room's ranking.</summary>
    public void OnChallengeBtnClick()
    {
        LoginState.Instance.PopChallengeListUI();
        UIChallengeList list = UIWindowManager.Singleton.GetUIWindow<UIChallengeList>();
        if (list.Visible)
        {
            list.InitCloudData();
            list.ShowWindowRefresh();
        }
    }

    #endregion

    #region boards

    /// <summary>Shows exactly the chosen item boards and hides the side menus (a window is over the HUD).</summary>
    public void SetShowItem(bool star, bool mapstar, bool reputation, bool petpoint, bool heart, bool ruby, bool gold, bool energy)
    {
        bool[] show = { star, mapstar, reputation, petpoint, heart, ruby, gold, energy };
        for (int i = 0; i < m_itemBoards.Length; i++)
        {
            UIToolkits.SetActive(m_itemBoards[i], show[i]);
        }
        UIToolkits.SetActive(m_leftMenu, false);
        UIToolkits.SetActive(m_rightMenu, false);
        UpdateItems(true);
    }

    /// <summary>Hides the item boards and side menus, and also the main button unless told to keep it.</summary>
    public void HideAllItem(bool bHideMainBtn = true)
    {
        SetShowItem(false, false, false, false, false, false, false, false);
        if (bHideMainBtn)
        {
            if (m_bShowMainMenu)
            {
                HideAllExtendBtn();
            }
            m_mainBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>Only the main button (pause in a level), as in a level or on a screen other than the map.</summary>
    public void JustShowMainMenu()
    {
        HideAllItem(false);
        m_mainBtn.gameObject.SetActive(true);
        RefreshIcons();
    }

    /// <summary>The map HUD: main button, stars, hearts, coins and the side menus.</summary>
    public void ShowMapItems()
    {
        SetShowItem(true, false, false, false, true, false, true, false);
        m_mainBtn.gameObject.SetActive(true);
        UIToolkits.SetActive(m_leftMenu, true);
        UIToolkits.SetActive(m_rightMenu, true);
        RefreshIcons();
        RefreshHeart();
        RefreshLeftOrRightMenu();
    }

    public void UpdateItems(bool immediately)
    {
        if (!immediately && m_flyingCount > 0)
        {
            return;
        }
        SetItemNum(StarIndex, LocalUser.Current.TotalStar);
        SetItemNum(ReputationIndex, LocalUser.Current.Reputation);
        SetItemNum(PetPointIndex, LocalUser.Current.PetPoint);
        SetItemNum(GoldIndex, LocalUser.Current.Coins);
    }

    private void SetItemNum(int index, int num)
    {
        if (m_itemBoards[index] != null)
        {
            UILabel label = m_itemBoards[index].FindComponent<UILabel>("Num");
            if (label != null)
            {
                label.text = num.ToString();
            }
        }
    }

    public void ShowFakeHeart(bool show)
    {
        m_bShowFakeHeart = show;
        RefreshHeart();
    }

    public Transform GetHudTransform(string name)
    {
        return GetChildComponent<Transform>(name);
    }

    /// <summary>The HUD's buttons take touches again.</summary>
    public void OpenCollider()
    {
        EnableColliders(true);
    }

    public void HideCollider()
    {
        EnableColliders(false);
    }

    /// <summary>Shows num on the board's Count badge (hidden at 0) and lights its Tip when there is something to take.</summary>
    public void SetHudButtonState(Transform board, int num, bool highlight = false)
    {
        UILabel count = board.FindComponent<UILabel>("Count");
        if (count != null)
        {
            count.text = num.ToString();
            count.gameObject.SetActive(num > 0);
        }
        Transform tip = board.FindChild("Tip");
        UIToolkits.SetActive(tip, num > 0 || highlight);
    }

    /// <summary>Stacks the shown boards of each side menu from the top, without gaps.</summary>
    public void RefreshButtonPosition()
    {
        Transform[] menus = { m_leftMenu, m_rightMenu };
        foreach (Transform menu in menus)
        {
            if (menu == null)
            {
                continue;
            }
            int shown = 0;
            for (int i = 0; i < menu.childCount; i++)
            {
                Transform board = menu.GetChild(i);
                if (board.gameObject.activeSelf)
                {
                    board.LocalPositionY(-110f * shown);
                    shown++;
                }
            }
        }
    }

    protected virtual void RefreshHeart()
    {
        HeartManager.RefreshHeart();
        UIToolkits.SetActive(m_addHeartBtn, true);
    }

    protected virtual void RefreshIcons()
    {
    }

    /// <summary>The side menus' buttons; the developers' panel button shows in a build with OpenDevModeOnMobile.</summary>
    protected virtual void RefreshLeftOrRightMenu()
    {
        RefreshRiddleBtn();
        RefreshVideoADBtn();
        UIToolkits.SetActive(GetChildComponent<Transform>("DevelopBtn"), GameEnviroment.Instance.OpenDevModeOnMobile);
    }

    protected virtual void RefreshRiddleBtn()
    {
    }

    protected virtual void RefreshVideoADBtn()
    {
    }

    #endregion

    #region fly effects

    /// <summary>Flies up to five coins or pet points from a UI object (none when there is no object) to their board; returns how long that takes.</summary>
    public float PlayFlyEffect(HudFlyEffect effect, Component from, int num = 1)
    {
        Transform board = m_itemBoards[effect == HudFlyEffect.Gold ? GoldIndex : PetPointIndex];
        if (board == null || from == null)
        {
            return 0f;
        }
        UISprite icon = board.FindComponent<UISprite>("Icon");
        Camera camera = CurCamera;
        Vector2 fromPos = from.transform.GetUIObjectScreenPos(camera);
        Vector2 toPos = board.GetUIObjectScreenPos(camera);
        int count = Mathf.Clamp(num, 1, 5);
        float longest = 0f;
        m_flyingCount += count;
        for (int i = 0; i < count; i++)
        {
            float time = FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, icon != null ? icon.spriteName : effect.ToString(),
                fromPos, toPos, 0f, 0.1f * i, () =>
                {
                    m_flyingCount--;
                    UpdateItems(m_flyingCount == 0);
                });
            longest = Mathf.Max(longest, time + 0.1f * i);
        }
        return longest;
    }

    public virtual void FlyItem(PurchasedItem item, Transform from, int num, Action endCb = null)
    {
    }

    public virtual void PlayFlyItem(PurchasedItem item, Transform from, int num, Action endCb = null)
    {
        if (item == PurchasedItem.Item_InfiniteHeart)
        {
            FlyItem(item, from, num, endCb);
        }
    }

    public virtual void PlayFlyItems(List<PurchasedItem> items, List<Transform> froms, List<int> nums, Action endCb)
    {
        for (int i = 0; i < items.Count; i++)
        {
            PlayFlyItem(items[i], froms[i], nums[i], i == items.Count - 1 ? endCb : null);
        }
    }

    /// <summary>Grants the rewards and flies them to the HUD from one object.</summary>
    public void PlayFlyRewards(GameRewards rewards, Transform from, Action callback, float delay = 0f)
    {
        Transform[] froms = new Transform[rewards.Items.Count];
        for (int i = 0; i < froms.Length; i++)
        {
            froms[i] = from;
        }
        PlayFlyRewards(rewards, froms, callback, delay);
    }

    /// <summary>
    /// Grants the rewards (coins, pet points, items, gift bags) and, after delay seconds, flies
    /// reward i from froms[i]; the callback runs when the flights are over.
    /// </summary>
    public void PlayFlyRewards(GameRewards rewards, Transform[] froms, Action callback = null, float delay = 0f)
    {
        List<KeyValuePair<GameRewards.RewardValue, Transform>> flights = new List<KeyValuePair<GameRewards.RewardValue, Transform>>();
        GrantRewards(rewards, froms.Length > 0 ? froms[0] : null, froms, flights);
        float longest = 0f;
        foreach (KeyValuePair<GameRewards.RewardValue, Transform> flight in flights)
        {
            longest = Mathf.Max(longest, flight.Key.Type == GameRewardType.Item ? 1.5f : 1f);
        }
        Timer.AddDelayFunc(delay, () =>
        {
            foreach (KeyValuePair<GameRewards.RewardValue, Transform> flight in flights)
            {
                GameRewards.RewardValue reward = flight.Key;
                if (flight.Value == null)
                {
                    continue;
                }
                if (reward.Type == GameRewardType.Gold)
                {
                    PlayFlyEffect(HudFlyEffect.Gold, flight.Value, reward.Value);
                }
                else if (reward.Type == GameRewardType.PetPoint)
                {
                    PlayFlyEffect(HudFlyEffect.PetPoint, flight.Value, reward.Value);
                }
                else
                {
                    PlayFlyItem(reward.ItemId, flight.Value, reward.Value);
                }
            }
        });
        if (callback != null)
        {
            Timer.AddDelayFunc(delay + longest, callback);
        }
    }

    private static void GrantRewards(GameRewards rewards, Transform defaultFrom, Transform[] froms, List<KeyValuePair<GameRewards.RewardValue, Transform>> flights)
    {
        for (int i = 0; i < rewards.Items.Count; i++)
        {
            GameRewards.RewardValue reward = rewards.Items[i];
            Transform from = froms != null && i < froms.Length ? froms[i] : defaultFrom;
            switch (reward.Type)
            {
                case GameRewardType.Gold:
                    PaymentManager.GetInstance().AddCoins(reward.Value, true);
                    break;
                case GameRewardType.PetPoint:
                    PetManager.Singleton.AddPetPoint(reward.Value);
                    break;
                case GameRewardType.Item:
                    GameUserItemManager.Instance.AddItem(reward.ItemId, reward.Value, reward.TimeLimit);
                    break;
                case GameRewardType.Gift:
                    GiftBag bag = CapsConfig.GiftBags.Find(p => p.Id == reward.Value);
                    if (bag != null)
                    {
                        GrantRewards(bag.Rewards, from, null, flights);
                    }
                    continue;
                default:
                    continue;
            }
            flights.Add(new KeyValuePair<GameRewards.RewardValue, Transform>(reward, from));
        }
    }

    /// <summary>Names where the following rewards come from, for the coin and item statistics.</summary>
    public void SubmitRewards(string category, string source)
    {
        GlobalVars.ResourceSource = category + "_" + source;
    }

    /// <summary>Flies a thumbs-up from the praise button, then runs the callback.</summary>
    public void PraiseUser(string userId, UIButton button, Action callback)
    {
        Camera camera = CurCamera;
        Vector2 from = button.transform.GetUIObjectScreenPos(camera);
        Vector2 to = from + new Vector2(0f, 120f);
        FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, "Praise", from, to, 0f, 0f, callback);
    }

    #endregion
}
