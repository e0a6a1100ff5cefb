/*
 * Drives the heads-up panel at the top of a challenge round: the moves left, an animated score, a
 * live rank estimate, up to four collect targets, up to three pet slots with charge bars, and a
 * rewarded-video button that grants a pre-game item. OnCreate binds child widgets by name once.
 * OnShow lays out the targets and pets for the current stage and, after the window's show tween,
 * ShowEffectPlayOver reveals the target counters. Game logic then pushes updates through
 * OnChangeStep, OnChangeProgress, RefreshTarget and the pet methods. OnUpdate eases the displayed
 * score toward its target and swings the collect board like a damped pendulum, and Reset prepares
 * the panel for the next round.
 */
using System;
using System.Linq;

using Ionic.Zlib;

using Newtonsoft.Json;

using UnityEngine;
using Random = System.Random;
using Hashtable = System.Collections.Hashtable;
using UnityEngine.Purchasing;
using UnityEngine.Analytics;



public class UIGameChallengeHead : UIWindow
{
    private GameObject m_collectBoard;

    /// <summary>
    /// Per-target amount compared against GlobalVars.CurStageData.CollectCount; the shown remainder
    /// is CollectCount minus this value, and reaching CollectCount counts as finished.
    /// </summary>
    public int[] m_collectCountToShow = new int[4];

    public UISprite[] m_collectSprite = new UISprite[4];

    public NumberDrawer[] m_collectNum = new NumberDrawer[4];

    private Animation[] m_collectAnim = new Animation[4];

    private Animation[] m_petCollectAnim = new Animation[3];

    private UISprite[] m_collectstateSprite = new UISprite[4];

    private UIButton[] m_pets = new UIButton[3];

    private UISprite[] m_progress = new UISprite[3];

    private UISprite[] m_petCollectImgs = new UISprite[3];

    /// <summary>
    /// World position of the move counter, captured in ShowEffectPlayOver once the show tween has
    /// settled.
    /// </summary>
    public Vector3 m_movePos;

    private TweenScale m_tipScale;

    public NumberDrawer m_moveStep;

    private UILabel m_rankChange;

    private UILabel m_roundLabel;

    private NumberDrawer m_scoreDrawer;

    /// <summary>
    /// True while a pet tip popup is open; set by the pet and slot click handlers and cleared by
    /// HideTip.
    /// </summary>
    public bool IsPopTip;

    private UIButton m_debugBtn;

    private Animation m_stepChangeAnim;

    private Animation m_scoreChangeAnim;

    private GameObject m_hurryStepParticle;

    /// <summary>
    /// Score currently drawn; OnUpdate moves it toward m_targetScore each frame.
    /// </summary>
    private int m_currentScore = 0;

    /// <summary>
    /// Score the display is heading for; set outright by SetChallengeScore and increased by
    /// OnChangeProgress.
    /// </summary>
    private int m_targetScore = 0;

    private UIButton m_coinVideoAdBtn;

    private UIGroupTransform m_groupTrans = null;



    /// <summary>
    /// Current tilt of the collect board in degrees around Z, integrated from m_bottleRotSpeed in
    /// OnUpdate.
    /// </summary>
    private float m_bottleRotZ = 0f;

    private float m_bottleRotSpeed = 0f;

    /// <summary>
    /// Step count from the previous OnChangeStep call, used to detect the exact 6-to-5 transition.
    /// </summary>
    private int m_lastStep = 0;

    /// <summary>
    /// Pre-game item granted by the video ad; picked at random on the first OnShow and kept while
    /// it is not None.
    /// </summary>
    private PurchasedItem m_adsItem = PurchasedItem.None;

