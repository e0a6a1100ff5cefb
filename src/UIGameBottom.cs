/*
 * Runs the bottom bar of four in-game item buttons. Tapping a button calls ChooseUseItem, which
 * runs CheckUseItemState: the player may be blocked, may use the item, or may be sent to the
 * purchase window. On success ChangeToUseItemState enlarges the chosen button, disables the
 * others, darkens the background and hides the head window. Board taps then arrive through
 * SelectTarget, and UseItem spends one item and calls HideUseItemState to restore the layout.
 * GlobalVars.UsingItem is the shared state that tells each step which item is active. The class
 * also shows expiry and free-item hints, stage tips and fly-in pickup effects.
 */
using UnityEngine;
using System;

public class UIGameBottom : UIWindow 
{
	private enum UseItemResult
	{
		/// <summary>
		/// 玩家移动中
		/// </summary>
		BlockMoving,
		
		/// <summary>
		/// 玩家金币不足
		/// </summary>
		NotEnoughMoney,
		
		/// <summary>
		/// 通过检查
		/// </summary>
		Success,

		BuyItem
	}

	/// <summary>
	/// 当前特效
	/// </summary>
	public Transform m_currentEffect;

	/// <summary>
	/// These four-slot arrays share one index: slot i is button i, its particle frame, type icon
	/// and count label, and item m_showitems[i].
	/// </summary>
	private UIButton[] m_itemBtn = new UIButton[4];
	private ParticleSystem [] m_itemframes = new ParticleSystem[4];
	private UISprite[] m_typeIcon = new UISprite[4];
	private UILabel[] m_freeItemLabel = new UILabel[4];

	/// <summary>
	/// 上一次我点击的按钮
	/// </summary>
	private UIButton m_lastPressBtn;
	private UIButton m_currentUseItemBtn;
	private UIButton m_itemConfirmBtn;

	private UILabel m_ItemText;

	private TweenPosition m_textBoard;
	private Vector3 m_textBoardPos;

	private TweenPosition m_itemBoard;
	private TweenPosition[] m_btTweenPosion = new TweenPosition[4];
	private TweenScale[] m_btTweenScale = new TweenScale[4];
	/// <summary>
	/// The tween start values are copied from the prefab once, so ChangeToUseItemState can reset
	/// from/to each time it runs.
	/// </summary>
	private Vector3[] m_btFrom = new Vector3[4];
	private Vector3[] m_btScaleFrom = new Vector3[4];

	/// <summary>
	/// Holds the first cell tapped for the exchange item. ChooseUseItem resets it to
	/// UnAvailablePos, so the next tap counts as the first pick.
	/// </summary>
	private Position m_exchangeFirstPos;

	/// <summary>
	/// PurchasedItem values stored as ints, in slot order; Array.IndexOf on this array converts an
	/// item to its slot.
	/// </summary>
	private int[] m_showitems;
	/// <summary>
	/// Rebuilt by UpdateItemButtons; OnShow reads it to decide whether the item board is visible.
	/// </summary>
	private int m_itemCount;

	private TweenScale m_introScale;

	private Transform m_tipBoard;
	private UILabel m_tipTxt;

	/// <summary>
	/// 是否锁住规则弹板动作
	/// </summary>
	private bool m_isLockItemUseBoard;

	/// <summary>
	/// The slot whose frame ShowTip lit. UpdateItemButtons leaves that frame on for Normal and Time
	/// items. Reset sets it to -1, meaning no slot.
	/// </summary>
	private int m_showingTip;

	/// <summary>
	/// Set while a hammer strike waits on its 0.5 s delay, so SelectTarget ignores further taps
	/// until the window reopens or a new item is chosen.
	/// </summary>
	private bool m_isItemUsed;

	/// <summary>
	/// True from ChangeToUseItemState until HideUseItemState actually closes the use state.
	/// </summary>
	public bool IsItemShown {
		get;
		set;
	}

	/// <summary>
	/// Set once a free-box copy is used; it suppresses UpdateFreeItemHint until Reset.
	/// </summary>
	public bool IsFreeItemUsed{
		get;
		set;
	}

	public UIGameBottom() {
		
	}

	public override WindowCamera GetDefaultCamera()
	{
		return WindowCamera.GameCamera;
	}

	public override UIWindowManager.Anchor GetDefaultAnchor()
	{
		return UIWindowManager.Anchor.BottomLeft;
	}

