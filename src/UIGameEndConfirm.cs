/*
 * Confirmation popup shown when a game ends, offering to continue by paying or by watching a video
 * ad, or to close. OnCreate caches child widgets and routes the three buttons to private handlers,
 * which forward to callbacks stored by SetButtonEvent. The caller picks one of three boards with
 * ShowNormal, ShowCollection or ShowFestival and seeds the video cooldown with SetVideoState. Once
 * the show effect ends, the video button is enabled or disabled from ad availability and elapsed
 * cooldown, and OnUpdate keeps the countdown label current and re-enables the button when the
 * cooldown runs out.
 */
using UnityEngine;

public class UIGameEndConfirm : UIWindow
{
    /// <summary>
    /// Energy sprites and their foreground overlays share indices; OnCreate fills both from
    /// children SpriteEnergy1 to SpriteEnergy3.
    /// </summary>
    UISprite[] spriteEnergys = new UISprite[3];
    UISprite[] spriteEnergysFG = new UISprite[3];
    private Transform normalBoard;
    private Transform collectionBoard;
    private Transform festivalBoard;

    private UIButton buttonPlayWithPay;
    private UIButton buttonPlayWithVideo;
    private UIButton buttonClose;
    private UISprite normalItemIcon;
    private UILabel normalItemCount;
    private UISprite collectItemIcon;
    private UILabel collectItemCount;
    private UILabel labelPrice;
    private UILabel labelVideo;
    private UILabel labelWatch;
    private UILabel labelFestivalDes;

    private EventDelegate.Callback onClickPay;
    private EventDelegate.Callback onClickVideo;
    private EventDelegate.Callback onClickClose;

    /// <summary>
    /// Reset in OnShow, these make each pay or video callback fire at most once per showing,
    /// however often the button is tapped.
    /// </summary>
    private bool isClickPay = false;
    private bool isClickVideo = false;

