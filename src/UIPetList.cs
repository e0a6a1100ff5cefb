/*
 * Builds a two-row grid of pet buttons and a detail panel that shows the selected pet's name,
 * skill type, level, skill text and costs, and runs level-up and draw purchases. OnCreate clones
 * one template button per entry in PetManager's pet list. RefreshPetList reorders m_showPets and
 * restyles the buttons so that button i shows m_showPets[i]. OnPetClick reads UIButton.current, so
 * callers set it, call it and then clear it. RefreshPetInfo stores needGold, needPoint and
 * basePoint in fields that the click handlers and the discount tip read later, so it must run for
 * the current pet before those handlers act.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPetList : UIWindow
{
    private UISprite m_bigimg1;
    private UILabel m_petName;
    private UILabel m_petSkill;
    private UILabel m_petSkillNext;
    private UILabel m_unlock;
    private UILabel m_petLevel;
    private UILabel m_petType;
    private UILabel m_levelUpNeedPointLabel;

    List<UIButton> m_pets = new List<UIButton>();
    private UIButton m_petitem;
    private UIButton m_levelUpBtn;
    private UIButton m_levelUpGoldBtn;

    private UIButton m_petTypeTips;
    private UIButton m_levelUpTips;

    /// <summary>
    /// Costs last written by RefreshPetInfo: level-up costs for owned pets, or draw costs for a
    /// locked pet with nonzero weight. OnGetSpinPet, OnLevelUpClick and the discount tip all read
    /// these values.
    /// </summary>
    private int needGold;
    private int needPoint;
    private int basePoint;
    Transform m_enough;
    Transform m_notenough;
    NumberDrawer m_gold;

    private PetData m_selectPet;

    /// <summary>
    /// Display order of the pets. It is filled once from PetsList and then reordered in place by
    /// RefreshPetList, so its count matches PetsList and m_pets.
    /// </summary>
    List<PetData> m_showPets = new List<PetData>();
    private UISprite m_cookiePic;
    private TweenColor m_colorBoard;
    /// <summary>
    /// Fade tweens for the BodyImg children, indexed by the cast pet id. Position i holds BodyImg
    /// i, but a missing BodyImg child is skipped, which shifts later entries down one place.
    /// </summary>
    List<TweenAlpha> m_petsBodyImgTweeners = new List<TweenAlpha>();

    private UIScrollView m_scrollview;

    public override void OnCreate()
    {
        base.OnCreate();
        m_petitem = GetChildComponent<UIButton>("Pet");
        m_levelUpBtn = GetChildComponent<UIButton>("LevelUpBtn");
        m_levelUpGoldBtn = GetChildComponent<UIButton>("LevelUpGoldBtn");
        m_bigimg1 = GetChildComponent<UISprite>("LevelUpImg");
        m_petName = GetChildComponent<UILabel>("PetName");
        m_petLevel = GetChildComponent<UILabel>("PetLevel");
        m_petSkill = GetChildComponent<UILabel>("PetSkill");
        m_petType = GetChildComponent<UILabel>("PetType");
        m_levelUpNeedPointLabel = GetChildComponent<UILabel>("NeedPointText");
        m_petSkillNext = GetChildComponent<UILabel>("PetSkilleNext");
        m_unlock = GetChildComponent<UILabel>("Unlock");
        m_enough = GetChildComponent<Transform>("Enough");
        m_notenough = GetChildComponent<Transform>("NotEnough");
        m_gold = GetChildComponent<NumberDrawer>("GoldNum");
        m_cookiePic = GetChildComponent<UISprite>("Cookie");
        m_colorBoard = GetChildComponent<TweenColor>("ColorBoard");
        m_scrollview = GetChildComponent<UIScrollView>("List");

        // BodyImg0 is added before the loop, so the loop's BodyImg1, BodyImg2 and so on land at
        // positions 1, 2 and onward.
        Transform bodyImgParent = GetChildComponent<Transform>("BodyImgs");
        TweenAlpha img0 = bodyImgParent.Find("BodyImg0").GetComponent<TweenAlpha>();
        m_petsBodyImgTweeners.Add(img0);

        // index starts at 1. The first pet reuses the template button and each later pet gets a
        // clone.
        int index = 1;
        for (int i = 0; i < PetManager.Singleton.PetsList.Count; i++)
        {
            GameObject go = null;
            if (index == 1)
            {
                go = m_petitem.gameObject;
            }
            else
            {

                go = GameObject.Instantiate(m_petitem.gameObject) as GameObject;
                go.transform.parent = m_petitem.transform.parent;
                go.transform.localScale = m_petitem.transform.localScale;
                go.transform.localPosition = m_petitem.transform.localPosition;
                // Slots fill columns of two. Column (index-1)/2 shifts x right by 108 and row
                // (index-1)%2 shifts y down by 108. For index 4 that is column 1, row 1, so the
                // slot sits at x+108, y-108.
                go.transform.LocalPositionX(m_petitem.transform.localPosition.x + ((index - 1) / 2) * 108);
                go.transform.LocalPositionY(m_petitem.transform.localPosition.y - ((index - 1) % 2) * 108);
            }
            UIButton btn = go.GetComponent<UIButton>();
            m_pets.Add(btn);

            // All buttons share OnPetClick, which tells them apart through UIButton.current.
            UIToolkits.AddChildComponentMouseClick(go, OnPetClick);

            Transform bodyImgTf = bodyImgParent.Find("BodyImg" + index);

            if (bodyImgTf != null)
            {
                TweenAlpha img = bodyImgParent.Find("BodyImg" + index).GetComponent<TweenAlpha>();
                m_petsBodyImgTweeners.Add(img);
            }

            index++;
        }

        this.AddChildComponentMouseClick("CancelBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });

        m_petTypeTips = this.GetChildComponent<UIButton>("PetTypeTips");

        // Clicking PetTypeHelp opens the tip and clicking the tip itself closes it. The level-up
        // tip below works the same way.
        this.AddChildComponentMouseClick("PetTypeHelp", () =>
        {
            m_petTypeTips.gameObject.SetActive(true);
        });

        this.AddChildComponentMouseClick("PetTypeTips", () =>
        {
            m_petTypeTips.gameObject.SetActive(false);
        });


        m_levelUpTips = this.GetChildComponent<UIButton>("PetLevelUpTip");

        this.AddChildComponentMouseClick("BuyPetPointHelp", () =>
        {
            UILabel label = UIToolkits.FindComponent<UILabel>(m_levelUpTips.transform, "CurPetDiscount");
            // Fills the discount tip with 25%, 50% and 75% of basePoint, truncated to int, using
            // basePoint from the last RefreshPetInfo. For basePoint 150 that gives 37, 75 and 112.
            label.text = string.Format(Localization.Get("LevelUpWithCoinHelp3"), (int)(basePoint * 0.25f), (int)(basePoint * 0.50f), (int)(basePoint * 0.75f));
            m_levelUpTips.gameObject.SetActive(true);
        });

        this.AddChildComponentMouseClick("PetLevelUpTip", () =>
        {
            m_levelUpTips.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Runs after the unlock animation. It draws a pet through PetManager and rebuilds the list
    /// order. It then selects the drawn pet's slot by setting UIButton.current, so OnPetClick can
    /// be reused, and clears it again. It also re-enables the two buttons that OnGetSpinPet
    /// disabled.
    /// </summary>
    void DrawHidenPet()
    {
        m_selectPet = null;
        var pet = PetManager.Singleton.DrawHidenPet();
        RefreshPetList();

        // The slot lookup must come after RefreshPetList, because owning the pet moves it to
        // another group in m_showPets.
        int id = m_showPets.FindIndex(p => { return p.id == pet.petData.id; });
        UIButton.current = m_pets[id];
        OnPetClick();
        UIButton.current = null;

        CloudLoginManager.Instance.UploadUserData();
        m_levelUpBtn.isEnabled = true;
        m_levelUpGoldBtn.isEnabled = true;

        UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowMyDetials();
    }

    /// <summary>
    /// Handles the draw button for a locked pet with nonzero weight, using the draw costs stored by
    /// RefreshPetInfo. A needGold of zero means points alone pay. Otherwise coins are spent first
    /// and then the user's whole current point balance is used.
    /// </summary>
    void OnGetSpinPet()
    {
        GlobalVars.ResourceSource = "Pet";

        if (needGold == 0)
        {
            // Both buttons stay disabled while the unlock animation plays, so the draw cannot be
            // started again. DrawHidenPet re-enables them.
            m_levelUpBtn.isEnabled = false;
            m_levelUpGoldBtn.isEnabled = false;            
            if (PetManager.Singleton.UsePetPoint(needPoint))
            {                
                PlayUnlockPetAim(DrawHidenPet);                
            }
            return;
        }
        else
        {
            if (PaymentManager.GetInstance().ConsumeCoins(needGold))
            {
                TDGAItem.OnPurchase(PurchasedItem.Item_GetPet.ToString(), 1, needGold);

                // The coin payment covers the shortfall, so the full current point balance is
                // passed here instead of needPoint.
                if (PetManager.Singleton.UsePetPoint(LocalUser.Current.PetPoint))
                {
                    m_levelUpBtn.isEnabled = false;
                    m_levelUpGoldBtn.isEnabled = false;
                    PlayUnlockPetAim(DrawHidenPet);                    
                }
            }
            else
            {
                // Without enough coins, the store opens on its coin tab.
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
            }
        }

        // Only the coin path reaches this refresh, because the points path returns above.
        RefreshPetInfo(m_selectPet);
    }

    /// <summary>
    /// Level 5 is treated as the cap: at the cap the method only refreshes the panel. The coin
    /// check compares against the needGold stored by the last RefreshPetInfo.
    /// </summary>
    void OnLevelUpClick()
    {
        PetObj pet = PetManager.Singleton.GetPetObj(m_selectPet.id);
        if (pet.level == 5)
        {
            RefreshPetInfo(m_selectPet);
        }
        else if (LocalUser.Current.Coins < needGold)
        {
            GlobalVars.ResourceSource = "Pet";

            LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
            RefreshPetInfo(m_selectPet);
        }
        else
        {
            m_levelUpBtn.isEnabled = false;
            m_levelUpGoldBtn.isEnabled = false;
                     

            // The level-up, cloud upload, panel refresh and button re-enable all run only after
            // the animation finishes.
            PlayLevelUpAim(() =>
            {
                PetManager.Singleton.LevelUp(m_selectPet.id);
                CloudLoginManager.Instance.UploadUserData();
                RefreshPetInfo(m_selectPet);
                
                m_levelUpBtn.isEnabled = true;
                m_levelUpGoldBtn.isEnabled = true;

                MissionManager.Instance.InvokeMission(MissionManager.MissionCase.UpgragePet);
                // The list is rebuilt after the level changes so the button's level label shows
                // the new value.
                this.RefreshPetList();
                UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowMyDetials();
                LocalUser.Current.ChangePayScore(PayScores.PetUser,0);
            });
        }
    }

    public void RefreshLevelUpBtn()
    {
        m_levelUpGoldBtn.isEnabled = true;
        m_levelUpBtn.isEnabled = true;
    }

    /// <summary>
    /// Shows m_bigimg1 with the selected pet's body sprite and plays its alpha and scale tweens
    /// from the start. When the scale tween ends, it hides the image and calls callback.
    /// PlayUnlockPetAim does the same with a fixed sprite, and both use the same image and tweens.
    /// </summary>
    void PlayLevelUpAim(System.Action callback)
    {
        m_bigimg1.gameObject.SetActive(true);
        // Takes the sprite from the body image whose position equals the pet id, matching how
        // OnCreate fills m_petsBodyImgTweeners.
        m_bigimg1.spriteName = m_petsBodyImgTweeners[(int)m_selectPet.id].GetComponent<UISprite>().spriteName;
        m_bigimg1.MakePixelPerfect();

        var alpha = m_bigimg1.GetComponent<TweenAlpha>();
        var scale = m_bigimg1.GetComponent<TweenScale>();

        alpha.ResetToBeginning();
        alpha.PlayForward();

        scale.ResetToBeginning();
        scale.PlayForward();

        // EventDelegate.Set replaces any earlier finish handler, and the handler clears itself. As
        // a result, each play calls only its own callback, and only once.
        EventDelegate.Set(scale.onFinished, () =>
        {
            scale.onFinished.Clear();
            m_bigimg1.gameObject.SetActive(false);
            callback.Invoke();
        });
    }

    void PlayUnlockPetAim(System.Action callback)
    {
        m_bigimg1.gameObject.SetActive(true);
        m_bigimg1.spriteName = "BlockBigNone";
        m_bigimg1.MakePixelPerfect();

        var alpha = m_bigimg1.GetComponent<TweenAlpha>();
        var scale = m_bigimg1.GetComponent<TweenScale>();

        alpha.ResetToBeginning();
        alpha.PlayForward();

        scale.ResetToBeginning();
        scale.PlayForward();

        EventDelegate.Set(scale.onFinished, () =>
        {
            scale.onFinished.Clear();
            m_bigimg1.gameObject.SetActive(false);
            callback.Invoke();
        });
    }

    /// <summary>
    /// Selects the pet behind UIButton.current and does nothing when no button is current. The
    /// button's position in m_pets picks the pet from m_showPets, so this relies on the order
    /// RefreshPetList last set.
    /// </summary>
    void OnPetClick()
    {

        if (UIButton.current == null)
        {
            return;
        }

        m_petTypeTips.gameObject.SetActive(false);
        m_levelUpTips.gameObject.SetActive(false);

        int index = m_pets.IndexOf(UIButton.current);
        var pet = m_showPets[index];

        // Shrinks every button and hides every selection marker, then grows only the clicked
        // button.
        foreach (UIButton item in m_pets)
        {
            item.GetComponent<TweenScale>().PlayReverse();
            UIToolkits.FindComponent<UISprite>(item.transform, "Select").gameObject.SetActive(false);
        }

        TweenScale t = UIButton.current.transform.GetComponent<TweenScale>();
        t.ResetToBeginning();
        t.PlayForward();

        m_selectPet = pet;
        // Owned pets get the level-up handler on both buttons. Locked pets with positive weight
        // get the draw handler instead. A locked pet with weight 0 matches neither branch.
        if (PetManager.Singleton.GetPetObj(pet.id) != null)
        {
            UIToolkits.FindComponent<UISprite>(UIButton.current.transform, "Select").gameObject.SetActive(true);
            this.AddChildComponentMouseClick("LevelUpBtn", OnLevelUpClick);
            this.AddChildComponentMouseClick("LevelUpGoldBtn", OnLevelUpClick);

            GetChildComponent<UILabel>("PetLevelUpTxt1").text = Localization.Get("PetLevelUp");
            GetChildComponent<UILabel>("PetLevelUpTxt2").text = "升级";
        }

        if (pet.weight > 0 && PetManager.Singleton.GetPetObj(pet.id) == null)
        {
            this.AddChildComponentMouseClick("LevelUpBtn", OnGetSpinPet);
            this.AddChildComponentMouseClick("LevelUpGoldBtn", OnGetSpinPet);
            GetChildComponent<UILabel>("PetLevelUpTxt1").text = Localization.Get("GetHidePet");
            GetChildComponent<UILabel>("PetLevelUpTxt2").text = "抽取";
        }

        // Locked pets with nonzero weight get a white board and no cookie sprite. Every other pet
        // takes its board color from collectColor.
        if (pet.weight != 0 && PetManager.Singleton.GetPetObj(pet.id) == null)
        {
            m_cookiePic.spriteName = string.Empty;
            m_colorBoard.to = new Color(255f / 255f, 255f / 255f, 255f / 255f);
        }
        else
        {
            // (int)(collectColor - 1) + 1 equals the color's own integer value, so a color whose
            // value is 3 gives Item3.
            m_cookiePic.spriteName = "Item" + ((int)(pet.collectColor - 1) + 1);
            switch (pet.collectColor)
            {
                case TBlockColor.Purple:
                    // Each listed color uses alpha 178/255, about 0.7.
                    m_colorBoard.to = new Color(224f / 255f, 62f / 255f, 224f / 255f, 178f / 255f);
                    break;
                case TBlockColor.Green:
                    m_colorBoard.to = new Color(116f / 255f, 200f / 255f, 54f / 255f, 178f / 255f);
                    break;
                case TBlockColor.Blue:
                    m_colorBoard.to = new Color(29f / 255f, 175f / 255f, 229f / 255f, 178f / 255f);
                    break;
                case TBlockColor.Yellow:
                    m_colorBoard.to = new Color(236f / 255f, 181f / 255f, 000f / 255f, 178f / 255f);
                    break;
                // Any other color gets a neutral tint and also replaces the cookie sprite set
                // above.
                default:
                    m_colorBoard.to = new Color(221f / 255f, 218f / 255f, 200f / 255f, 178f / 255f);
                    m_cookiePic.spriteName = "slot-star-star-big";
                    break;
            }
        }

        // The board tweens from its current sprite color to the new target. The FishCrush skin
        // skips this tween.
        if (GameEnviroment.Instance.CurSkin != SkinName.FishCrush)
        {
            m_colorBoard.from = m_colorBoard.GetComponent<UISprite>().color;
            m_colorBoard.ResetToBeginning();
            m_colorBoard.PlayForward();
            m_colorBoard.gameObject.SetActive(true);
        }

        RefreshPetInfo(pet);
    }

    /// <summary>
    /// Fades in the body image whose position equals petID and fades out the rest. Callers pass
    /// PetEnum.None to show a locked pet.
    /// </summary>
    void ChangeBodyImg(PetEnum petID)
    {
        for (int i = 0; i < m_petsBodyImgTweeners.Count; i++)
        {
            if (i == (int)petID)
            {
                m_petsBodyImgTweeners[i].PlayForward();
            }
            else
            {
                m_petsBodyImgTweeners[i].PlayReverse();
            }
        }
    }

    /// <summary>
    /// Fills the detail panel for pet and first stores its level-up costs. A pet with no PetObj
    /// counts as locked. Locked pets with nonzero weight show placeholder text and have their costs
    /// replaced by draw costs. Locked weight-0 pets show the stage that unlocks them. Owned pets
    /// show their skill, plus the next skill and costs while below level 5.
    /// </summary>
    void RefreshPetInfo(PetData pet)
    {
        PetManager.Singleton.GetLevelUpNeed(pet.id, out needGold, out needPoint, out basePoint);

        bool isLock = PetManager.Singleton.GetPetObj(pet.id) == null;

        if (isLock && pet.weight != 0)
        {
            ChangeBodyImg(PetEnum.None);

            if (pet.weight == 0)
            {
                m_petName.text = "解锁";
                m_petType.text = "????";
            }
            else
            {
                m_petName.text = "隐藏宠物伙伴";
                m_petType.text = "????";
            }
        }
        else
        {
            ChangeBodyImg(pet.id);

            m_petName.text = pet.name;
            // Skill types 1 and 2 each get their own label; any other value uses the third label.
            int petType = (int)PetManager.Singleton.GetPetData(pet.id).type;
            if (petType == 1)
            {
                m_petType.text = "充能型技能";
            }
            else if (petType == 2)
            {
                m_petType.text = "被动型技能";
            }
            else
            {
                m_petType.text = "奖励型技能";
            }
        }

        if (!isLock)
        {
            PetObj petObj = PetManager.Singleton.GetPetObj(pet.id);
            m_petLevel.text = string.Format("Lv {0}", petObj.level);
        }
        else
        {
            m_petLevel.text = "Lv ?";
        }

        string dec = string.Empty;
        string decNext = string.Empty;

        PetManager.Singleton.GetPetSkillDescription(pet.id, out dec, out decNext);

        if (!isLock)
        {
            m_petSkill.text = dec;

            PetObj petObj = PetManager.Singleton.GetPetObj(pet.id);
            if (petObj.level < 5)
            {
                m_petSkillNext.gameObject.SetActive(true);
                GetChildComponent<UILabel>("PetSkilleNext1").gameObject.SetActive(true);
                m_unlock.gameObject.SetActive(false);
                m_petSkillNext.text = decNext;

                m_levelUpNeedPointLabel.gameObject.SetActive(true);
                m_levelUpNeedPointLabel.text = Localization.Get("PetLevelNeedPoint");
                GetChildComponent<UILabel>("PetPoint").text = basePoint.ToString();

                // A needGold of zero shows the Enough panel. Otherwise the NotEnough panel shows
                // the point shortfall, a message based on the point rate, and the coin price.
                if (needGold == 0)
                {
                    m_notenough.gameObject.SetActive(false);
                    m_enough.gameObject.SetActive(true);
                }
                else
                {
                    m_enough.gameObject.SetActive(false);
                    m_notenough.gameObject.SetActive(true);
                    UIToolkits.FindComponent<UILabel>(m_notenough, "PetPoint1").text = needPoint.ToString(); ;
                    // When the rate from GetLevelUpRate is above 0.9, a fixed message is shown.
                    // Otherwise the message shows (1 - rate) * 100, truncated, so a rate of 0.25
                    // shows 75.
                    float leavePointRate = PetManager.Singleton.GetLevelUpRate(basePoint, LocalUser.Current.PetPoint);
                    if (leavePointRate > 0.9f)
                    {
                        UIToolkits.FindComponent<UILabel>(m_notenough, "NotEnoughTxt3").text = Localization.Get("PetLevelNeedPoint4");
                    }
                    else
                    {
                        UIToolkits.FindComponent<UILabel>(m_notenough, "NotEnoughTxt3").text = string.Format(Localization.Get("PetLevelNeedPoint3"), (int)((1f - leavePointRate) * 100));
                    }

                    m_gold.SetNumberRapid(needGold);
                }
            }
            else
            {
                // At level 5 the cost panels and next-skill labels are hidden and the max-level
                // message is shown.
                m_levelUpNeedPointLabel.gameObject.SetActive(false);
                m_petSkillNext.gameObject.SetActive(false);
                GetChildComponent<UILabel>("PetSkilleNext1").gameObject.SetActive(false);
                m_unlock.gameObject.SetActive(true);
                m_unlock.text = Localization.Get("PetMaxLevel");

                m_enough.gameObject.SetActive(false);
                m_notenough.gameObject.SetActive(false);
            }

        }
        else
        {
            m_unlock.gameObject.SetActive(true);
            if (pet.weight == 0)
            {
                // Locked weight-0 pets show their openStage and no cost panels.
                m_unlock.text = string.Format(Localization.Get("UnLockPetList"), pet.openStage);
                m_enough.gameObject.SetActive(false);
                m_notenough.gameObject.SetActive(false);

                m_levelUpNeedPointLabel.gameObject.SetActive(false);
                m_petSkill.text = dec;
            }
            else
            {
                // Overwrites the level-up costs with the draw costs, which OnGetSpinPet then
                // spends.
                PetManager.Singleton.GetSpinPetNeed(out needGold, out needPoint, out basePoint);
                m_petSkill.text = "????";
                m_levelUpNeedPointLabel.gameObject.SetActive(true);
                m_levelUpNeedPointLabel.text = Localization.Get("GetHidePetPoint");
                GetChildComponent<UILabel>("PetPoint").text = basePoint.ToString();

                if (needGold == 0)
                {
                    m_notenough.gameObject.SetActive(false);
                    m_enough.gameObject.SetActive(true);
                }
                else
                {
                    m_enough.gameObject.SetActive(false);
                    m_notenough.gameObject.SetActive(true);
                    UIToolkits.FindComponent<UILabel>(m_notenough, "PetPoint1").text = needPoint.ToString(); ;
                    // Uses the same rate rule as level-ups: above 0.9 a fixed message, otherwise
                    // (1 - rate) * 100 truncated.
                    float leavePointRate = PetManager.Singleton.GetLevelUpRate(basePoint, LocalUser.Current.PetPoint);
                    if (leavePointRate > 0.9f)
                    {
                        UIToolkits.FindComponent<UILabel>(m_notenough, "NotEnoughTxt3").text = Localization.Get("PetLevelNeedPoint4");
                    }
                    else
                    {
                        UIToolkits.FindComponent<UILabel>(m_notenough, "NotEnoughTxt3").text = string.Format(Localization.Get("PetLevelNeedPoint3"), (int)((1f - leavePointRate) * 100));
                    }

                    m_gold.SetNumberRapid(needGold);
                }

                m_unlock.text = Localization.Get("HidePet");
            }

            m_petSkillNext.gameObject.SetActive(false);
            GetChildComponent<UILabel>("PetSkilleNext1").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets the pet that OnShow selects next. Without this call, OnShow keeps the previous
    /// selection, or uses slot 0 when there is none.
    /// </summary>
    public void SetShowPet(PetEnum petid)
    {
        m_selectPet = PetManager.Singleton.GetPetData(petid);
    }

    /// <summary>
    /// Resets every button and rebuilds the order. It then selects m_selectPet's slot, or slot 0 if
    /// none, and scrolls the list so that slot's column is in view.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();

        foreach (UIButton item in m_pets)
        {
            item.GetComponent<TweenScale>().PlayReverse();
            UIToolkits.FindComponent<UISprite>(item.transform, "Select").gameObject.SetActive(false);
        }

        m_petTypeTips.gameObject.SetActive(false);

        RefreshPetList();

        int ShowIndex = m_selectPet != null ? m_showPets.FindIndex(p => { return p.id == m_selectPet.id; }) : 0;
        UIButton.current = m_pets[ShowIndex];

        var pos = m_petitem.transform.localPosition;
        // The panel moves left by the slot's column offset, clamped to the range -1024 to -20.
        // With the template at x 0 and slot 5, the column is 2 and x is -216.
        float x = -(pos.x + (ShowIndex / 2) * 108);
        if (x < -1024) x = -1024;
        if (x > -20) x = -20;
        m_scrollview.transform.LocalPositionX(x);
        // Setting clipOffset to -x offsets the panel's move, so the clip window stays put while
        // the content scrolls.
        m_scrollview.panel.clipOffset = new Vector2(-x, m_scrollview.panel.clipOffset.y);

        OnPetClick();
        UIButton.current = null;
    }

    /// <summary>
    /// Reorders m_showPets into three groups, each in PetsList order: weight-0 pets first, then
    /// owned pets with nonzero weight, then unowned ones. It then places button i at column i/2 and
    /// row i%2 and styles it for m_showPets[i].
    /// </summary>
    void RefreshPetList()
    {
        // The list is filled only once, so it holds one entry per pet and the index assignment
        // below stays inside it.
        if (m_showPets.Count == 0)
        {
            m_showPets.AddRange(PetManager.Singleton.PetsList);
        }

        // The first pass counts weight-0 pets and owned weighted pets, which give the start of the
        // second and third groups. With 2 weight-0, 3 owned and 1 unowned pet, the groups take
        // slots 0-1, 2-4 and 5.
        int hidenCount = 0;
        int allPetCount = 0;

        for (int i = 0; i < PetManager.Singleton.PetsList.Count; i++)
        {
            PetData data = PetManager.Singleton.PetsList[i];
            if (data.weight == 0)
            {
                hidenCount++;
                continue;
            }

            PetObj obj = PetManager.Singleton.GetPetObj(data.id);
            if (obj != null)
            {
                allPetCount++;
            }
        }

        int unlockCount = 0;
        int hidenIndex = 0;
        int lockIndex = 0;

        for (int i = 0; i < PetManager.Singleton.PetsList.Count; i++)
        {
            PetData data = PetManager.Singleton.PetsList[i];

            int index = 0;

            if (data.weight == 0)
            {
                index = hidenIndex;
                hidenIndex++;
            }
            else
            {
                PetObj obj = PetManager.Singleton.GetPetObj(data.id);

                if (obj != null)
                {
                    index = hidenCount + unlockCount;
                    unlockCount++;
                }
                else
                {
                    index = hidenCount + allPetCount + lockIndex;
                    lockIndex++;
                }
            }

            m_showPets[index] = data;
        }

        for (int i = 0; i < m_showPets.Count; i++)
        {
            PetData data = m_showPets[i];
            UIButton btn = m_pets[i];
            btn.gameObject.SetActive(true);
            btn.transform.LocalPositionX(m_petitem.transform.localPosition.x + (i / 2) * 108);

            // The BillingCrush skin spaces rows 130 apart instead of 108.
            if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
            {
                btn.transform.LocalPositionY(m_petitem.transform.localPosition.y - (i % 2) * 130);
            }
            else
            {
                btn.transform.LocalPositionY(m_petitem.transform.localPosition.y - (i % 2) * 108);
            }

            UISprite state = UIToolkits.FindComponent<UISprite>(btn.transform, "State");

            state.gameObject.SetActive(true);

            // Owned pets show their Block sprite and level, with the State overlay hidden. Locked
            // weight-0 pets show the _1 variant, and other locked pets show None. Locked pets keep
            // the State overlay.
            if (PetManager.Singleton.GetPetObj(data.id) != null)
            {
                btn.normalSprite = "Block" + data.id.ToInt();
                UIToolkits.FindComponent<UISprite>(btn.transform, "State").gameObject.SetActive(false);

                PetObj obj = PetManager.Singleton.GetPetObj(data.id);

                UIToolkits.FindComponent<UILabel>(btn.transform, "LevelTxt").text = "Lv" + obj.level;
            }
            else
            {
                if (data.weight == 0)
                {
                    btn.normalSprite = "Block" + data.id.ToInt() + "_1";
                }
                else
                {
                    btn.normalSprite = "None";
                }

                UIToolkits.FindComponent<UILabel>(btn.transform, "LevelTxt").text = string.Empty;

                UIToolkits.FindComponent<UISprite>(btn.transform, "State").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Set once the cloud-login refresh has run, so that refresh happens at most once per window
    /// instance.
    /// </summary>
    private bool m_refreshForCloud = false;
    public override void OnUpdate()
    {
        base.OnUpdate();

        // Rebuilds the list the first time cloud login reports LoginSuccess.
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && !m_refreshForCloud)
        {
            m_refreshForCloud = true;
            RefreshPetList();
        }
    }
    public override void OnHide()
    {
        base.OnHide();
        // When the challenge list is open and visible and no sub-window is open, this calls
        // PopPetList on the challenge list and HideAllItem(false).
        if (UIWindowManager.Singleton.GetUIWindow<UIChallengeList>() != null && UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().Visible && LoginState.Instance.SubWindowCount == 0)
        {
            UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().PopPetList();
            HudManager.Instance.HideAllItem(false);
        }
    }
}
