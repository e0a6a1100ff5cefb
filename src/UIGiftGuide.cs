using UnityEngine;
using UnityEngine.Analytics;
using System;

public class UIGiftGuide : UIWindow
{
	private Transform m_itemBoard;
	private GameRewards m_rewards;
	private Animation m_centerAnim;
	private Animation m_bottomAnim;
	private Animation m_topAnim;
	private ShowSimpleUIEffect m_bottomEffect;
	private TweenScale m_scale;
	private UIButton m_btOK;
	private UIButton m_doubleBtn;
	private UIButton m_videoBtn;
	private UIButton m_btClose;
	private TweenAlpha m_darkAlpha;
	private UISprite m_finger;
	private UIButton m_boxBtn;
	private string giftvideoId;
	private UIGroupTransform m_groupTrans;
	private UISprite m_boxProgress;
	private TweenScale m_boxScale;
	private TweenScale m_bigBoxScale;
	private TweenAlpha m_itemAlpha;
	private bool canGetGift = false;
	private bool m_hasPlayEnd = false;
	private int m_guidStage;
	private bool m_refreshProgress;
	private float m_targetProgress;
	private int animNum = -1;
	public UIGiftGuide ()
	{
		
	}

	public override void OnCreate ()
	{
		base.OnCreate ();
		m_itemBoard = GetChildComponent<Transform> ("ItemPosBoard");
		m_centerAnim = GetChildComponent<Animation> ("Center");
		m_bottomAnim = GetChildComponent<Animation> ("LevelAni");
		m_topAnim = GetChildComponent<Animation> ("TopAni");
		m_bottomEffect = GetChildComponent<ShowSimpleUIEffect> ("GiftBoard");
		m_btOK = GetChildComponent<UIButton> ("BtOK");
		m_videoBtn = GetChildComponent<UIButton> ("BtVideo");
		m_darkAlpha = GetChildComponent<TweenAlpha> ("Dark");
		m_finger = GetChildComponent<UISprite> ("Finger");
		m_boxBtn = GetChildComponent<UIButton> ("BackroundBox");
		m_doubleBtn = GetChildComponent<UIButton> ("BtnDouble");
		m_boxProgress = GetChildComponent<UISprite> ("GiftProgress");
		m_groupTrans = GetChildComponent<UIGroupTransform> ("DoublePanel");

		m_boxScale = GetChildComponent<TweenScale> ("GiftBox");
		m_itemAlpha = GetChildComponent<TweenAlpha> ("ItemAnimBoard");

		m_bigBoxScale = GetChildComponent<TweenScale> ("BoxBoard");
		m_btClose = GetChildComponent<UIButton> ("BtClose");
		AddChildComponentMouseClick ("BtClose", delegate {
			HideWindow (false);
		});

		AddChildComponentMouseClick ("BtOK", delegate {
			DB.SetInt ("GiftGuidStage", m_guidStage + 4);
			DB.SetInt ("GetGiftGuidReward", 0);
			m_btOK.isEnabled = false;
			if (m_doubleBtn != null)
			{
				m_doubleBtn.isEnabled = false;
			}

			GetReward(0.5f);
			m_boxProgress.fillAmount = 0;
		});

		AddChildComponentMouseClick ("BtVideo", delegate {
			UIWindowManager.Singleton.GetUIWindow<UIADVideoTip>().ShowADTip(delegate {
				DB.SetInt ("GetGiftGuidReward", 0);
				
				m_btOK.isEnabled = false;

				if (m_videoBtn != null)
				{
					m_videoBtn.isEnabled = false;
				}

				if (m_doubleBtn != null)
				{
					m_doubleBtn.isEnabled = false;
				}

				if (GameEnviroment.Instance.EnableGA)
				{
					AnalyticsEvent.Custom("Ads:GiftBox");
				}
                #if UNITY_WEBGL
                WindowSDKUtils.WatchADBegin();
                #endif
                GlobalVars.Ads.ShowVideo(delegate {
						GetReward(0.5f);
						#if UNITY_WEBGL
                        WindowSDKUtils.WatchADEnd();
                        #endif
				},giftvideoId);

				m_boxProgress.fillAmount = 0;
			},Localization.Get("TitleFreeGift"),Localization.Get("WatchGetGift"));
		});

		AddChildComponentMouseClick ("BtnDouble", delegate {
			DB.SetInt ("GiftGuidStage", m_guidStage + 4);
			DB.SetInt ("GetGiftGuidReward", 0);
			m_btOK.isEnabled = false;
			if (m_doubleBtn != null)
			{
				m_doubleBtn.isEnabled = false;
			}
			m_boxProgress.fillAmount = 0;
			if (GameEnviroment.Instance.EnableGA)
			{
				AnalyticsEvent.Custom("Ads:GiftBox");
			}
			#if UNITY_WEBGL
            WindowSDKUtils.WatchADBegin();
            #endif
			GlobalVars.Ads.ShowGiftAd(delegate {
				GetReward(1f);
				#if UNITY_WEBGL
	            WindowSDKUtils.WatchADEnd();
	            #endif
			},giftvideoId);
		});

		AddChildComponentMouseClick ("BackroundBox", delegate {
			m_boxBtn.isEnabled = false;
			m_bigBoxScale.ResetToBeginning ();
			m_bigBoxScale.PlayForward ();
			EventDelegate.Set (m_bigBoxScale.onFinished, delegate {
				m_bigBoxScale.gameObject.SetActive (false);
			});
			RefreshGift ();
			m_itemAlpha.transform.gameObject.SetActive (true);
			m_itemAlpha.ResetToBeginning ();
			m_itemAlpha.PlayForward ();
		});

		giftvideoId = GameEnviroment.Instance.GetAdsId(PlacementID.giftBox);
	}

