/*
 * Drives the profile popup for either the local player or another player. OnCreate finds the
 * widgets, clones the pet card and head button templates into fixed pools, and wires the clicks.
 * ShowDetailsByUserId is the entry point: an empty or own id fills the view from local data
 * through ShowMyDetials, and any other id loads that player from the cloud and shows them through
 * ShowOtherUserDetials. m_currendUserId is the shared state that tells the handlers which view is
 * showing. An empty value means the player's own profile, and only then are pet clicks and the
 * one-time point sync in OnUpdate active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class UIUserInfo : UIWindow
{
	private UILabel m_nameLabel;

	private SocialHeadTexture m_myhead;

	private TweenScale m_headScale;

	private string m_name;

	private string m_currendUserId;

	private TweenScale m_tipScale;

	private Transform m_petcard;

	private UIButton m_sentimentBtn;

	private UIButton m_changeNameBtn;

	private TweenPosition m_sentimentScale;

	private TweenScale m_copyTip;

	/// <summary>
	/// Blocks OnBack while true.
	/// </summary>
	private bool m_waitingFlyEffect;

	private UIScrollView m_scrollview;

	/// <summary>
	/// Pool of pet card transforms built once in OnCreate, one per entry in
	/// PetManager.Singleton.PetsList. RefreshPetList reuses them by index.
	/// </summary>
	private List<Transform> m_petBtns = new List<Transform>();

	/// <summary>
	/// Set once the reputation and pet point labels have been refreshed after cloud login. Nothing
	/// resets it, so that refresh runs at most once per window instance.
	/// </summary>
	private bool m_hasSyncPetPoint;

	/// <summary>
	/// Six avatar buttons laid out as three rows of two. The array position plus one is the head
	/// number saved by SelectHead.
	/// </summary>
	private UIButton[] m_heads = new UIButton[6];

	public override void OnCreate()
	{
		base.OnCreate();
		m_nameLabel = GetChildComponent<UILabel>("NameText");
		m_myhead = GetChildComponent<SocialHeadTexture>("MapHead");
		m_changeNameBtn = GetChildComponent<UIButton>("EditNameBtn");
		m_headScale = GetChildComponent<TweenScale>("HeadBoard");
		m_tipScale = GetChildComponent<TweenScale>("UITip");
		m_sentimentBtn = GetChildComponent<UIButton>("SentimentBtn");
		m_sentimentScale = GetChildComponent<TweenPosition>("SentimentBtn");
		m_copyTip = GetChildComponent<TweenScale>("UICopyTip");
		m_scrollview = GetChildComponent<UIScrollView>("ListPet");
		// Tapping the background or the tip itself closes any open tip.
		AddChildComponentMouseClick("Main", delegate
		{
			HideTip();
		});
		AddChildComponentMouseClick("UITip", delegate
		{
			HideTip();
		});
		AddChildComponentMouseClick("WhatBtn1", delegate
		{
			m_tipScale.gameObject.SetActive(true);
			m_tipScale.transform.localPosition = new Vector3(200f, -75f, 0f);
			m_tipScale.ResetToBeginning();
			// Clearing onFinished removes the deactivate callback that HideTip may have left.
			// Without this, the tip would switch itself off right after this forward play ends.
			m_tipScale.onFinished.Clear();
			m_tipScale.PlayForward();
			// Fills the shared tip label with the explanation for the first help button. WhatBtn2
			// reuses the same tip at a lower position.
			GetChildComponent<UILabel>("TipContent").text = "参加挑战赛获得荣誉点，荣誉点则代表着实力与荣耀！";
		});
		AddChildComponentMouseClick("WhatBtn2", delegate
		{
			m_tipScale.gameObject.SetActive(true);
			m_tipScale.transform.localPosition = new Vector3(200f, -126f, 0f);
			m_tipScale.ResetToBeginning();
			m_tipScale.onFinished.Clear();
			m_tipScale.PlayForward();
			GetChildComponent<UILabel>("TipContent").text = "宠物点能够用来解锁和升级宠物，参加挑战赛可以获得宠物点奖励";
		});
		AddChildComponentMouseClick("CancelBtn", delegate
		{
			GetChildComponent<UISprite>("PopDark").gameObject.SetActive(false);
			HideTip();
			OnBack();
		});
		AddChildComponentMouseClick("SentimentBtn", delegate
		{
			// Praise only applies to another player's profile. On the own profile the id is empty.
			if (!string.IsNullOrEmpty(m_currendUserId))
			{
				// Disabled before the cloud request so that repeated taps cannot send several
				// praises.
				m_sentimentBtn.isEnabled = false;
				CloudStore.Instance.GetOtherUserInfo(m_currendUserId, synRankingToServer: true, delegate(CloudGameUser userdata)
				{
					HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, m_sentimentBtn.transform, 2);
					userdata.PublicData.Sentiment++;
					// TotalSentiment is only increased after the other player's public data has
					// been saved.
					userdata.PublicData.Save(delegate
					{
						LocalUser.Current.GameStatistics.TotalSentiment++;
					});
					LocalUser.Current.SaveSentimentRecord(m_currendUserId);
					// Closing stays blocked during the fly effect. It is re-enabled two seconds
					// after the PraiseUser callback, together with hiding the HUD items that were
					// shown only for pet points.
					GetChildComponent<UIButton>("CancelBtn").isEnabled = false;
					m_sentimentScale.ResetToBeginning();
					HudManager.Instance.SetShowItem(star: false, mapstar: false, reputation: false, petpoint: true, heart: false, ruby: false, gold: false, energy: false);
					HudManager.Instance.PraiseUser(m_currendUserId, m_sentimentBtn, delegate
					{
						Timer.AddDelayFunc(2f, delegate
						{
							HudManager.Instance.HideAllItem(false);
							GetChildComponent<UIButton>("CancelBtn").isEnabled = true;
						});
					});
				});
			}
		});
		AddChildComponentMouseClick("EditNameBtn", delegate
		{
			BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIChangeName>());
		});
		int index = 0;
		// PetCard1 is the template. The first pet reuses it, and each further pet gets a clone
		// under the same parent, at the same scale and start position, because RefreshPetList
		// positions them later.
		m_petcard = GetChildComponent<Transform>("PetCard1");
		for (int i = 0; i < PetManager.Singleton.PetsList.Count; i++)
		{
			GameObject card = null;
			if (index == 0)
			{
				card = m_petcard.gameObject;
			}
			else
			{
				card = UnityEngine.Object.Instantiate(m_petcard.gameObject);
				card.transform.parent = m_petcard.transform.parent;
				card.transform.localScale = m_petcard.transform.localScale;
				card.transform.localPosition = m_petcard.transform.localPosition;
			}
			card.GetComponent<UIButton>().normalSprite = "BlockNone";
			m_petBtns.Add(card.transform);
			index++;
		}
		// Fills the pool with the local pets right away, so the window starts out showing the
		// player's own pets.
		RefreshPetList(PetManager.Singleton.MyPets);
		index = 0;
		Transform headTemplate = GetChildComponent<Transform>("Head1");
		// Builds the 3 by 2 avatar grid from Head1, shifting each clone 85 units right per column
		// and 85 down per row. For example, j=1, k=1 gives index 3, sprite "Head4", and an offset
		// of (+85, -85).
		for (int j = 0; j < 3; j++)
		{
			for (int k = 0; k < 2; k++)
			{
				GameObject head = null;
				if (j == 0 && k == 0)
				{
					head = headTemplate.gameObject;
				}
				else
				{
					head = UnityEngine.Object.Instantiate(headTemplate.gameObject);
					head.transform.parent = headTemplate.parent;
					head.transform.localPosition = headTemplate.localPosition;
					head.transform.localScale = headTemplate.localScale;
					head.LocalPositionX(headTemplate.localPosition.x + k * 85);
					head.LocalPositionY(headTemplate.localPosition.y - j * 85);
				}
				m_heads[index] = head.GetComponent<UIButton>();
				m_heads[index].normalSprite = "Head" + (index + 1);
				index++;
				UIToolkits.AddChildComponentMouseClick(head, SelectHead);
			}
		}
	}

	/// <summary>
	/// Plays the tip tween backwards and deactivates the tip once it ends. The copy tip is hidden
	/// at once.
	/// </summary>
	private void HideTip()
	{
		m_tipScale.PlayReverse();
		EventDelegate.Set(m_tipScale.onFinished, delegate
		{
			m_tipScale.gameObject.SetActive(false);
		});
		m_copyTip.gameObject.SetActive(false);
	}

	public void SetLoading(bool val, bool showAnim = false)
	{
		// The showAnim flag is not passed on; only val reaches WindowHelper.LoadingData.
		if (val)
		{
			WindowHelper.LoadingData(this);
		}
		else
		{
			WindowHelper.LoadingData(this, bShowWindow: false);
		}
	}

	public void OnBack()
	{
		if (!m_waitingFlyEffect)
		{
			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
		}
	}

	/// <summary>
	/// Assigns the map's entries in order to m_petBtns, one card per entry, and hides every card
	/// left over. The map must hold no more entries than cards were created in OnCreate. With more
	/// than 8 pets the cards fill two rows column by column; otherwise they fill rows of four. For
	/// example, index 5 with 9 pets gives row 1 and column 2, so y moves by -124 and x by +216.
	/// With 5 pets, index 5 gives row 1 and column 1, so y moves by -124 and x by +108.
	/// </summary>
	public void RefreshPetList(Dictionary<PetEnum, PetObj> petsMap)
	{
		m_scrollview.ResetPosition();
		int index = 0;
		using (Dictionary<PetEnum, PetObj>.Enumerator enumerator = petsMap.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<PetEnum, PetObj> entry = enumerator.Current;
				GameObject card = m_petBtns[index].gameObject;
				card.SetActive(value: true);
				UILabel levelLabel = card.transform.FindComponent<UILabel>("LevelTxt");
				if (petsMap.Count > 8)
				{
					card.transform.LocalPositionY(m_petcard.transform.localPosition.y - (index % 2) * 124f);
					card.transform.LocalPositionX(m_petcard.transform.localPosition.x + (index / 2) * 108f);
				}
				else
				{
					card.transform.LocalPositionY(m_petcard.transform.localPosition.y - (index / 4) * 124f);
					card.transform.LocalPositionX(m_petcard.transform.localPosition.x + (index % 4) * 108f);
				}
				PetData pet = entry.Value.petData;
				// The card sprite is "Block" plus the pet's enum number. Cards keep "BlockNone"
				// from OnCreate until first used.
				card.GetComponent<UIButton>().normalSprite = "Block" + entry.Key.ToInt();
				levelLabel.text = "Lv" + entry.Value.level;
				UIToolkits.AddChildComponentMouseClick(card, delegate
				{
					// Opening the pet list is allowed only on the player's own profile and while
					// the challenge list is not visible.
					if (string.IsNullOrEmpty(m_currendUserId) && !UIWindowManager.Singleton.IsVisible<UIChallengeList>())
					{
						GetChildComponent<UISprite>("PopDark").gameObject.SetActive(false);
						UIPetList petList = UIWindowManager.Singleton.GetUIWindow<UIPetList>();
						petList.SetShowPet(pet.id);
						BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(petList);
					}
				});
				index++;
			}
		}
		for (int i = index; i < m_petBtns.Count; i++)
		{
			m_petBtns[i].gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Re-enables all avatar buttons, then takes the clicked button's position in m_heads as the
	/// head choice. For example, the third button is stored as "3". The choice is saved locally,
	/// and the user data is uploaded only when ChangeHead returns true. After that the head board
	/// is tweened away and the own profile is redrawn.
	/// </summary>
	private void SelectHead()
	{
		foreach (UIButton head in m_heads)
		{
			head.isEnabled = true;
		}
		int headIndex = Array.IndexOf(m_heads, UIButton.current);
		LocalUser.Current.LocalHead = (headIndex + 1).ToString();
		DB.SetString("LocalHead", LocalUser.Current.LocalHead);
		if (CloudLoginManager.Instance.ChangeHead(LocalUser.Current.LocalHead))
		{
			CloudLoginManager.Instance.UploadUserData();
		}
		m_headScale.gameObject.SetActive(true);
		m_headScale.PlayReverse();
		EventDelegate.Set(m_headScale.onFinished, delegate
		{
			m_headScale.gameObject.SetActive(false);
		});
		ShowMyDetials();
	}

	/// <summary>
	/// Ignored unless the challenge and pet features are both on and the flow is Map or
	/// ChallengeScreen. The window is popped up before any data is ready, so other players'
	/// profiles show a loading state until the cloud callback fills them in.
	/// </summary>
	public void ShowDetailsByUserId(string userid = "", string userName = "", string headUrl = "")
	{
		if (!GameEnviroment.Instance.UseChallenge || !GameEnviroment.Instance.OpenPet || (GlobalVars.CurAppFlow != TAppFlow.Map && GlobalVars.CurAppFlow != TAppFlow.ChallengeScreen))
		{
			return;
		}
		LoginState.Instance.PopUpSubWindow(this);
		m_currendUserId = userid;
		m_sentimentBtn.isEnabled = false;
		// An id equal to the signed-in user's id is treated as an empty one, so the player's own
		// profile always uses local data.
		if (userid == CloudLoginManager.Instance.CurrentUser.UserId)
		{
			m_currendUserId = string.Empty;
			userid = string.Empty;
		}
		if (string.IsNullOrEmpty(userid))
		{
			m_currendUserId = string.Empty;
			SetLoading(val: false);
			ShowMyDetials();
			m_nameLabel.text = LocalUser.Current.GetDisplayName();
			m_changeNameBtn.gameObject.SetActive(!SocialLoginManager.Instance.HasLogined());
		}
		else
		{
			m_changeNameBtn.gameObject.SetActive(false);
			// An id equal to the account name is also treated as the own profile.
			if (userid == CloudLoginManager.Instance.Account)
			{
				m_currendUserId = string.Empty;
				SetLoading(val: false);
				ShowMyDetials();
			}
			else
			{
				// The praise button tween stays off until ShowOtherUserDetials decides whether
				// praise is allowed.
				m_sentimentScale.enabled = false;
				SetLoading(val: true);
				CloudStore.Instance.GetOtherUserInfo(userid, synRankingToServer: false, delegate(CloudGameUser userdata)
				{
					SetLoading(val: false, showAnim: true);
					m_myhead.TryDisplayHead(userdata.HeadUrl);
					ShowOtherUserDetials(userdata);
				});
			}
		}
	}

	public override void OnCloseWindow()
	{
		base.OnCloseWindow();
		// Sends a pending new name to the cloud when the window closes, then clears it so that the
		// same name is not sent twice.
		if (!string.IsNullOrEmpty(m_name))
		{
			CloudLoginManager.Instance.ChangeName(m_name);
		}
		m_name = null;
		HideTip();
	}

	public override void OnShow()
	{
		base.OnShow();
		// A banner ad is shown only for the JewelWitch skin when ads have not been removed. OnHide
		// hides it under the same condition.
		if (GameEnviroment.Instance.CurSkin == SkinName.JewelWitch && !GlobalVars.Ads.HasBuyRemoveAds)
		{
			GlobalVars.Ads.ShowBanner(GameEnviroment.Instance.GetAdsId(PlacementID.ProfileScreen));
		}
	}

	public void ShowMyDetials()
	{
		if (!GameEnviroment.Instance.OpenPet)
		{
			return;
		}
		m_sentimentBtn.gameObject.SetActive(value: false);
		m_nameLabel.text = LocalUser.Current.GetDisplayName();
		RefreshPetList(PetManager.Singleton.MyPets);
		if (GlobalVars.DeveloperMode)
		{
			GetChildComponent<UILabel>("UserId").text = "ID:" + DB.GetString("UserShortId");
		}
		else
		{
			GetChildComponent<UILabel>("UserId").text = string.Empty;
		}
		// A player with no finished stages is shown as level 1.
		GetChildComponent<UILabel>("LevelTxt").text = (LocalUser.Current.FinishedStageCount != 0) ? LocalUser.Current.FinishedStageCount.ToString() : "1";
		GetChildComponent<UILabel>("StarTxt").text = LocalUser.Current.TotalStar.ToString();
		GetChildComponent<UILabel>("ReputationTxt").text = LocalUser.Current.Reputation.ToString();
		GetChildComponent<UILabel>("FriendPointTxt").text = LocalUser.Current.PetPoint.ToString();
		m_myhead.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr());
		foreach (Transform m_petBtn in m_petBtns)
		{
			if (m_petBtn.gameObject.activeSelf)
			{
				m_petBtn.GetComponent<UIButton>().isEnabled = true;
			}
		}
	}

	/// <summary>
	/// Whether the praise button is shown depends on CanSentiment with the user id. Whether it is
	/// enabled, along with its tween, depends on CanSentiment with the account. The pets shown come
	/// from the other player's pet list mapped through PetManager.
	/// </summary>
	private void ShowOtherUserDetials(CloudGameUser data)
	{
		m_sentimentBtn.gameObject.SetActive(LocalUser.Current.CanSentiment(data.UserId));
		if (LocalUser.Current.CanSentiment(data.Account))
		{
			m_sentimentBtn.isEnabled = true;
			m_sentimentScale.enabled = true;
		}
		if (GlobalVars.DeveloperMode)
		{
			GetChildComponent<UILabel>("UserId").text = "ID:" + data.NumberId;
		}
		else
		{
			GetChildComponent<UILabel>("UserId").text = string.Empty;
		}
		GetChildComponent<UILabel>("LevelTxt").text = data.AvailabeStage.ToString();
		// The star total is the sum of that player's per-stage star counts.
		GetChildComponent<UILabel>("StarTxt").text = data.Stars.Sum().ToString();
		GetChildComponent<UILabel>("ReputationTxt").text = data.ChallengeReputation.ToString();
		GetChildComponent<UILabel>("FriendPointTxt").text = data.ChallengeFriendPoint.ToString();
		RefreshPetList(PetManager.Singleton.GetPetsMap(data.Pets));
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		bool isLogin = SocialLoginManager.Instance.HasLogined();
		// Once cloud login succeeds without a social login, the own profile's reputation and pet
		// points are re-read from LocalUser a single time.
		if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && !isLogin && string.IsNullOrEmpty(m_currendUserId) && !m_hasSyncPetPoint)
		{
			m_hasSyncPetPoint = true;
			GetChildComponent<UILabel>("ReputationTxt").text = LocalUser.Current.Reputation.ToString();
			GetChildComponent<UILabel>("FriendPointTxt").text = LocalUser.Current.PetPoint.ToString();
		}
	}

	public override void OnHide()
	{
		base.OnHide();
		if (GameEnviroment.Instance.CurSkin == SkinName.JewelWitch && !GlobalVars.Ads.HasBuyRemoveAds)
		{
			GlobalVars.Ads.HideBanner();
		}
	}
}