    /// <summary>
    /// Cooldown in minutes; the code multiplies it by 60 before comparing with seconds from
    /// Timer.GetSysTimeSinceStartUp.
    /// </summary>
    private int watchVideoCD;
    /// <summary>
    /// A value of 0 means no earlier watch, which skips the cooldown check in OnShowEffectPlayOver.
    /// </summary>
    private float lastWatchVideoTime;
    private string videoId;
    public override void OnCreate()
    {
        base.OnCreate();
        normalBoard = this.GetChildComponent<Transform>("NormalBoard");
        collectionBoard = this.GetChildComponent<Transform>("CollectionBoard");
        festivalBoard = this.GetChildComponent<Transform>("FestivalBoard");
        normalItemIcon = this.GetChildComponent<UISprite>("NormalItemIcon");
        normalItemCount = this.GetChildComponent<UILabel>("NormalItemCount");
        collectItemIcon = this.GetChildComponent<UISprite>("CollectItemIcon");
        collectItemCount = this.GetChildComponent<UILabel>("CollectItemCount");

        buttonClose = this.GetChildComponent<UIButton>("ButtonClose");
        AddChildComponentMouseClick("ButtonClose", OnClickClose);
        buttonPlayWithPay = this.GetChildComponent<UIButton>("PlayOnWithPayBtn");
        AddChildComponentMouseClick("PlayOnWithPayBtn", OnClickPlayWithPay);
        buttonPlayWithVideo = this.GetChildComponent<UIButton>("PlayOnWithVideo");
        AddChildComponentMouseClick("PlayOnWithVideo", OnClickPlayWithVideo);

        labelPrice = this.GetChildComponent<UILabel>("LabelPrice");
        labelVideo = this.GetChildComponent<UILabel>("LabelVideo");
        labelWatch = this.GetChildComponent<UILabel>("LabelWatch");
        labelFestivalDes = this.GetChildComponent<UILabel>("LabelFestivalDes");

        for (int i = 0; i < spriteEnergys.Length; i++)
        {
            spriteEnergys[i] = this.GetChildComponent<UISprite>(string.Format("SpriteEnergy{0}", i + 1));
            if (spriteEnergys[i] != null)
            {
                spriteEnergysFG[i] = UIToolkits.FindComponent<UISprite>(spriteEnergys[i].transform, "Sprite");
            }
        }
    }
    public override void OnShow()
    {
        base.OnShow();
        isClickPay = false;
        isClickVideo = false;

        // The video button stays inactive until OnShowEffectPlayOver decides its state.
        buttonPlayWithVideo.enabled = false;
    }
    public override void OnShowEffectPlayOver(string effectName)
    {
        base.OnShowEffectPlayOver(effectName);

        // Replaces the cooldown passed to SetVideoState with the server flag value.
        watchVideoCD = ServerFlag.Instance.GetIntFlag("WatchDownInterval");

        if (GlobalVars.Ads.CanPlayVideo(videoId))
        {
            // Example: a cooldown of 5 gives 300 s; last watch at 1000 and now 1250 gives 250, not
            // above 300, so the button is disabled and the countdown label shows.
            if (lastWatchVideoTime == 0 || Timer.GetSysTimeSinceStartUp() - lastWatchVideoTime > watchVideoCD * 60)
            {
                buttonPlayWithVideo.SetState(UIButtonColor.State.Normal, true);
                buttonPlayWithVideo.enabled = true;
                labelVideo.gameObject.SetActive(false);
                labelWatch.gameObject.SetActive(true);
            }
            else
            {
                buttonPlayWithVideo.SetState(UIButtonColor.State.Disabled, true);
                buttonPlayWithVideo.enabled = false;
                labelVideo.gameObject.SetActive(true);
                labelWatch.gameObject.SetActive(false);
            }
            labelPrice.text = "90";
        }
        else
        {
            buttonPlayWithVideo.SetState(UIButtonColor.State.Disabled, true);
            buttonPlayWithVideo.enabled = false;
            labelVideo.gameObject.SetActive(false);
            labelPrice.text = "90";
        }
        labelWatch.text = "观看广告";
    }
    public override void OnUpdate()
    {
        base.OnUpdate();
        if (uiWindowState == UIWindowStateEnum.Show)
        {
            // Remaining seconds, for example 300 - 250 = 50; it goes negative once the cooldown
            // has passed, and the int cast truncates it for the label.
            float watchVideoRes = watchVideoCD * 60 - (Timer.GetSysTimeSinceStartUp() - lastWatchVideoTime);
            labelVideo.text = StringHelper.GetTimeCountDownString((int)watchVideoRes);
            // This only turns the button on; it never disables it again while shown.
            if (watchVideoRes <= 0 && GlobalVars.Ads.CanPlayVideo(videoId))
            {
                buttonPlayWithVideo.SetState(UIButtonColor.State.Normal, true);
                buttonPlayWithVideo.enabled = true;
                labelVideo.gameObject.SetActive(false);
                labelWatch.gameObject.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Tapping invokes the video callback once and then latches isClickVideo until the next OnShow.
    /// </summary>
    void OnClickPlayWithVideo()
    {
        if (!isClickVideo)
        {
            if (onClickVideo != null)
            {
                onClickVideo();
            }
            isClickVideo = true;
        }
    }
    /// <summary>
    /// Tapping invokes the pay callback once and then latches isClickPay until the next OnShow.
    /// </summary>
    void OnClickPlayWithPay()
    {
        if (!isClickPay)
        {
            if (onClickPay != null)
            {
                onClickPay();
            }
            isClickPay = true;
        }
    }
    public void OnClickClose()
    {
        // The popup closes before the caller's close callback runs.
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);

        if (onClickClose != null)
        {
            onClickClose();
        }
    }
    /// <summary>
    /// Shows the normal board with the target colour's icon and count; under the ToyCrush skin the
    /// icon's local x offset depends on whether the language is Chinese.
    /// </summary>
    public void ShowNormal(TBlockColor color, int count)
    {
        SetFestivalActive(false);
        collectionBoard.gameObject.SetActive(false);
        normalBoard.gameObject.SetActive(true);
        normalItemIcon.spriteName = GameUitil.CollectColorToIcon(color);

        normalItemCount.text = string.Format("只要收集 {0}          就成功了", count);

        if (GameEnviroment.Instance.CurSkin == SkinName.ToyCrush)
        {
            if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
            {
                normalItemIcon.transform.localPosition = new Vector3(-78, 124, 0);
            }
            else
            {
                normalItemIcon.transform.localPosition = new Vector3(-120, 124, 0);
            }
        }
    }
    /// <summary>
    /// Shows the collection board with the colour's icon and a bare count.
    /// </summary>
    public void ShowCollection(TBlockColor color, int count)
    {
        SetFestivalActive(false);
        normalBoard.gameObject.SetActive(false);
        collectionBoard.gameObject.SetActive(true);
        collectItemIcon.spriteName = GameUitil.CollectColorToIcon(color);
        collectItemCount.text = count.ToString();
    }
    /// <summary>
    /// The message depends on whether activity energy is above 1.
    /// </summary>
    public void ShowFestival()
    {
        SetFestivalActive(true);
        normalBoard.gameObject.SetActive(false);
        collectionBoard.gameObject.SetActive(false);
        if (FestivalManager.Instance.GetActivityEnergy() > 1)
        {
            labelFestivalDes.text = "如果现在退出将损失一颗圣诞糖果，确定退出吗？";
        }
        else
        {
            labelFestivalDes.text = "如果现在退出需要等待2小时并且将从第一关开始重来，确定退出吗？";
        }

        // With energy E, the first E-1 slots get the full sprite and a hidden overlay, and the
        // rest go gray with the overlay opaque; for E = 3, slots 0 and 1 are full and slot 2 is
        // gray.
        for (int i = 0; i < spriteEnergys.Length; i++)
        {
            if (i < FestivalManager.Instance.GetActivityEnergy() - 1)
            {
                spriteEnergysFG[i].alpha = 0;
                spriteEnergys[i].spriteName = "christmas_candy_small";
            }
            else
            {
                spriteEnergysFG[i].alpha = 1;
                spriteEnergys[i].spriteName = "christmas_candy_small_gray";
            }
        }
    }
    /// <summary>
    /// Any callback may be null; the handlers check before invoking.
    /// </summary>
    public void SetButtonEvent(EventDelegate.Callback clickClose, EventDelegate.Callback clickPay, EventDelegate.Callback clickVideo)
    {
        onClickClose = clickClose;
        onClickPay = clickPay;
        onClickVideo = clickVideo;
    }
    /// <summary>
    /// Call this before the show effect ends, since OnShowEffectPlayOver reads these values; the
    /// cooldown passed here is then overwritten by the server flag.
    /// </summary>
    public void SetVideoState(float lastWatchVideoTime, int watchVideoCD, string videoId)
    {
        this.lastWatchVideoTime = lastWatchVideoTime;
        this.watchVideoCD = watchVideoCD;
        this.videoId = videoId;
    }

    private void SetFestivalActive(bool active)
    {
        // The null check lets layouts without a FestivalBoard child use this window.
        if (festivalBoard != null)
        {
            festivalBoard.gameObject.SetActive(active);
        }
    }
}