    /// <summary>
    /// Set by Reset so that the next ShowEffectPlayOver reveals the target counters with a fly
    /// animation instead of switching them on at once.
    /// </summary>
    private bool m_playTargetAnim = false;

    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    /// <summary>
    /// Updates one target's counter to the remaining amount; e.g. a target of 20 with 15 shown
    /// displays 5 and replays the bounce. Once the shown amount reaches 20 the counter is hidden
    /// and two chained tweens run, the second revealing the state sprite.
    /// </summary>
    public void PlayCollectAnim(int collectIndex)
    {
        m_collectNum[collectIndex].SetNumberRapid(
            GlobalVars.CurStageData.CollectCount[collectIndex] - m_collectCountToShow[collectIndex]);
        if (m_collectCountToShow[collectIndex] >= GlobalVars.CurStageData.CollectCount[collectIndex])
        {
            m_collectNum[collectIndex].SetEnable(false);
            // Restores the icon's scale before the finish tween, so the tween does not start from
            // a scale left mid-way by the bounce animation.
            m_collectSprite[collectIndex].transform.localScale=Vector3.one;
            FlyEffectManager.Singleton.AddTweenerAnim("CollectFinishedTarget", m_collectSprite[collectIndex].transform,
                () =>
                {
                    m_collectSprite[collectIndex].gameObject.SetActive(true);
                    FlyEffectManager.Singleton.AddTweenerAnim("CollectFinished",
                        m_collectstateSprite[collectIndex].transform,
                        () =>
                        {
                            m_collectstateSprite[collectIndex].gameObject.SetActive(true);
                        });
                });
        }
        else
        {
            m_collectAnim[collectIndex].Rewind();
            m_collectAnim[collectIndex].Play();
        }
    }

    /// <summary>
    /// Binds widgets by child name and registers click handlers; the fixed loops fill exactly four
    /// target slots and three pet slots.
    /// </summary>
    public override void OnCreate()
    {
        base.OnCreate();

        this.AddChildComponentMouseClick("EditorBtn", OnEditStageClicked);
        this.AddChildComponentMouseClick("Bottle", () => { AddBottleImpact(10f); });

        // The hurry-step effect starts hidden; OnChangeStep switches it on when few moves remain.
        m_hurryStepParticle = mUIObject.transform.FindChild("Effect_HurryStep").gameObject;
        m_hurryStepParticle.SetActive(false);

        m_collectBoard = mUIObject.transform.FindChild("CollectBoard").gameObject;
        m_scoreDrawer = GetChildComponent<NumberDrawer>("ScoreNumber");
        m_moveStep = GetChildComponent<NumberDrawer>("MoveStep");
        m_stepChangeAnim = m_moveStep.GetComponent<Animation>();
        m_scoreChangeAnim = m_scoreDrawer.GetComponent<Animation>();
        m_rankChange = GetChildComponent<UILabel>("RankChange");
        m_roundLabel = GetChildComponent<UILabel>("RoundLabel");
        m_tipScale = GetChildComponent<TweenScale>("UITip");
        for (int i = 0; i < 4; i++)
        {
            m_collectSprite[i] = GetChildComponent<UISprite>("Collect" + i);
            m_collectNum[i] = GetChildComponent<NumberDrawer>("Collect" + i + "Num");
            m_collectstateSprite[i] = GetChildComponent<UISprite>("Collect" + i + "State");
            m_collectAnim[i] = m_collectSprite[i].GetComponent<Animation>();
        }

        m_groupTrans = GetChildComponent<UIGroupTransform>("CollectBoard");
      
        for (int i = 0; i < 3; i++)
        {
           
            m_pets[i] = GetChildComponent<UIButton>("PetImg" + (i + 1));
            m_petCollectAnim[i] = GetChildComponent<Animation>("PetImg" + (i + 1));
            m_progress[i] = GetChildComponent<UISprite>("Progress" + (i + 1));
            m_petCollectImgs[i] = GetChildComponent<UISprite>("CollectImg" + (i + 1));
            m_progress[i].fillAmount = 0;
            // Copies the loop index so that each click closure keeps its own slot; the lambdas
            // would otherwise all share the single loop variable.
            int tmpi = i;
            AddChildComponentMouseClick("PetImg" + (i + 1), () =>
            {
                Vector3 pos = Vector3.zero;
                PetEnum petIdx = PetManager.Singleton.PetsUsedInChallenge[tmpi];
                string title;
                string content;
                PetManager.Singleton.GetPetSkillDescription(petIdx, out content, out title);
                // Places the tip under the pet slot by adding the parent and grandparent local
                // positions and moving 100 units down.
                pos = new Vector3(
                    m_pets[tmpi].transform.parent.localPosition.x + m_pets[tmpi].transform.parent.parent.localPosition.x,
                    m_pets[tmpi].transform.parent.localPosition.y + m_pets[tmpi].transform.parent.parent.localPosition.y - 100f,
                    m_pets[tmpi].transform.parent.localPosition.z + m_pets[tmpi].transform.parent.parent.localPosition.z);
                m_tipScale.gameObject.SetActive(true);
                m_tipScale.transform.localPosition = pos;
                m_tipScale.ResetToBeginning();
                // Clearing onFinished drops a pending deactivate callback set by HideTip, which
                // could otherwise hide the tip right after it reopens.
                m_tipScale.onFinished.Clear();
                m_tipScale.PlayForward();
                GetChildComponent<UILabel>("TipContent1").text = content;
                // The second line of the tip shows this slot's collect progress text from
                // PetManager.
                GetChildComponent<UILabel>("TipContent2").text = PetManager.Singleton.GetCurrentCollectPowerStr(tmpi);
                IsPopTip = true;
            });

            AddChildComponentMouseClick("PetSlot" + (i + 1), () =>
            {
                Vector3 pos = new Vector3(
                    m_pets[tmpi].transform.parent.localPosition.x + m_pets[tmpi].transform.parent.parent.localPosition.x,
                    m_pets[tmpi].transform.parent.localPosition.y + m_pets[tmpi].transform.parent.parent.localPosition.y - 100f,
                    m_pets[tmpi].transform.parent.localPosition.z + m_pets[tmpi].transform.parent.parent.localPosition.z);
                m_tipScale.gameObject.SetActive(true);
                m_tipScale.transform.localPosition = pos;
                m_tipScale.ResetToBeginning();
                m_tipScale.onFinished.Clear();
                m_tipScale.PlayForward();
                GetChildComponent<UILabel>("TipContent1").text = Localization.Get("UIPetSlot");
                GetChildComponent<UILabel>("TipContent2").text = Localization.Get("UIPetSlotIntro");
                IsPopTip = true;
            });
        }

        m_debugBtn = GetChildComponent<UIButton>("EditorBtn");

        this.AddChildComponentMouseClick("UITip", HideTip);
        this.m_coinVideoAdBtn = GetChildComponent<UIButton>("VideoADBtn");
        this.AddChildComponentMouseClick("VideoADBtn", () =>
        {
            // The lambda is handed to ShowVideo as its callback; it slides the button away, logs
            // an analytics event when GA is on, and grants m_adsItem with its animation.
            GlobalVars.Ads.ShowVideo(() =>
            {
                m_coinVideoAdBtn.GetComponent<TweenPosition>().PlayReverse();
                if (GameEnviroment.Instance.EnableGA)
                {
                    AnalyticsEvent.Custom("Ads:PreGameBomb");
                }
                GameLogic.Singleton.AddPregameItem(this.m_adsItem, true);
                GameLogic.Singleton.PlayPreItemAnim();
            }, String.Empty);
        });
    }