	public override void OnCreate() {
		base.OnCreate();

		m_introScale = GetChildComponent<TweenScale>("IntroBoard");

		GameObject effectRes = Resources.Load("Effects/Itemactivity") as GameObject;

		// Slot i finds the children named UseItem{i+1}Btn, FreeItem{i+1} and TypeIcon{i+1}.
		// Buttons start hidden until UpdateItemButtons. Each slot gets its own clone of the
		// Itemactivity effect, placed at the button's ParticleTag, to serve as its highlight
		// frame.
		for (int i = 0; i < 4; i++) {
			m_itemBtn[i] = GetChildComponent<UIButton>("UseItem" + (i + 1) + "Btn");
			m_btTweenPosion[i] = m_itemBtn[i].GetComponent<TweenPosition>();
			m_btTweenScale[i] = m_itemBtn[i].GetComponent<TweenScale>();
			m_btFrom[i] = m_btTweenPosion[i].from;
			m_btScaleFrom[i] = m_btTweenScale[i].from;

			m_freeItemLabel[i] = GetChildComponent<UILabel>("FreeItem" + (i + 1));

			m_itemBtn[i].gameObject.SetActive(false);

			m_typeIcon[i] = GetChildComponent<UISprite>("TypeIcon" + (i + 1));

            var flash = UnityEngine.Object.Instantiate<GameObject>(effectRes);
            flash.transform.parent = m_itemBtn[i].transform;
            flash.transform.localScale = effectRes.transform.localScale;
            flash.transform.localPosition = m_itemBtn[i].transform.Find("ParticleTag").localPosition;

            m_itemframes[i] = flash.transform.GetComponent<ParticleSystem>();
        }


        AddChildComponentMouseClick("CancelBtn", () => {
            // HideUseItemState returns true only when it really closed the use state; the buttons
            // are re-enabled either way.
            if (HideUseItemState()) {
                m_currentUseItemBtn = null;
                m_lastPressBtn = null;
            }

            for (int i = 0; i < m_itemBtn.Length; i++) {
                m_itemBtn[i].isEnabled = true;
            }

        });

		m_textBoard = GetChildComponent<TweenPosition>("ItemAlertBoard");
		m_textBoardPos = m_textBoard.transform.position;
		
		m_itemBoard = GetChildComponent<TweenPosition>("ItemBoardSprite");
		
		m_ItemText = GetChildComponent<UILabel>("ItemText");

		m_itemConfirmBtn = GetChildComponent<UIButton>("BtnUseItem");

		m_tipBoard = GetChildComponent<Transform>("TipBoard");
		m_tipTxt = GetChildComponent<UILabel>("ItemTip");

		m_showitems = new int[] { 5, 4, 14, 13 };

		int itemCount = 0;
		for (int i = 0; i < m_showitems.Length; i++) {
			itemCount++;

			// The item is declared inside the loop, so each click delegate captures its own item
			// and not the last one.
			var item = (PurchasedItem)m_showitems[i];
			UIToolkits.AddChildComponentMouseClick(m_itemBtn[i].gameObject, delegate() {
				ChooseUseItem( item );
			});

			// JellyCrush button sprites are the enum name plus the suffix "2"; other skins use the
			// bare enum name.
			if (GameEnviroment.Instance.CurSkin == SkinName.JellyCrush) {
				m_itemBtn[i].normalSprite = Enum.GetName(typeof(PurchasedItem), m_showitems[i]) + "2";
			} else {
				m_itemBtn[i].normalSprite = Enum.GetName(typeof(PurchasedItem), m_showitems[i]);
			}
		}

		AddChildComponentMouseClick("IntroBoard",delegate() {
			m_introScale.PlayReverse();
			// Clears the old handler before setting the new one, so the board is deactivated only
			// after the shrink finishes.
			m_introScale.onFinished.Clear();
			EventDelegate.Set(m_introScale.onFinished,delegate() {
				m_introScale.gameObject.SetActive(false);
			});
		});
	}

	void OnUseCancel() {
		HideUseItemState();
	}
	
	public override void OnUpdate() {
		base.OnUpdate();
	}

	public override void OnHide() {
		base.OnHide();
		// Clears the selection and the global item so nothing stays pending while the window is
		// away.
		m_lastPressBtn = null;
		m_currentUseItemBtn = null;
		GlobalVars.UsingItem = PurchasedItem.None;
	}