	public override void OnHide ()
	{
		base.OnHide ();
		UIWindowManager.Singleton.GetUIWindow<UIMask>().HideWindow(true);
		UIWindowManager.Singleton.GetUIWindow<UIRetry>().ActivieButtons();
	}

	public bool NeedGetReward ()
	{
		if (!GameEnviroment.Instance.OpenGiftGuide)
		{
			return false;
		}
		return DB.GetInt ("GetGiftGuidReward") > 0;
	}

	private void GetReward (float sale = 1f)
	{
		GlobalVars.ResourceSource = "GiftGuide";
		int index = 1;
		foreach (var rw in m_rewards.Items) {
			Transform pos = UIToolkits.FindComponent<Transform> (m_itemBoard, "Item" + index);
			
			if (rw.Type == GameRewardType.Gold) {
				PaymentManager.GetInstance().AddCoins((int)(rw.Value * sale),true);
				TDGAVirtualCurrency.OnReward(rw.Value,"Guide");
				HudManager.Instance.PlayFlyEffect (HudFlyEffect.Gold, pos, (int)(rw.Value * sale));
			}else if (rw.Type == GameRewardType.Item) {
				
				GameUserItemManager.Instance.AddItem(rw.ItemId, (int)(rw.Value * sale),rw.TimeLimit);
				HudManager.Instance.PlayFlyItem (rw.ItemId, pos, (int)(rw.Value * sale));
			} else if (rw.Type == GameRewardType.PetPoint) {
				PetManager.Singleton.AddPetPoint ((int)(rw.Value * sale));
				HudManager.Instance.PlayFlyEffect (HudFlyEffect.PetPoint, pos, (int)(rw.Value * sale));
			}
			index++;
		}
		Timer.AddDelayFunc (1.5f, delegate {
			if (GlobalVars.CurAppFlow == TAppFlow.Map)
			{
				UIWindowManager.Singleton.GetUIWindow<UIStageInfo>().ShowEffect();
			}
			else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
			{
				UIWindowManager.Singleton.GetUIWindow<UIRetry>().ShowEffect();
			}

			if (m_videoBtn == null)
			{
				HideWindow (false);
			}
			else
			{
				if (m_videoBtn.isEnabled)
				{
					if (GlobalVars.Ads.IsGiftAdAvailable(giftvideoId))
					{
						m_videoBtn.gameObject.SetActive(true);
						m_btOK.gameObject.SetActive(false);
						m_btClose.gameObject.SetActive(true);
						return;
					}
					else
					{
						HideWindow(false);
				    }
				}
				else
				{
					HideWindow(false);
				}
			}
		});
	}

