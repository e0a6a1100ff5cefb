/*
 * Shows a horizontally scrolling strip with one card per map area. Each card shows the area's
 * blocker buttons and the heads of friends and the local user placed along a road. OnCreate builds
 * the cards once from the MapItem template, one per area whose end stage is within the total stage
 * count, and places them one BlockerSelectorWidth apart. OnShow calls RefreshMaps, which unlocks
 * or dims each card, scrolls to the current area and lays out the heads. Clicking a card's map
 * switches the map area behind a loading screen. The card order in m_maps is the area index that
 * both methods rely on.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UIBlockerSelector : UIWindow
{
    List<Transform> m_maps = new List<Transform>();
    Transform m_mapItem;
    Transform m_headItem;
    UIPanel m_scrollView;
    int m_mapWidth;
    /// <summary>
    /// The template head's local x. Every placed head is offset from this starting point.
    /// </summary>
    float m_headStartX;

    public UIBlockerSelector()
    {
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.UICamera;
    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_mapItem = GetChildComponent<Transform>("MapItem");
        m_headItem = GetChildComponent<Transform>("SocialHead");
        m_scrollView = GetChildComponent<UIPanel>("BlockerList");

        var contentPos = m_headItem.localPosition;
        m_headStartX = contentPos.x;

        for (int i = 0; i < CapsConfig.MapAreaEndStageArray.Length; ++i)
        {
            if (CapsConfig.MapAreaEndStageArray[i] <= CapsConfig.TotalStageCount)
            {
                Transform map = null;
                // Area 0 reuses the template itself; later areas get clones of it.
                if (i > 0)
                    map = UIToolkits.Instantiate(m_mapItem.gameObject).transform;
                else
                    map = m_mapItem;

                map.name = "Map" + (i + 1);
                // The click is attached to the card's "Map" child, so OnGoToMap finds the card as
                // that child's parent.
                map.FindComponent<Transform>("Map").gameObject.AddChildComponentMouseClick(OnGoToMap);
                map.LocalPositionX(m_mapItem.localPosition.x + GameEnviroment.Instance.BlockerSelectorWidth * i);
                m_maps.Add(map);
            }
        }

        AddChildComponentMouseClick("BackGroundClick", delegate() 
        {
            LoginState.Instance.ClosePopUpWindow(true);
        });
    }

    private void OnGoToMap()
    {
        // The card's position in m_maps is taken as the map area index.
        int mapIndex = m_maps.IndexOf(UIButton.current.transform.parent);
        // The popup closes whether or not the area changes.
        LoginState.Instance.ClosePopUpWindow(true);

        int maxMapAreaIndex = MapController.Instance.GetMapAreaIndex(LocalUser.Current.StageAvailableCount);

        // 需要换区域进入.
        if (MapController.Instance.CurrentMapIndex != mapIndex
            && mapIndex <= maxMapAreaIndex)
        {
            UILoading.ShowLoading(delegate()
            {
                MapController.Instance.ChangeMapArea(mapIndex, false);
                // The loading screen stays up for half a second after ChangeMapArea returns.
                Timer.AddDelayFunc(0.5f, delegate() { UILoading.HideLoading(); });
            });
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        RefreshMaps();
    }

    private void RefreshMaps()
    {
        int maxMapAreaIndex = MapController.Instance.GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
        int curmapIndex = MapController.Instance.CurrentMapIndex;

        // Resets the scroll view before the panel is repositioned further down for the current
        // area.
        GetChildComponent<UIScrollView>("BlockerList").ResetPosition();

        List<CloudFriendData> cacheList = new List<CloudFriendData>();
        string userId = DB.GetString("CloudUserId");
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
        {
            // ToList builds a new list, so adding the local user below leaves the logged-in user's
            // Friends list unchanged.
            cacheList = CloudLoginManager.Instance.CurrentUser.Friends.Select(p => p).ToList();
        }

        // The local user joins the list as one more entry, so their own head is placed on the road
        // too.
        cacheList.Add(new CloudFriendData()
        {
            FriendUserId = userId,
            FinishedStage = LocalUser.Current.StageAvailableCount,
            DisplayName = LocalUser.Current.GetDisplayName(),
            Scores = LocalUser.Current.StageScores,
            HeadUrl = LocalUser.Current.LocalHead,
        });

        for (int i = 0; i < m_maps.Count; ++i)
        {
            int stageCount = 0;
            int curStar = 0;
            if (i == 0)
            {
                stageCount = CapsConfig.MapAreaEndStageArray[0];
                curStar = LocalUser.Current.StageStars.Take(stageCount).Sum(); 
                m_maps[i].FindComponent<Transform>("StartAnimation").gameObject.SetActive(GameEnviroment.Instance.useComic);
            }
            else
            {
                m_maps[i].FindComponent<Transform>("StartAnimation").gameObject.SetActive(false);
                // An area's stage count is the gap between its end stage and the previous one. For
                // example, with ends 60 and 120, area 1 has 60 stages, and its stars are summed
                // from stage index 60 for 60 entries.
                stageCount = CapsConfig.MapAreaEndStageArray[i] - CapsConfig.MapAreaEndStageArray[i - 1];
                curStar = LocalUser.Current.StageStars.Skip(CapsConfig.MapAreaEndStageArray[i - 1]).Take(stageCount).Sum();
            }

            for (int j = 0; j < CapsConfig.MapBlockers[i].Count; ++j)
            {
                BlockerData blocker = CapsConfig.MapBlockers[i][j];

                Transform blockerItem = m_maps[i].transform.FindComponent<Transform>("BlockerItem" + (j + 1));
                UIButton button = blockerItem.FindComponent<UIButton>("SelectBtn");
                // The blocker's index in the global Blockers list picks its sprite, for example
                // index 0 gives "Block1".
                int colorIndex = CapsConfig.Blockers.IndexOf(blocker);
                UILabel label = button.transform.FindComponent<UILabel>("Level");

                button.normalSprite = "Block" + (colorIndex + 1);

                if (i <= maxMapAreaIndex)
                {
                    button.isEnabled = true;
                    label.gameObject.SetActive(true);

                    // RefreshMaps runs on every show. This guard adds the click handler only on
                    // the first refresh, so handlers do not pile up.
                    if (button.onClick.Count == 0)
                    {
                        button.gameObject.AddChildComponentMouseClick(delegate()
                        {
                            MapController.Instance.MoveToStage(blocker.Stage);
                            LoginState.Instance.ClosePopUpWindow(true);
                        });
                    }

                    int tempScore = 0;

                    // Sums 20 stage stars starting at stageCount * i + 20 * j. For example, with
                    // stageCount 60, area 1 and blocker 2, it sums stages 100 to 119.
                    tempScore = LocalUser.Current.StageStars.Skip(stageCount * i + 20 * j).Take(20).Sum();


                    label.text = "[000000]" + tempScore + "[-][000000]/" + (60) + "[-]";
                }
                else
                {
              
                    button.isEnabled = false;
                    label.text = string.Empty;
                    label.gameObject.SetActive(false);

                }
             
            }

			//The Riddle
			Transform riddle = m_maps[i].Find("Riddle");
			// The riddle slot is looked up and then hidden on every card.
			UIButton btselectriddle = m_maps[i].transform.Find ("Riddle/SelectBtn").GetComponent<UIButton>();
			riddle.gameObject.SetActive (false);
			
			UISprite map = m_maps[i].FindComponent<UISprite>("Map");
			map.spriteName = "bg" + (i + 1);

            if (i > maxMapAreaIndex)
            {
                // Areas beyond the furthest reached area are tinted with an equal grey in all
                // three channels.
                map.color = new Color(0x60 / 255.0f, 0x60 / 255.0f, 0x60 / 255.0f);
            }
            else
            {
                map.color = new Color(1, 1, 1);
                if(curmapIndex == i)
                {
                    // For the last area, the view scrolls to the previous card's offset instead of
                    // the area's own offset.
                    if (i == m_maps.Count - 1)
                    {
                        // The panel is moved left and its clip offset right by the same amount, so
                        // the clipped window lines up with card i. For example, area 2 gives x =
                        // -2W and clipOffset = 2W.
                        m_scrollView.transform.LocalPositionX(-GameEnviroment.Instance.BlockerSelectorWidth * (i - 1));
                        m_scrollView.clipOffset = new Vector2(GameEnviroment.Instance.BlockerSelectorWidth * (i - 1), 0);
                    }
                    else
                    {
                        m_scrollView.transform.LocalPositionX(-GameEnviroment.Instance.BlockerSelectorWidth * i);
                        m_scrollView.clipOffset = new Vector2(GameEnviroment.Instance.BlockerSelectorWidth * i, 0);
                    }
                }
            }

            Transform road = m_maps[i].FindComponent<Transform>("Road");
            Transform headTemp = m_maps[i].FindComponent<Transform>("SocialHead");
            headTemp.gameObject.SetActive(false);
            // Picks the entries whose finished stage falls in this area, in ascending stage order,
            // so later indices lie further along the road.
            List<CloudFriendData> mapCloudFriends = cacheList.Where(p => MapController.Instance.GetMapAreaIndex(p.FinishedStage) == i).OrderBy(p => p.FinishedStage).ToList();

            // Loops over the larger of the road's existing heads and the entries. Existing heads
            // are reused, and extra heads are cloned from the hidden template.
            int mapCount = road.childCount > mapCloudFriends.Count ? road.childCount : mapCloudFriends.Count;

            for (int m = 0; m < mapCount; ++m)
            {
                SocialHeadTexture headTexture = null;
                if (m < road.childCount)
                    headTexture = road.GetChild(m).GetComponent<SocialHeadTexture>();
                else
                    headTexture = UIToolkits.Instantiate(headTemp.gameObject).GetComponent<SocialHeadTexture>();
                
                headTexture.gameObject.SetActive(false);

                if (m < mapCloudFriends.Count)
                {
                        headTexture.gameObject.SetActive(true);
                    int foralIndex = MapController.Instance.GetIndexFromStageNum(mapCloudFriends[m].FinishedStage);
                    // Each stage gets an equal share of the card width. For example, a width of
                    // 720 and 60 stages give 12 per stage, so a stage index of 30 puts the head
                    // 360 right of m_headStartX, minus 60.
                    headTexture.transform.LocalPositionX(m_headStartX + GameEnviroment.Instance.BlockerSelectorWidth / stageCount * foralIndex - 60);
                    headTexture.TryDisplayHead(mapCloudFriends[m].HeadUrl);
                    var childUIWidget = new List<UIWidget>();
                    headTexture.transform.FindComponents(childUIWidget);

                    foreach (var childWidget in childUIWidget)
                    {
                        // Raises each widget's depth by 10 per head index, so later heads draw
                        // over earlier ones.
                        childWidget.depth += 10 * m;
                    }
                }
                else
                {
                    // Heads with no entry are destroyed only while the road has more than one
                    // child; otherwise they stay hidden.
                    if (road.childCount > 1)
                    {
                        GameObject.Destroy(headTexture.gameObject);
                    }
                }
            }
        }
    }

	/// <summary>
	/// Fills a riddle slot for area index. Without a RiddleManager the slot is simply hidden.
	/// </summary>
	public void RefreshRiddle(Transform riddle, int index)
	{
		if (RiddleManager.Singleton == null)
		{
			riddle.gameObject.SetActive(false);
			return;
		}
			
			
		UILabel totalStar = riddle.FindChild<UILabel>("Star");
		UIButton btselect = riddle.FindChild<UIButton>("SelectBtn");

		// The area covers the stages after the previous area's end stage up to its own end stage.
		// Area 0 starts at stage 1.
		int startIndex = index == 0 ? 1 : CapsConfig.MapAreaEndStageArray[index - 1] + 1;
		int endIndex = CapsConfig.MapAreaEndStageArray[index];
		
		List<int> openStageList = new List<int>();
		List<int> completeStageList = new List<int>();
		for (int i = 0; i < RiddleManager.Singleton.GetRiddleTotoalCount(); ++i)
		{
			int stage = RiddleManager.Singleton.GetOpenStage(i + 1);
			if (stage >= startIndex && stage <= endIndex)
			{
				// This list gathers every riddle whose opening stage lies in the area. Those whose
				// stage is already finished also go into openStageList.
				completeStageList.Add(i + 1);
				if (stage <= LocalUser.Current.FinishedStageCount)
				{
					openStageList.Add(i + 1);
				}
			}
		}
		
						
		// The select button works only if at least one riddle in the area has opened.
		btselect.isEnabled = openStageList.Count > 0;
		
		//查找第一个没做完的关卡
		int riddlestage = -1;	
		// A riddle qualifies here when it has been arrived at and any of its three sub-levels has
		// fewer than 3 stars.
		for (int i = 0; i < openStageList.Count; ++i)
		{
			var riddleState = RiddleManager.Singleton.GetLevelState(openStageList[i]);
			
			int first;
			int second;
			int third;
			RiddleManager.Singleton.GetSubLevelStar(openStageList[i], out first, out second, out third);
			
			if (riddleState != RiddleManager.LevelState.NOT_ARRIVED)
			{
				if(first < 3 || second < 3 || third < 3)
				{
					riddlestage = openStageList[i];
					break;
				}	
			}
		}
		
		//没有没完成的关卡，则找第一个能打开关卡
		if (riddlestage == -1)
		{
			for (int i = 0; i < openStageList.Count; ++i)
			{
				var riddleState = RiddleManager.Singleton.GetLevelState(openStageList[i]);
				
				if (riddleState != RiddleManager.LevelState.NOT_ARRIVED)
				{
					riddlestage = openStageList[i];
					break;
				}
			}
		}
			
		// Falls back to the first opened riddle when none of them has been arrived at.
		if (riddlestage ==  -1 && openStageList.Count >0)
		{
			riddlestage = openStageList[0];
		}
			
		if (riddlestage != -1)
		{
			// EventDelegate.Set replaces any earlier handler, so repeated refreshes leave a single
			// click action.
			EventDelegate.Set(btselect.onClick,delegate(){
                // Any exception from moving, closing or unblurring is caught and logged with the
                // button's object.
                try
                {
                    MapController.Instance.MoveToStage(RiddleManager.Singleton.GetOpenStage(riddlestage));
                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
                    CameraEffectManager.Singleton.EndBlurRapid();
                }
                catch
                {
                    Debug.Log("Error:" + btselect.gameObject);
                }
                
			});
		}
		
		//计算这个谜题的星星数量
		int scoreCount = 0;
		for (int i = 0; i < completeStageList.Count; ++i)
		{
			int first;
			int second;
			int third;
			RiddleManager.Singleton.GetSubLevelStar(completeStageList[i], out first, out second, out third);
			scoreCount += (first + second + third);
		}
			
		// Each riddle has three sub-levels of up to 3 stars, so the maximum is 9 per riddle. Two
		// riddles, for example, give 18, and the Full text is used once the sum reaches it.
		int totalScore = completeStageList.Count * 3 * 3;
		if(scoreCount >= totalScore)
			totalStar.text = string.Format(Localization.Get("HudTotalStarFull"), scoreCount, totalScore);
		else
			totalStar.text = string.Format(Localization.Get("HudTotalStar"), scoreCount, totalScore);
	}
}