    /// <summary>
    /// Hides the button while the piggy effect window is visible. Otherwise, only before the first
    /// move (useStep 0), it deactivates the button and rewinds its slide tween to factor 0 before
    /// playing it forward; after a move has been made it leaves the button unchanged.
    /// </summary>
    private void RefreshVideoADBtn()
    {
        if (this.m_coinVideoAdBtn == null) return;

        if (UIWindowManager.Singleton.GetUIWindow<UIPiggyEffect>().Visible)
        {
            this.m_coinVideoAdBtn.gameObject.SetActive(false);
        }
        else
        {
            if (GameLogic.Singleton.RuntimeStatistics.useStep == 0)
            {
                this.m_coinVideoAdBtn.gameObject.SetActive(false);
                var tp = this.m_coinVideoAdBtn.GetComponent<TweenPosition>();
                tp.ResetToBeginning();
                tp.tweenFactor = 0;
                tp.PlayForward();
            }

        }
    }

    /// <summary>
    /// Plays the button's slide tween in reverse, the same motion the ad callback uses.
    /// </summary>
    public void HideAdsBomb()
    {
        this.m_coinVideoAdBtn.GetComponent<TweenPosition>().PlayReverse();
    }

    /// <summary>
    /// Scheduled by OnShow to run 0.2 s after the window's show tween. It caches world positions of
    /// the move counter and target icons, then reveals each active target counter and clears
    /// m_playTargetAnim, so only the first show after Reset uses the fly-in.
    /// </summary>
    public void ShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
        m_movePos = m_moveStep.transform.position;
        for (int i = 0; i < 4; i++)
        {
            collectTargetPosition[i] = m_collectSprite[i].transform.position;
        }
        for (int i = 0; i < 4; i++)
        {
            if (GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                if (m_playTargetAnim)
                {
                    // Copies the loop index for the completion closure, which runs after the loop
                    // has finished.
                    var index = i;
                    FlyEffectManager.Singleton.AddTweenerAnim("ShowCollectTarget", m_collectNum[i].transform, () =>
                    {
                        m_collectNum[index].transform.gameObject.SetActive(true);
                    });
                }
                else
                {
                    m_collectNum[i].gameObject.SetActive(true);
                }

            }
        }
        m_playTargetAnim = false;
    }

    /// <summary>
    /// World positions of the four target icons, filled in ShowEffectPlayOver and readable by other
    /// code.
    /// </summary>
    public Vector3[] collectTargetPosition = new Vector3[4];

    public void HideTip()
    {
        m_tipScale.PlayReverse();
        // EventDelegate.Set replaces any existing onFinished handlers, so the tip is deactivated
        // only when this reverse tween completes.
        EventDelegate.Set(m_tipScale.onFinished, () => { m_tipScale.gameObject.SetActive(false); });
        IsPopTip = false;
    }

    public void SetRankTxt(string txt)
    {
        // The ToyCrush skin wraps the rank in a localized template; other skins show the text as
        // passed in.
        if (GameEnviroment.Instance.CurSkin == SkinName.ToyCrush)
        {
            m_rankChange.text = string.Format(Localization.Get("RankChange"), txt);
        }
        else
        {
            m_rankChange.text = txt;
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        if (m_adsItem == PurchasedItem.None)
        {
            // Seed.Next(0, 2) returns 0 or 1, so each item has an even chance, and the choice then
            // persists across later shows.
            if (GlobalVars.Seed.Next(0, 2) == 1)
            {
                m_adsItem = PurchasedItem.ItemPreGame_AddEatColor;
            }
            else
            {
                m_adsItem = PurchasedItem.ItemPreGame_AddBomb;
            }
        }

        if (this.m_adsItem == PurchasedItem.ItemPreGame_AddEatColor)
        {
            this.m_coinVideoAdBtn.normalSprite = "Rainbow";
        }
        else if (this.m_adsItem == PurchasedItem.ItemPreGame_AddBomb)
        {
            this.m_coinVideoAdBtn.normalSprite = "Bomb1";
        }

        var tw = this.mUIObject.transform.GetComponent<TweenPosition>();
        Timer.AddDelayFunc(tw.duration + 0.2f, this.ShowEffectPlayOver);
        // The step counter is written from the stage limit only while no extra steps have been
        // added.
        if (GameLogic.Singleton.m_extraStepAdded == 0)
            OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
        m_scoreDrawer.SetNumberRapid(GameLogic.Singleton.GetProgress());
        m_collectBoard.SetActive(true);
        // Shows the round as CurrChallengeProgress + 1, so progress 0 reads as round 1.
        m_roundLabel.text = (String.Format("第 {0} 回合", (ChallengeManager.CurrChallengeProgress + 1).ToString()));
        int count = 0;

        // Counts the targets with a nonzero CollectCount and sets their icons; all counters start
        // hidden here, but an active counter is switched back on at once unless the fly-in reveal
        // is pending.
        for (int i = 0; i < 4; i++)
        {
            m_collectNum[i].gameObject.SetActive(false);
            if (GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                count++;
                m_collectSprite[i].spriteName = GameUitil.CollectColorToIcon(GlobalVars.CurStageData.CollectColors[i]);

                if (!m_playTargetAnim)
                {

                    m_collectNum[i].gameObject.SetActive(true);
                }
                else
                {
                    m_collectNum[i].gameObject.SetActive(false);
                }
            }
            else
            {
                m_collectNum[i].gameObject.SetActive(false);
            }
        }


        // Without a group transform, counters are placed at fixed per-skin coordinates that depend
        // on how many targets are active. Only indices 0 to count-1 are positioned and filled, so
        // this layout expects the active targets to occupy the lowest slots. With count 0 nothing
        // is placed.
        if (m_groupTrans == null)
        {
            // count is an int, and comparing it with 4f promotes it to float, which still matches
            // exactly 4.
            if (count == 4f)
            {
                if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
                {
                    m_collectNum[0].transform.localPosition = new Vector3(-4, -196, 0);
                    m_collectNum[1].transform.localPosition = new Vector3(42, -220, 0);
                    m_collectNum[2].transform.localPosition = new Vector3(100, -220, 0);
                    m_collectNum[3].transform.localPosition = new Vector3(144, -194, 0);

                }
                else
                {
                    m_collectNum[0].transform.localPosition = new Vector3(45, -122, 0);
                    m_collectNum[1].transform.localPosition = new Vector3(113, -126, 0);
                    m_collectNum[2].transform.localPosition = new Vector3(41, -190, 0);
                    m_collectNum[3].transform.localPosition = new Vector3(107, -195, 0);

                }
                m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
                m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);
                m_collectNum[2].SetNumberRapid(GlobalVars.CurStageData.CollectCount[2]);
                m_collectNum[3].SetNumberRapid(GlobalVars.CurStageData.CollectCount[3]);

            }
            if (count == 3)
            {
                if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
                {
                    m_collectNum[0].transform.localPosition = new Vector3(12, -210, 0);
                    m_collectNum[1].transform.localPosition = new Vector3(70, -226, 0);
                    m_collectNum[2].transform.localPosition = new Vector3(132, -206, 0);
                }

                else
                {
                    m_collectNum[0].transform.localPosition = new Vector3(40, -180, 0);
                    m_collectNum[1].transform.localPosition = new Vector3(113, -180, 0);
                    m_collectNum[2].transform.localPosition = new Vector3(74, -120, 0);
                }
                m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
                m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);
                m_collectNum[2].SetNumberRapid(GlobalVars.CurStageData.CollectCount[2]);
            }
            if (count == 2)
            {
                if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
                {
                    m_collectNum[0].transform.localPosition = new Vector3(36, -220, 0);
                    m_collectNum[1].transform.localPosition = new Vector3(108, -220, 0);
                }
                else
                {
                    m_collectNum[0].transform.localPosition = new Vector3(40, -175, 0);
                    m_collectNum[1].transform.localPosition = new Vector3(118, -175, 0);
                }
                m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
                m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);

            }
            if (count == 1)
            {
                if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
                {
                    m_collectNum[0].transform.localPosition = new Vector3(72, -224, 0);
                }
                else
                {
                    m_collectNum[0].transform.localPosition = new Vector3(75, -170, 0);

                }
                m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
            }
        }
        else
        {

            // Selects the layout group as 4 minus count: four targets use group 0 and one target
            // uses group 3.
            if (count == 4f)
            {
                m_groupTrans.SetGroup(0);
            }
            if (count == 3)
            {
                m_groupTrans.SetGroup(1);
            }
            if (count == 2)
            {
                m_groupTrans.SetGroup(2);
            }
            if (count == 1)
            {
                m_groupTrans.SetGroup(3);
            }

            m_groupTrans.SetActivite(false);

        }


        RefreshTarget();
        if (GlobalVars.DeveloperMode)
        {
            m_debugBtn.gameObject.SetActive(true);
        }
        else
        {
            m_debugBtn.gameObject.SetActive(false);
        }


        // Each entry of PetsUsedInChallenge maps onto the pet slot of the same index; a None entry
        // hides its whole slot.
        for (int i = 0; i < PetManager.Singleton.PetsUsedInChallenge.Count; i++)
        {
            var id = PetManager.Singleton.PetsUsedInChallenge[i];
            PetObj petPower = PetManager.Singleton.GetPetObj(id);
            if (id == PetEnum.None)
            {
                m_pets[i].transform.parent.gameObject.SetActive(false);
                continue;
            }
            else
                m_pets[i].transform.parent.gameObject.SetActive(true);
            if (id == PetEnum.Pet_Joke)
            {
                m_petCollectImgs[i].gameObject.SetActive(false);
                m_progress[i].gameObject.SetActive(false);
                m_pets[i].normalSprite = "Block" + (int)id;
                // The Joke pet has no charge bar and is clickable only while the 1-based round is
                // at most the pet's level; e.g. at level 2 it is enabled in rounds 1 and 2 and
                // disabled from round 3.
                if (ChallengeManager.CurrChallengeProgress + 1 <= petPower.level)
                {
                    m_pets[i].isEnabled = true;
                }
                else
                {
                    m_pets[i].isEnabled = false;
                }
            }
            else
            {
                m_petCollectImgs[i].gameObject.SetActive(true);
                m_progress[i].gameObject.SetActive(true);
                m_pets[i].normalSprite = "Block" + (int)id;
            
                // Sprite names come from the pet's collect color; the bar and icon then stay
                // visible only for PetType_Initiative pets.
                m_petCollectImgs[i].spriteName = "GamePetCollect" + (int)petPower.petData.collectColor;
                m_progress[i].spriteName = "ChargeBar" + (int)petPower.petData.collectColor;
                if (petPower.petData.type != PetType.PetType_Initiative)
                {
                    m_petCollectImgs[i].gameObject.SetActive(false);
                    m_progress[i].gameObject.SetActive(false);
                }
            }
        }

        

        RefreshVideoADBtn();
        //Anchor
        UIAnchor anchor = GetChildComponent<UIAnchor>("AnchorTopRight");
        if (anchor != null)
        {
            // Points the top-right anchor at this window's camera so that it anchors against the
            // game camera.
            anchor.uiCamera = CurCamera;
        }
    }

    #region extra steps

    public void ClearPetProgress()
    {
        foreach (var ins in m_progress)
        {
            ins.fillAmount = 0;
        }
    }

    /// <summary>
    /// Finds the pet that collects the given color. Once its power reaches the needed amount and no
    /// item is already pending, it marks waitingToUseItem, which stops repeat calls from launching
    /// duplicates. It then flies the item icon from the pet slot to the matching bottom-bar button
    /// and refreshes those buttons on arrival.
    /// </summary>
    public void FlyItemAnim(TBlockColor color)
    {
        PetObj pet = PetManager.Singleton.GetInGamePetByColor(color);
        var index = PetManager.Singleton.PetsUsedInChallenge.IndexOf(pet.petData.id);
        if (pet.collectPower >= PetManager.Singleton.GetNeedPower(pet) && pet.waitingToUseItem == false)
        {
            var bottomUI = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
            pet.waitingToUseItem = true;
            var itemType = PetManager.Singleton.GetItemByPet(pet.petData.id);
            // The start and end points are screen positions taken through each window's own
            // camera, because the two panels are drawn by different cameras.
            Vector3? startPos = m_pets[index].transform.parent.GetUIObjectScreenPos(CurCamera);
            Vector3? endPos = bottomUI.GetItemTransByItem(itemType).GetUIObjectScreenPos(bottomUI.CurCamera);
            FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISIngleSprite, itemType.ToString(), "stepanim",
                (Vector3)startPos, (Vector3)endPos,0f,0f, () =>
                {
                    UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().UpdateItemButtons();
                });
        }
    }

    /// <summary>
    /// Runs only in challenge mode with the Joke pet equipped. It plays the slot's particle and
    /// GetItem tweens, then after 1 s flies a step icon to the move counter. After another 1 s it
    /// adds two steps, and 0.1 s later it redraws the counter, about 2.1 s in all.
    /// </summary>
    public void PlayAddPetJokeStepAnim()
    {
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge &&
            PetManager.Singleton.PetsUsedInChallenge.Contains(PetEnum.Pet_Joke))
        {
            var index = PetManager.Singleton.PetsUsedInChallenge.IndexOf(PetEnum.Pet_Joke);
            ParticleSystem particle = m_pets[index].transform.parent.FindComponent<ParticleSystem>("AddSpecialEffect");
            particle.Play(true);
            TweenScale itemscale = m_pets[index].transform.parent.FindComponent<TweenScale>("GetItem");
            TweenPosition itempos = m_pets[index].transform.parent.FindComponent<TweenPosition>("GetItem");
            var spr = m_pets[index].transform.parent.FindComponent<UISprite>("GetItem");
            spr.spriteName = "JokeAddStep";
            spr.MakePixelPerfect();
            itemscale.gameObject.SetActive(true);
            itemscale.ResetToBeginning();
            itemscale.onFinished.Clear();
            itemscale.PlayForward();

            itempos.ResetToBeginning();
            itempos.onFinished.Clear();
            itempos.PlayForward();
            Timer.AddDelayFunc(1f, () =>
            {
                Vector3 startPos = itempos.transform.GetUIObjectScreenPos(CurCamera);
                UIGameBottom bottomUI = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
                Vector3 endPos = m_moveStep.transform.GetUIObjectScreenPos(bottomUI.CurCamera);

                FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UIBoardSpriteOnUI, "JokeAddStep", startPos, endPos
                    , 1f,0f, null);

                Timer.AddDelayFunc(1f, () =>
                {
                    GameLogic.Singleton.AddStep(2);
                    Timer.AddDelayFunc(0.1f, () =>
                    {
                        OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
                    });
                });

                // These lines run as soon as the fly effect and the nested timer are registered,
                // so the GetItem sprite vanishes as the flying copy takes over.
                itempos.gameObject.SetActive(false);
                itemscale.gameObject.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Sets the pet's bar fill to its power over the needed power, capped at 1; e.g. 30 of 20 gives
    /// 1.5, which fills the bar to 1.
    /// </summary>
    public void RefreshPetCollectPorgress(TBlockColor color)
    {
        PetObj pet = PetManager.Singleton.GetInGamePetByColor(color);
        var index = PetManager.Singleton.PetsUsedInChallenge.IndexOf(pet.petData.id);
        float percent = (float)pet.collectPower / PetManager.Singleton.GetNeedPower(pet);
        percent = percent > 1 ? 1 : percent;
        m_progress[index].fillAmount = percent;
    }

    public void PlayPetPowerCollectAnim(TBlockColor color)
    {
        PetObj pet = PetManager.Singleton.GetInGamePetByColor(color);
        var index = PetManager.Singleton.PetsUsedInChallenge.IndexOf(pet.petData.id);
        m_petCollectAnim[index].Rewind();
        m_petCollectAnim[index].Play();
    }

    /// <summary>
    /// Returns the transform of the pet's button for the given color.
    /// </summary>
    public Transform GetPetCollectImgTrans(TBlockColor color)
    {
        PetObj pet = PetManager.Singleton.GetInGamePetByColor(color);
        var index = PetManager.Singleton.PetsUsedInChallenge.IndexOf(pet.petData.id);
        return m_pets[index].transform;
    }

    #endregion extra steps
    public void SetIcePingPong(float alpha)
    {
        //do nothing
    }

    /// <summary>
    /// For each active target that is not yet met, redraws the remaining amount and hides the
    /// finished mark. Met targets are left as they are, and inactive targets always have their mark
    /// hidden.
    /// </summary>
    public void RefreshTarget()
    {
        for (int i = 0; i < 4; i++)
        {
            if (GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                if (m_collectCountToShow[i] < GlobalVars.CurStageData.CollectCount[i])
                {
                    m_collectNum[i].SetNumberRapid(GlobalVars.CurStageData.CollectCount[i] - m_collectCountToShow[i]);
                    m_collectstateSprite[i].gameObject.SetActive(false);
                }
            }
            else
            {
                m_collectstateSprite[i].gameObject.SetActive(false);
            }
        }
    }

    private void OnEditStageClicked()
    {
        UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().ShowWindow();
        // Sets the edit flag after the stage editor window is shown.
        GlobalVars.EditStageMode = true;
    }

    /// <summary>
    /// Sets an absolute score; OnUpdate then counts the display toward it.
    /// </summary>
    public void SetChallengeScore(int score)
    {
        m_targetScore = score;
        m_scoreChangeAnim.Play();
    }

    /// <summary>
    /// Adds a score delta and re-estimates the rank when challenge users exist. Entries whose
    /// ChallengeScore exceeds the target plus (round number × 10000000) are counted as still ahead;
    /// the rest are subtracted from the current rank. E.g. 10 entries with 7 ahead give 3 beaten,
    /// so rank 12 becomes 9.
    /// </summary>
    public void OnChangeProgress(int progress)
    {
        m_targetScore = progress + m_targetScore;
        m_scoreChangeAnim.Play();
        if (RankManager.Singleton.CurrChallengeUserCount > 0)
        {
            var beatenCount = CloudStore.Instance.CurrLevelChallengeRankList.Count - CloudStore.Instance.CurrLevelChallengeRankList.Count(p =>
                p.ChallengeScore > m_targetScore + (ChallengeManager.CurrChallengeProgress + 1) * 10000000);
            ChallengeManager.SavedCurrChallengeRank = ChallengeManager.CurrChallengeRank - beatenCount;

            if (GameEnviroment.Instance.CurSkin == SkinName.ToyCrush)
            {
                m_rankChange.text = string.Format(Localization.Get("RankChange"), ChallengeManager.SavedCurrChallengeRank.ToString());
            }
            else
            {
                m_rankChange.text = ChallengeManager.SavedCurrChallengeRank.ToString();
            }
        }
    }

    public override void OnHide()
    {
        base.OnHide();

        // Closes any open tip so that it is not left showing when the window comes back.
        HideTip();
    }

    public void OnChangeStep(int curStep)
    {
        m_moveStep.SetNumberRapid(curStep);
        m_stepChangeAnim.Play();
        // The hurry effect shows only for 1 to 5 steps while the game flow is Playing; at 0 steps
        // or in any other flow it is hidden.
        if (curStep <= 5 && curStep > 0 && GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_Playing)
        {
            if (m_hurryStepParticle.activeSelf == false)
            {
                m_hurryStepParticle.SetActive(true);
            }
        }
        else
        {
            if (m_hurryStepParticle.activeSelf == true)
            {
                m_hurryStepParticle.SetActive(false);
            }
        }
        // The bottom tip fires only on the exact drop from 6 to 5 and only in flows ordered before
        // SugarCrushAnim, so redrawing 5 again or jumping straight from 7 to 5 does not trigger
        // it.
        if (curStep <= 5 && GameLogic.Singleton.GetGameFlow().ToInt() < TGameFlow.EGameState_SugarCrushAnim.ToInt() &&
            m_lastStep == 6 && curStep == 5)
        {
            var bottomUI = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
            bottomUI.ShowTip();
        }
        m_lastStep = curStep;
    }

    /// <summary>
    /// Only the ToyCrush skin reacts. A speed above 0.1 is pushed further in the positive
    /// direction; any other speed, including rest, is pushed negative. The result is clamped to
    /// ±40; e.g. 35 + 10 = 45 becomes 40.
    /// </summary>
    public void AddBottleImpact(float impact)
    {
        if (GameEnviroment.Instance.CurSkin == SkinName.ToyCrush)
        {
            if (m_bottleRotSpeed > 0.1f)
            {
                m_bottleRotSpeed += impact;
            }
            else
            {
                m_bottleRotSpeed -= impact;
            }
            if (Mathf.Abs(m_bottleRotSpeed) > 40f)
            {
                m_bottleRotSpeed = Mathf.Sign(m_bottleRotSpeed) * 40f;
            }
        }
    }

    private int m_lastChangeScore = 0;

    public override void OnUpdate()
    {
        base.OnUpdate();

        int tmp = m_currentScore;
        // Each frame moves by at least 1, or by five times the remaining gap per second, so the
        // score approaches quickly at first. E.g. a gap of 1000 at 0.02 s per frame moves 100. The
        // int cast truncates the result.
        m_currentScore = (int)Mathf.MoveTowards(m_currentScore, m_targetScore, Mathf.Max(1f, Mathf.Abs(m_targetScore - m_currentScore) * Time.deltaTime * 5.0f));
        // The number is redrawn only after rising by 50 or more since the last redraw, or on
        // reaching the target; a falling score is redrawn only when it lands on the target.
        if (tmp != m_currentScore && (m_currentScore - m_lastChangeScore >= 50 || m_currentScore == m_targetScore))
        {
            m_scoreDrawer.SetNumberRapid(m_currentScore);
            m_lastChangeScore = m_currentScore;
        }

        // The rotation applied is the previous frame's angle; the integration below then advances
        // angle and speed for the next frame.
        m_collectBoard.transform.rotation = Quaternion.Euler(0, 0, m_bottleRotZ);
        m_bottleRotZ += m_bottleRotSpeed * Time.deltaTime;
        float g = 20;
        // Restoring acceleration of 20 times the angle pulls the board back toward zero, and the
        // next line damps the speed by 1.5 per second.
        m_bottleRotSpeed -= g * m_bottleRotZ * Time.deltaTime;
        m_bottleRotSpeed *= (1 - Time.deltaTime * 1.5f);
        // Snaps the speed to zero when it is between 0.01 and 0.1 and the tilt is under 0.2
        // degrees, so that small drift stops.
        if (m_bottleRotSpeed > 0.01f && Mathf.Abs(m_bottleRotSpeed) < 0.1 && Mathf.Abs(m_bottleRotZ) < 0.2)
        {
            m_bottleRotSpeed = 0;
        }
    }

    /// <summary>
    /// Prepares the panel for a new round: the next show will fly in the target counters, the score
    /// restarts from 0, and the step history is cleared so that the 6-to-5 check starts fresh.
    /// m_collectCountToShow and the board swing are not touched.
    /// </summary>
    public void Reset()
    {
        m_playTargetAnim = true;
        m_lastStep = 0;
        m_lastChangeScore = 0;
        m_currentScore = 0;
        m_targetScore = 0;
    }
}