	private void FlyEndCallback ()
	{
		if (GlobalVars.CurAppFlow == TAppFlow.Map)
		{
			UIWindowManager.Singleton.GetUIWindow<UIStageInfo>().ShowEffect();
		}
		else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
		{
			UIWindowManager.Singleton.GetUIWindow<UIRetry>().ShowEffect();
		}
		HideWindow (false);
	}

	public override void OnShow ()
	{
		base.OnShow ();
		GetChildComponent<Transform>("Center").gameObject.SetActive(false);
		GetChildComponent<Transform>("Bottom").gameObject.SetActive(true);
		m_guidStage = DB.GetInt("GiftGuidStage", 4);
		canGetGift = false;
		if (m_videoBtn != null)
		{
			m_videoBtn.isEnabled = true;
			m_videoBtn.gameObject.SetActive(false);
		}
		m_btOK.gameObject.SetActive(true);
		if (m_btClose != null)
		{
			m_btClose.gameObject.SetActive(false);
		}
		if (DB.GetInt("GetGiftGuidReward") == 1)
		{
			m_targetProgress = 1;
			m_refreshProgress = true;
			HudManager.Instance.SetShowItem(true, true, false, false, false, false, false, false);
		}
		for (int i = 0; i < 4; i++)
		{
			int stage = m_guidStage - (3 - i);

			Transform level = GetChildComponent<Transform>("Level" + (i + 1));
			UILabel label = UIToolkits.FindComponent<UILabel>(level, "Num");
			UISprite bg = UIToolkits.FindComponent<UISprite>(level, "Bg");
			label.text = stage.ToString();
			if (stage < LocalUser.Current.FinishedStageCount)
			{
				bg.spriteName = "MapPointStar" + LocalUser.Current.StageStars[stage - 1];
			}
			else
			{
				bg.spriteName = "MapPoint_NotOpen";
			}
			if (stage == LocalUser.Current.FinishedStageCount)
			{
				if (DB.GetInt("GiftGuidProgress") == 0)
				{
					m_targetProgress = (i + 1) / 4f;
					bg.spriteName = "MapPointStar" + LocalUser.Current.StageStars[stage - 1];
					canGetGift = false;
				}
				else 
				{
					canGetGift = true;
				}
			}
		}
	}