	/// <summary>
	/// Checks run in order: not playing or not movable gives BlockMoving with no side effects, and
	/// a positive count gives Success. A count of zero opens UIGetItem, stores the item in
	/// UsingItem, tags ResourceSource by flow and returns BuyItem.
	/// </summary>
	UseItemResult CheckUseItemState(PurchasedItem item)
	{
		if (GameLogic.Singleton.GetGameFlow() != TGameFlow.EGameState_Playing ||
		    !GameLogic.Singleton.IsMoveAble())
			return UseItemResult.BlockMoving;
		
		int itemCount = GameUserItemManager.Instance.GetItemCount(item);
		if (itemCount > 0) {
			return UseItemResult.Success;
		}

		// 弹出购买页面
		GameLogic.Singleton.HideUI(true);
		GlobalVars.UsingItem = item;
		if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle){
			GlobalVars.ResourceSource = "InRiddle";
		}else if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge){
			GlobalVars.ResourceSource = "InChallenge";
		}else{
			GlobalVars.ResourceSource = "InNormalGame";
		}
		GameState.Instance.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
		return UseItemResult.BuyItem;
	}

	#region AddEffects

	/// <summary>
	/// The sprite flies from fromPos to the slot's icon position on screen. Counts and the
	/// free-item hint refresh only when the flight ends.
	/// </summary>
	public void AddGetItemParticle(PurchasedItem item, Vector2 fromPos) {
		var toTrans = GetItemTransByItem(item);

		Vector2 toPos = UIToolkits.GetUIObjectScreenPos(toTrans, CurCamera);

		FlyEffectManager.Singleton.AddFlyEffect(
			EffectSprite.UISIngleSprite,
			item.ToString(),
			"FlyGameItem",
			fromPos,
			toPos,
			0,
			0,
			delegate {
				UpdateItemButtons();
				UpdateFreeItemHint();
		});
	}

	#endregion



	public override void OnShow() {
		base.OnShow();
		UpdateItemButtons();

		if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush) {
			GetChildComponent<Transform>("Body").transform.localPosition = new Vector3(0, 0, 0);
		}

		for (int i = 0; i < m_btTweenPosion.Length;i++)
		{
			var dir = m_btTweenPosion[i].direction;
			dir = AnimationOrTween.Direction.Forward;
			// Rewinds each button tween and drops callbacks left over from the last use.
			m_btTweenPosion[i].ResetToBeginning();
			m_btTweenPosion[i].onFinished.Clear();
		}

		if (m_itemCount > 0) {
			m_itemBoard.gameObject.SetActive(true);
		} else {
			m_itemBoard.gameObject.SetActive(false);
		}

		// The alert board is parked at a fixed local spot, hidden and rewound, so
		// ChangeToUseItemState plays it from the start.
		m_textBoard.transform.localPosition = new Vector3(532,45);
		m_textBoard.gameObject.SetActive(false);
		var dire = m_textBoard.direction;
		dire = AnimationOrTween.Direction.Forward;
		m_textBoard.ResetToBeginning();

		m_tipBoard.gameObject.SetActive(false);

		m_isLockItemUseBoard = false;

		m_isItemUsed = false;
	}

	public void Reset(){
		// Called per level: no tip slot is set, and the free-item hint may show again.
		m_showingTip = -1;
		IsFreeItemUsed = false;
	}

	/// <summary>
	/// 检测是否有提示
	/// </summary>
	public void AlertTimeOutItem(){
		// After 0.6 s the delegate looks for time-limited items with under 24 hours left. Each
		// match breaks the loop, so the first such slot in m_showitems order wins.
		Timer.AddDelayFunc(0.6f,delegate() {
			GameUserItemManager.GameUserItem timeItem = null;
			int itemIndex = 0;

			for(int i = 0;i < m_showitems.Length;i++){
				PurchasedItem item = (PurchasedItem)m_showitems[i];
				GameUserItemManager.GameUserItem targetItem = GameUserItemManager.Instance.GetTimeItem(item);
				if(targetItem != null)
				{
					// 少一天
					if(targetItem.LeftTime.TotalHours < 24){
						if(timeItem == null){
							timeItem = targetItem;
							itemIndex = i;
							break;
						}else{
							if(timeItem.LeftTime > targetItem.LeftTime){
								timeItem = targetItem;
								itemIndex = i;
								break;
							}
						}
					}
				}
			}

			if(timeItem != null){
				/// 每日只弹一次
				if(LocalUser.Current.CheckEveryDayFlag("ItemCheckFlag" + TypeExtend.ToInt(timeItem.Item)) == true){
					m_introScale.gameObject.SetActive(true);
					
					// 位置摆正
					var pos = m_introScale.transform.position;
					// Only x is copied, which lines the intro board up above the chosen button.
					pos.x = m_itemBtn[itemIndex].transform.position.x;
					m_introScale.transform.position = pos;
					
					// 设置文案
					UILabel tt = GetChildComponent<UILabel>("ItemIntro");
					tt.text = string.Format("{0}只剩一天有效期了，快去使用它吧！", Localization.GetItemName(TypeExtend.ToInt(timeItem.Item)));
					
					// 展示
					var scaleDir = m_introScale.direction;
					scaleDir = AnimationOrTween.Direction.Forward;
					m_introScale.ResetToBeginning();
					m_introScale.PlayForward();
					m_introScale.onFinished.Clear();
					
					// 5s 消失
					Timer.AddDelayFunc(5.0f,delegate() {
						// Still Forward means the player hasn't tapped it closed, since a tap
						// plays it in reverse.
						if(m_introScale.direction == AnimationOrTween.Direction.Forward){
							m_introScale.PlayReverse();
							m_introScale.onFinished.Clear();
							EventDelegate.Set(m_introScale.onFinished, delegate() {
								m_introScale.gameObject.SetActive(false);
							});
						}
					});
				}
			}
		});
	}

	/// <summary>
	/// 检查是否有礼物盒返回的道具，言语庆贺一下
	/// </summary>
	private void UpdateFreeItemHint(){
		if (IsFreeItemUsed)
			return;
		
		int index = -1;
		for(int i = 0;i < m_showitems.Length;i++){
			// Picks the first slot holding at least two free-box copies; if none has that many,
			// nothing is shown.
			if(GameUserItemManager.Instance.GetItemCountByItemType((PurchasedItem)m_showitems[i], GameUserItemManager.UserItemType.FreeBox) >= 2){
				index = i;
				break;
			}
		}

		if (index < 0)
			return;
		
		m_introScale.gameObject.SetActive(true);

		// 位置摆正
		var pos = m_introScale.transform.position;
		pos.x = m_itemBtn[index].transform.position.x;
		m_introScale.transform.position = pos;
		
		// 设置文案
		UILabel tt = GetChildComponent<UILabel>("ItemIntro");
		tt.text = "礼物盒赠送的道具只能在本关使用，试试效果吧！";
		
		// 展示
		var scaleDir = m_introScale.direction;
		scaleDir = AnimationOrTween.Direction.Forward;
		m_introScale.ResetToBeginning();
		m_introScale.PlayForward();
		m_introScale.onFinished.Clear();
		
		// 5s 消失
		Timer.AddDelayFunc(5.0f,delegate() {
			if(m_introScale.direction == AnimationOrTween.Direction.Forward){
			m_introScale.PlayReverse();
			m_introScale.onFinished.Clear();
			EventDelegate.Set(m_introScale.onFinished, delegate() {
				m_introScale.gameObject.SetActive(false);
			});}
		});
	}

	/// <summary>
	/// Re-enables every button before any early return. It returns true only when an item was open,
	/// meaning both button fields are set and equal, and it then reverses the boards, button scales
	/// and background tween. It then shows the head window for the current flow and clears
	/// UsingItem.
	/// </summary>
	public bool HideUseItemState() {
		//如果在他按钮被点击过
		for (int i = 0; i < m_itemBtn.Length; i++) {
			m_itemBtn[i].isEnabled = true;
		}


		if (m_isLockItemUseBoard) {
			return false;
		}

		// A pending exchange pick is cancelled even when a later check returns false.
		if(GlobalVars.UsingItem == PurchasedItem.ItemInGame_Exchange) {
			GameLogic.Singleton.CancelExchangeBlock();
		}
		
		if (m_lastPressBtn == m_currentUseItemBtn && m_currentUseItemBtn != null) {

			m_textBoard.PlayReverse();
			m_itemBoard.PlayReverse();
			foreach (TweenScale item in m_btTweenScale) {
				item.PlayReverse();
			}

			m_lastPressBtn = null;

			TweenScale scale = m_currentUseItemBtn.GetComponent<TweenScale>();
			// ChangeToUseItemState sets longer delays and durations; this restores 0.1 s and no
			// delay once the shrink ends.
			EventDelegate.Set(scale.onFinished, delegate() {
				scale.duration = 0.1f;
				scale.delay = 0f;
			});

			GlobalVars.UsingItem = PurchasedItem.None;

			UIWindow bg = UIWindowManager.Singleton.GetUIWindow<UIGameBackground>();
			UITweener subTween = null;
			if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle){
				subTween = bg.GetChildComponent<UITweener>("Background1");
				bg.GetChildComponent<UITweener>("Background2").gameObject.SetActive(false);
				UIWindowManager.Singleton.GetUIWindow<UIGameHead>().ShowWindow();
			}else{
				subTween = bg.GetChildComponent<UITweener>("Background2");
				bg.GetChildComponent<UITweener>("Background1").gameObject.SetActive(false);
				UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().ShowWindow();
			}
			subTween.PlayReverse();

			HudManager.Instance.JustShowMainMenu();

			IsItemShown = false;
			return true;
		}

		return false;

	}

	public void ChangeToUseItemState(int index) {

		int selIndex = index;

		// The localized text is set first; the four known items then overwrite it with fixed
		// strings.
		m_ItemText.text = Localization.Get("Use_" + GlobalVars.UsingItem.ToString());

		switch (GlobalVars.UsingItem.ToString()) {
			case "ItemInGame_Hammer":
				m_ItemText.text = "请选取任意一个想要消除的饼干或障碍";
				break;
			case "ItemInGame_Rainbow":
				m_ItemText.text = "消除所有与选取颜色相同的饼干";
				break;
			case "ItemInGame_Exchange":
				m_ItemText.text = "选取想要移动的第一个饼干";
				break;
			case "ItemInGame_ExchangeStep2":
				m_ItemText.text = "选取想要移动的第二个饼干";
				break;
		}

		for (int i = 0; i < m_btTweenPosion.Length; i++) {
			TweenScale btScale = m_btTweenScale[i];
			Vector3 btScaleFrom = m_btScaleFrom[i];

			TweenPosition btPos = m_btTweenPosion[i];
			Vector3 btFrom = m_btFrom[i];
			
			// The chosen slot grows to 1.3 after a 0.1 s delay, over (i+1)*0.06 s, so slot 2 takes
			// 0.18 s. When it finishes, its delay is cleared, the other buttons get a 0.1 s delay
			// and both boards slide in. Every other slot settles at its start scale in 0.1 s and
			// is disabled.
			if (i == selIndex) {
				btScale.from = btScaleFrom;
				btScale.to = new Vector3(1.3f,1.3f,btScaleFrom.z);
				btScale.delay = 0.1f;
				btScale.duration = (i+1) * 0.06f;
				EventDelegate.Set(btScale.onFinished, delegate() {
					btScale.delay = 0;

					foreach (TweenScale tt in m_btTweenScale) {
						if (tt.transform != btScale.transform)
							tt.delay = 0.1f;
					}

					m_textBoard.transform.gameObject.SetActive(true);
					m_textBoard.PlayForward();
					m_itemBoard.PlayForward();

					btScale.onFinished.Clear();
				});
			} else {
				btScale.from = btScaleFrom;
				btScale.to = new Vector3(btScaleFrom.x,btScaleFrom.y,btScaleFrom.z);
				btScale.duration = 0.1f;
				btScale.delay = 0;

				m_itemBtn[i].isEnabled = false;
			}
			btScale.PlayForward();
		}

		// OnUseItemConfirm clears this handler after use, so it is attached again on every open.
		UIToolkits.AddChildComponentMouseClick(m_itemConfirmBtn.gameObject,OnUseItemConfirm);

		UIWindowManager.Singleton.GetUIWindow<UIGameBackground>().ShowDark();

		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge) {
			UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().HideWindow(false);
		} else {
			UIWindowManager.Singleton.GetUIWindow<UIGameHead>().HideWindow(false);
		}

		HudManager.Instance.HideAllItem(false);

		IsItemShown = true;

		m_isItemUsed = false;

		// 炸弹免确认
		if (index == 1) {
			OnUseItemConfirm();

			for (int i = 0; i < m_itemBtn.Length; i++) {
				m_itemBtn[i].isEnabled = true;
			}

		}
	}

	public void ChooseUseItem(PurchasedItem item) {

		// The use state hides and shows this head window, so taps while it animates are ignored.
		UIWindowStateEnum windowState = (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge) 
				? UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().uiWindowState 
				: UIWindowManager.Singleton.GetUIWindow<UIGameHead>().uiWindowState;

		if (windowState == UIWindowStateEnum.PlayingHideEffect || windowState == UIWindowStateEnum.PlayingShowEffect) {
			//不受理作用
			return;
		}

		int index = Array.IndexOf(m_showitems,(int)item);

		m_currentUseItemBtn = m_itemBtn[index];

		m_exchangeFirstPos = Position.UnAvailablePos;

		UseItemResult result = CheckUseItemState(item);
		if (result == UseItemResult.Success)
		{
			GlobalVars.UsingItem = item;
			
			// Setting m_lastPressBtn to the current button lets HideUseItemState's equality check
			// pass later.
			m_lastPressBtn = m_currentUseItemBtn;
			ChangeToUseItemState(index);
		} else {
			m_currentUseItemBtn = null;
			m_lastPressBtn = null;
		}
	}

	public Transform GetItemTransByItem(PurchasedItem item) {
		int index = Array.IndexOf(m_showitems,(int)item);
		// This icon is the landing point for AddGetItemParticle.
		return m_itemBtn[index].transform.FindChild<UISprite>("ItemIcon").transform;
	}

	/// <summary>
	/// Spends one of the current item without a board target; Resort also plays the auto-resort
	/// effect. UsingItem is cleared afterwards, so it must be read first.
	/// </summary>
	public void UseNotTargetItem() {
		GlobalVars.ResourceSource = "InNormalGame";
		GameUserItemManager.Instance.UseItem(GlobalVars.UsingItem, 1);

		if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Resort) {
			GameLogic.Singleton.PlayAutoResortEffect();
		}

		GlobalVars.UsingItem = PurchasedItem.None;
	}

	private void OnUseItemConfirm()
	{
		// Spend first, then refresh counts, then detach the confirm handler, then close.
		UseNotTargetItem();
		UpdateItemButtons();

		m_itemConfirmBtn.onClick.Clear();

		HideUseItemState();
	}

	#region Others

	public void UpdateItemButtons() {

		m_itemCount = 0;

		// Every slot is activated and counted, so m_itemCount ends equal to m_showitems.Length.
		for (int i = 0; i < m_showitems.Length; i++) {
			GameUserItemManager.GameUserItem item = GameUserItemManager.Instance.GetItem((PurchasedItem)m_showitems[i]);
			m_itemBtn[i].gameObject.SetActive(true);
			m_itemCount++;

			// The count is for the item's current type only, such as free-box copies apart from
			// normal ones.
			int itemCounts = GameUserItemManager.Instance.GetItemCountByItemType(item.Item,item.Type);

			if(item.Type == GameUserItemManager.UserItemType.Normal){
				if (i != m_showingTip) {
					m_itemframes[i].gameObject.SetActive(false);
				} 

				if(GameEnviroment.Instance.CurSkin != SkinName.CookieBlast){
					m_freeItemLabel[i].applyGradient = true;
				}
				UIToolkits.FindComponent<UISprite>(m_freeItemLabel[i].transform, "CountBoard").spriteName = "item-unmber-bg";

				// Shows "+" for an empty Normal item, because tapping it opens the purchase
				// window.
				if(itemCounts == 0){
					m_freeItemLabel[i].text = "+";
				}else
				{
					m_freeItemLabel[i].text = itemCounts.ToString();
				}
				m_typeIcon[i].gameObject.SetActive(false);
			}else
			{
				// Non-Normal types show a type badge. Pet and FreeBox force the frame on, while
				// Time lights it only for the tip slot.
				m_typeIcon[i].gameObject.SetActive(true);
				if(item.Type == GameUserItemManager.UserItemType.PetItem){
					m_itemframes[i].gameObject.SetActive(true);
					m_typeIcon[i].spriteName = "Icon_Companions";
				}else if(item.Type == GameUserItemManager.UserItemType.Time){
					if (i != m_showingTip) {
						m_itemframes[i].gameObject.SetActive(false);
					}
					m_typeIcon[i].spriteName = "Icon_LimitedTime";
				}else if(item.Type == GameUserItemManager.UserItemType.FreeBox){
					m_itemframes[i].gameObject.SetActive(true);
					m_typeIcon[i].spriteName = Localization.Get("ImgFreeItem");
				}

				m_freeItemLabel[i].text = itemCounts.ToString();
				UIToolkits.FindComponent<UISprite>(m_freeItemLabel[i].transform, "CountBoard").spriteName = "item-free-unmber-bg";
			}
		}

		m_tipBoard.gameObject.SetActive(false);
	}

	public void SelectTarget(Position pos) {

		//有道具还在使用中
		if (m_isItemUsed) {
			return;
		}

		GameUserItemManager.GameUserItem userItem = GameUserItemManager.Instance.GetItem(GlobalVars.UsingItem);

		// With no copies left, the tap only closes the use state.
		if (userItem.Count > 0) {
			//清空提示
			GameLogic.Singleton.ClearHelpPoint();

			// The hammer plays its effect on the block or, with no block, on the background cell.
			// It strikes and spends the item 0.5 s later.
			if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Hammer) {
				//在瞄准的时候就可以直接标记一下啥的
				if (!GameLogic.Singleton.CanHammerEat(pos)) {
					return;
				}

                GameBlock block = (GameBlock)GameLogic.Singleton.m_blockArea.GetBlock(pos);
                if (block != null) {
                    this.AddEffect("Effects/itemhammer", block.m_blockTransform.position, true);
                } else {
                    var trans = GameLogic.Singleton.GetBackTrans(pos);
                    if (trans != null) {
                        this.AddEffect("Effects/itemhammer", trans.position, true);
                    }
                }

				m_isItemUsed = true;

				Timer.AddDelayFunc(0.5f,delegate() {
					GameLogic.Singleton.HammerEat(pos);
					UseItem(userItem);
				});
			}
            else if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Rainbow) {

                // With isSetPosition false, the effect is placed at half the screen size instead
                // of at the cell.
                this.AddEffect("Effects/CookyboxEffect", Vector3.zero, false);

				//彩虹棒子
				LogicBlock block = GameLogic.Singleton.m_blockArea.GetBlock(pos);
				// Clears every block of the tapped block's color and spends the item at once.
				GameLogic.Singleton.ItemEatAColor(block.color);
                UseItem(userItem);
			}
            else if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Exchange) {
				// First tap stores the cell; tapping it again cancels. A different cell locks the
				// board until the swap callback, and only then is the item spent.
				if (!m_exchangeFirstPos.IsAvailable()) {
					m_exchangeFirstPos = pos;
					GameLogic.Singleton.SelectFirstExchangeBlock(pos);
					m_ItemText.text = "选取想要移动的第二个饼干";
				} else {
					if (pos.Equals(m_exchangeFirstPos)) {
						GameLogic.Singleton.CancelExchangeBlock();
                        HideUseItemState();
					} else {
						m_isLockItemUseBoard = true;

						GameLogic.Singleton.SelectSecondExchangeBlock(pos,delegate() {
							m_isLockItemUseBoard = false;
							//道具再操作之后再消耗哦
							UseItem(userItem);
						});
					}

				}
			}
		} else {
			HideUseItemState();
		}
	}

	private void UseItem(GameUserItemManager.GameUserItem userItem) {
		// Checked before spending, since spending may drop the free-box count to zero.
		if (GameUserItemManager.Instance.GetItemCountByItemType (GlobalVars.UsingItem, GameUserItemManager.UserItemType.FreeBox) > 0) {
			IsFreeItemUsed = true;
		}
		
		GlobalVars.ResourceSource = "InNormalGame";
		GameUserItemManager.Instance.UseItem(GlobalVars.UsingItem, 1);

		// Pet items also advance the challenge head's collect progress for that pet's color.
		if (userItem.Type == GameUserItemManager.UserItemType.PetItem) {
			var pet = PetManager.Singleton.GetPetByItem(GlobalVars.UsingItem);
			UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().RefreshPetCollectPorgress(pet.petData.collectColor);
		}

		UpdateItemButtons();
		GlobalVars.UsingItem = PurchasedItem.None;
		HideUseItemState();
	}
	#endregion

	#region 道具引导

	/// <summary>
	/// Picks a tip item from the stage goals. Special blocks in LineBomb..Flame or nuts give
	/// Exchange, plain colors in Purple..Cyan give Rainbow, and otherwise Hammer; each is used only
	/// if unlocked. The item then maps to a slot: Hammer 0, Rainbow 2, Exchange 3. No unlocked item
	/// means no tip.
	/// </summary>
	public void ShowTip() {

		StageData stageData = GameLogic.Singleton.PlayingStageData;
		bool isHaveNuts = false;
		bool isHaveSpace = false;
		bool isHavePrefer = false;
		for (int i = 0; i < stageData.CollectSpecial.Length; i++) {
			if (stageData.CollectColors[i] >= TBlockColor.LineBomb && stageData.CollectColors[i] <= TBlockColor.Flame) {
				isHaveSpace = true;
				break;
			}
		}
		
		for (int i = 0; i < stageData.CollectColors.Length; i++) {
			if (stageData.CollectColors[i] >= TBlockColor.Purple && stageData.CollectColors[i] <= TBlockColor.Cyan) {
				isHavePrefer = true;
			}
			if (stageData.CollectColors[i] == TBlockColor.Nut1 || stageData.CollectColors[i] == TBlockColor.Nut2) {
				isHaveNuts = true;
			}
		}
		
		PurchasedItem item = PurchasedItem.None;
		//如果解锁了填色
		if ((isHaveNuts || isHaveSpace) && IsItemUnlocked(PurchasedItem.ItemInGame_Exchange)) {
			item = PurchasedItem.ItemInGame_Exchange;
		} else if (isHavePrefer && IsItemUnlocked(PurchasedItem.ItemInGame_Rainbow)) {
			item = PurchasedItem.ItemInGame_Rainbow;
		} else if (IsItemUnlocked(PurchasedItem.ItemInGame_Hammer)) {
			item = PurchasedItem.ItemInGame_Hammer;
		}
		
		switch(item) {
			case PurchasedItem.ItemInGame_Hammer:
				//锄头
				ShowTip(0);
				break;
			case PurchasedItem.ItemInGame_Rainbow:
				//彩虹
				ShowTip(2);
				break;
			case PurchasedItem.ItemInGame_Exchange:
				//扳手
				ShowTip(3);
				break;
		}
	}
	
	void ShowTip(int id) {

		// Recorded before the early return, so UpdateItemButtons keeps this slot's frame on either
		// way.
		m_showingTip = id;

		for (int i = 0; i < m_itemframes.Length; i++) {
			// Any lit frame, such as a pet or free-box frame, suppresses the tip board.
			if (m_itemframes[i].gameObject.activeSelf) {
				return;
			}
		}
	
		var temp = GetChildComponent<Transform>("TipTag"+id);
		m_tipBoard.gameObject.SetActive(true);
		Vector3 pos = m_tipBoard.position;
		pos.x = temp.position.x;
		m_tipBoard.position = pos;
		m_tipTxt.text = string.Format("步数不够啦！快使用道具帮助！",
		                              Localization.GetItemName(m_showitems[id]));

		m_itemframes[id].gameObject.SetActive(true);
		
		// Only the board hides after 3 s; the slot's frame stays on.
		Timer.AddDelayFunc(3, delegate() {
			HideTip(id);
		});
	}
	
	public void HideTip(int id) {
		m_tipBoard.gameObject.SetActive(false);
	}
	
	private bool IsItemUnlocked(PurchasedItem item) {
		// Unlocked once finished stages reach the item's UnLockStage, looked up by its int value.
		return LocalUser.Current.FinishedStageCount >= CapsConfig.GameItems[TypeExtend.ToInt(item)].UnLockStage;
	}
	#endregion

    /// <summary>
    /// Loads and parents the prefab at unit scale. It is placed at the given world position, or at
    /// (Width/2, Height/2) locally when isSetPosition is false. It is destroyed after 3 s, when
    /// m_currentEffect is cleared.
    /// </summary>
    private void AddEffect(string name, Vector3 position, bool isSetPosition = false) {
        var effectRes = Resources.Load(name);
        GameObject go = GameObject.Instantiate(effectRes) as GameObject;
        go.transform.parent = this.mUIObject.transform;
        go.transform.localScale = Vector3.one;
        if (!isSetPosition) {
            go.transform.localPosition = new Vector3(BaseApplication.BaseSingleton.Width / 2, BaseApplication.BaseSingleton.Height / 2);
        } else {
            go.transform.position = position;
        }
        this.m_currentEffect = go.transform;

        Timer.AddDelayFunc(3, delegate () {
            this.m_currentEffect = null;
            Destroy(go);
        });
    }
}