	public override void OnShowEffectPlayOver ()
	{
		base.OnShowEffectPlayOver ();
		m_guidStage = DB.GetInt("GiftGuidStage", 4);
		for (int i = 0; i < 4; i++)
		{
			int tmpIndex = i;
			int stage = m_guidStage - (3 - i);

			Transform level = GetChildComponent<Transform>("Level" + (i + 1));
			UISprite bg = UIToolkits.FindComponent<UISprite>(level, "Bg");
			if (stage == LocalUser.Current.FinishedStageCount && DB.GetInt("GiftGuidProgress") == 1)
			{
				if (tmpIndex == 3)
				{
					DB.SetInt("GetGiftGuidReward", 1);
					HudManager.Instance.SetShowItem(true, true, false, false, false, false, false, false);
				}
				canGetGift = true;

				Vector2 from = level.GetUIObjectScreenPos(CurCamera);
				Vector2 to = m_boxScale.transform.GetUIObjectScreenPos(CurCamera);
				Transform attach = null;
				attach = FlyEffectManager.Singleton.AddTweenerAnim("GiftGuidChange", level, delegate {
					UIToolkits.FindComponent<UISprite>(attach, "Bg").spriteName = "MapPointStar" + LocalUser.Current.StageStars[stage - 1];
					bg.spriteName = "MapPointStar" + LocalUser.Current.StageStars[stage - 1];
					FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, "EndRewardEffect", "GiftGuidFly", from, to, 0f, 0, delegate {
						DB.SetInt("GiftGuidProgress", 0);
						m_targetProgress = (tmpIndex + 1) / 4f;
						m_boxScale.ResetToBeginning();
						m_boxScale.PlayForward();
						m_boxScale.onFinished.Clear();
						EventDelegate.Set(m_boxScale.onFinished, delegate {
							m_refreshProgress = true;
						});
					});
				});
			}
		}
	}

	public void SetGiftGuidProgress ()
	{
		DB.SetInt ("GiftGuidProgress", 1);
	}

	public override void OnUpdate ()
	{
		base.OnUpdate ();
		if (m_refreshProgress)
		{
			m_boxProgress.fillAmount += Time.deltaTime * 2;
			if (m_boxProgress.fillAmount >= m_targetProgress)
			{
				m_refreshProgress = false;
				m_boxProgress.fillAmount = m_targetProgress;
				if (m_targetProgress == 1)
				{
					if (DB.GetInt("GetGiftGuidReward") == 1)
					{
						GetChildComponent<Transform>("Center").gameObject.SetActive(true);
						m_darkAlpha.ResetToBeginning();
						m_darkAlpha.PlayForward();
						Vector2 from = m_boxScale.transform.GetUIObjectScreenPos(CurCamera);
						Vector2 to = GetChildComponent<Transform> ("BackroundBox").GetUIObjectScreenPos(CurCamera);
						FlyEffectManager.Singleton.AddFlyEffect (EffectSprite.UIBoardSpriteOnUI, "Pic-GuideBox-GiftBox", "GiftBoxFly", from, to, 0, 0, delegate {
							m_bigBoxScale.transform.localScale = Vector3.one;
							m_bigBoxScale.transform.gameObject.SetActive(true);
						});
						m_bottomEffect.HideEffect (null);
					}
				}
			}
		}
	}

	public override void OnShowEffectPlayOver (string effectName)
	{
		base.OnShowEffectPlayOver (effectName);
		Debug.Log(effectName);
	}
	public override void OnHideEffectPlayOver ()
	{
		base.OnHideEffectPlayOver ();
		m_itemAlpha.gameObject.SetActive(false);
	}
	private void RefreshGift ()
	{
		if (CustomConfig.GuideRewards.Count == 0)
		{
			return;
		}
		Debug.Log("GuideRewards lenth = " + CustomConfig.GuideRewards.Count);
		m_rewards = CustomConfig.GuideRewards [Mathf.Min(m_guidStage / 4 - 1, CustomConfig.GuideRewards.Count - 1)];
		for (int i = 0; i < 4; i++)
		{
			UIToolkits.FindComponent<Transform>(m_itemBoard, "Item" + (i + 1)).gameObject.SetActive(false);
			UIToolkits.FindComponent<Transform>(m_itemBoard, "Num" + (i + 1)).gameObject.SetActive(false);
		}
		if (m_rewards.Items.Count == 4)
		{
			m_itemBoard.LocalPositionX(-190);
		}
		else if (m_rewards.Items.Count == 3)
		{
			m_itemBoard.LocalPositionX(-125);
		}
		else if (m_rewards.Items.Count == 2)
		{
			m_itemBoard.LocalPositionX(-65);
		}
		else if (m_rewards.Items.Count == 1)
		{
			m_itemBoard.LocalPositionX(0);
		}
		for (int i = 0; i < m_rewards.Items.Count; i++)
		{
			GameRewards.RewardValue rValue = m_rewards.Items [i];
			UISprite sprit = UIToolkits.FindComponent<UISprite>(m_itemBoard, "Item" + (i + 1));
			sprit.gameObject.SetActive(true);
			UILabel label = UIToolkits.FindComponent<UILabel>(m_itemBoard, "Num" + (i + 1));
			label.gameObject.SetActive(true);
			if (rValue.Type == GameRewardType.Gold) 
			{
				sprit.spriteName = "BoxGold";
			} 
			else if (rValue.Type == GameRewardType.PetPoint) 
			{
				sprit.spriteName = "BoxPetPoint";
			} 
			else if (rValue.Type == GameRewardType.Item) 
			{
				sprit.spriteName = rValue.ItemId.ToString();
			} 
			label.text = ((int)(rValue.Value * 0.5f)).ToString();
		}
	}
}
