/*
 * Drives a scrolling 3D stage map. It builds the map scene and loads one map area at a time. It
 * shows stage buttons, reward boards, blockers, portals, friend heads and chasing icons, and it
 * animates the player's head from stage to stage. Init must run before the other methods, because
 * it finds the scene objects they use and then calls ChangeMapArea, which rebuilds all per-area
 * state. Scrolling only changes a target Z, and Update eases the camera toward it each frame.
 * Update also advances a head move through HeadMoveToStage, OnMoveHeadEnd and OnMoveHeadRealEnd in
 * that order, with m_moveToType deciding what happens on arrival.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class MapController {
	/// <summary>
	/// Camera Z bounds and target for the current area. m_startPos and m_endPos are the lowest and
	/// highest local Z the camera target may reach, and ChangeMapArea overwrites both for each
	/// area. m_targetZ is where Update eases the camera to.
	/// </summary>
	private float m_startPos = -150f;
	private float m_endPos = 240f;
	private float m_targetZ = 61f;
    
	/// <summary>
	/// Set by the constructor to the newest instance; Show and HeadMoveToStage reach the map
	/// through it.
	/// </summary>
	public static MapController Instance;
	/// <summary>
	/// Position tween of the camera target. ChangeMapArea sets its to.z to the area end, and
	/// BirdFly plays it forward for the opening fly-over.
	/// </summary>
	private TweenPosition m_camMoveTween;
    /// <summary>
    /// MoveToStage adds this to a stage's position when the stage is in the shown area, so the
    /// camera stops 25 units further along Z than the button.
    /// </summary>
    readonly Vector3 MAP_CAMERA_OFFSET = new Vector3(0, 0, 25);


	/// <summary>
	/// Seconds the head takes to travel from moveFrom to moveTo; Update interpolates with deltaTime
	/// / HeadMoveTime.
	/// </summary>
	static readonly float HeadMoveTime = 1f;
	/// <summary>
	/// Stage the head is heading to, or -1 when no move is pending. It is kept until
	/// OnMoveHeadRealEnd has used it.
	/// </summary>
	int m_newStageNumber;
	/// <summary>
	/// Start time of the head move. Any value above zero means a move is running (see IsMoving),
	/// and OnMoveHeadEnd sets it back to 0.
	/// </summary>
	float m_newStageMoveStartTime = 0f;
	bool m_prepareStageMove = false;



	/// <summary>
	/// Endpoints of the current head move. Update reads both while interpolating, and
	/// OnMoveHeadRealEnd clears them.
	/// </summary>
	Transform moveFrom;
	protected Transform moveTo;
	Transform m_bird;
	/// <summary>
	/// What the head move in progress should do on arrival. None means idle; taps and drags are
	/// ignored while it holds any other value.
	/// </summary>
	public enum MoveFlow
	{
		None,
		MoveToStage,
		MoveToBlocker,
		MoveToPortal,
		StartMapFtue,
		FlyBird,
		Judgement = None,
	}
	MoveFlow m_moveToType = MoveFlow.None;

	TweenAlpha m_mapNearTweener;
	TweenAlpha m_mapFogTweener;

	/// <summary>
	/// Reward entries read from the LevelRewards text file, keyed by stage number. Blocker rewards
	/// use the blocker's stage plus 1000, so a blocker at stage 30 is stored under 1030.
	/// </summary>
	Dictionary<int, LevelRewards> m_levelRewardsMap = new Dictionary<int, LevelRewards> ();
	/// <summary>
	/// Reward board objects placed in the current area, using the same keys as m_levelRewardsMap.
	/// ChangeMapArea clears it when the old area is destroyed.
	/// </summary>
	Dictionary<int, GameObject> m_levelRewardsObjMap = new Dictionary<int, GameObject> ();
	Dictionary<int, GameObject> m_timeStageObjMap = new Dictionary<int, GameObject> ();
	Animation m_birdAnim;

    /// <summary>
    /// Registers this object as Instance and, when the login manager exists, listens for cloud head
    /// and data downloads. Init still has to be called before the map can be shown.
    /// </summary>
    public MapController() {
        Instance = this;
        if (CloudLoginManager.Instance != null) {
            CloudLoginManager.Instance.OnDownloadHead += Instance_OnDownloadHead;
            CloudLoginManager.Instance.OnDownloadDataFromServer += Instace_OnDownloadData;
        }
        m_mapUI = MapUI.Create();
    }

    /// <summary>
    /// After server data arrives, redraws the heads and stages. If no head move is running and the
    /// player is parked on a blocker, it stores the move-to-next-stage flag locally and in DB. It
    /// starts the move at once only while the app is on the map.
    /// </summary>
    private void Instace_OnDownloadData() {
        RefreshMySocialHead();
        RefreshMapStages();
        RefreshMyHead();

        if (m_moveToType == MoveFlow.None && IsHeadStopInBlocker())
        {
            DB.SetInt("NeedMoveHeadToNextStage", 1);
            LocalUser.Current.NeedMoveHeadToNextStage = 1;
            if (GlobalVars.CurAppFlow == TAppFlow.Map)
                HeadMoveToStage(LocalUser.Current.StageAvailableCount);
        }

    }

    private void Instance_OnDownloadHead() {
        RefreshMySocialHead();
    }

    /// <summary>
    /// True from SetNewStageMoveStart until OnMoveHeadEnd resets the start time.
    /// </summary>
    public bool IsMoving()
    {
        return m_newStageMoveStartTime > 0;
    }
    
    /// <summary>
    /// Returns the first area whose last stage is at or above the stage. With end stages 30, 60,
    /// 90, stage 45 gives 1 and stage 30 gives 0. A stage beyond every area also gives 0, because
    /// index keeps its initial value.
    /// </summary>
    public int GetMapAreaIndex(int stage)
    {
        int index = 0;
        for( int i =0; i< CapsConfig.MapAreaEndStageArray.Length; ++i ) {
            if (stage <= CapsConfig.MapAreaEndStageArray[i] ) {
                index = i;
                break;
            }
        }
        return index;
    }

    public int CurrentMapIndex
    {
        get { return m_curMapIndex; }
    }



    /// <summary>
    /// Enables the map camera, hides the game camera, activates input and the map object, and then
    /// fades the fog overlay in.
    /// </summary>
    public void Show()
	{
        if (GlobalVars.cameraMap != null)
        {
            GlobalVars.cameraMap.GetComponent<Camera>().enabled = true;
        }

		GlobalVars.cameraGame.gameObject.SetActive (false);

		if (Instance != null)
        {
			Instance.ActiveMap ();
			Instance.ShowMapObj ();
		}

        Instance.OpenFog(true, true);
	}

    /// <summary>
    /// Opening shows both overlay sprites and, if asked, tweens them forward. Closing with an
    /// animation only plays the tweens backward and leaves the objects active, while closing
    /// without one deactivates them.
    /// </summary>
    public void OpenFog(bool open, bool playAnim = true)
    {
        if (open)
        {
            m_mapNearTweener.gameObject.SetActive(true);
            m_mapFogTweener.gameObject.SetActive(true);
            if (playAnim)
            {
                m_mapNearTweener.PlayForward();
                m_mapFogTweener.PlayForward();
            }
        }
        else
        {
            if (playAnim)
            {
                m_mapNearTweener.PlayReverse();
                m_mapFogTweener.PlayReverse();
            }
            else
            {
                m_mapNearTweener.gameObject.SetActive(false);
                m_mapFogTweener.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Scene references for the loaded area; ChangeMapArea reassigns the portals, stage buttons and
    /// blocker for each area.
    /// </summary>
    protected GameObject m_map3DObj;
	Transform m_portalToNextArea;
	Transform m_portalToNextAreaEffect;
	Transform m_portalToLastArea;
    protected Transform[] m_mapStages;
	Transform m_stageBtnsTrans;
    Transform m_socialHeadsTrans;
    Transform m_socialHeadItem;

    public Camera m_camera3D;
	Camera m_cameraUI;
    /// <summary>
    /// Offsets added when placing the player's head and friend heads relative to a stage marker;
    /// the help particle uses only the X offset.
    /// </summary>
    protected float HeadYOffset;
    protected float HeadZOffset;
    protected float HeadXOffset;
	Transform m_headTrans;
    MeshAtlas m_headCloud;
    MeshAtlas m_headPlayer;
    GameObject m_levelRewardsObjInstance;

    GameObject m_chasingBoxPrefab;
    GameObject m_chasingKeyPrefab;
    GameObject m_chasingBox;
    GameObject m_chasingKey;
    Transform cameraTarget;
    AnimationCurve m_stageAnim;
    protected Transform m_currentBlockerTrans;

    protected GameObject  m_curMapAreaObj;
	protected int m_curMapIndex;
	int m_curMapSize;
    MapUI m_mapUI;
    
	/// <summary>
	/// Set when an area change happens during a touch gesture, so OnDrag ignores the rest of that
	/// swipe. OnTap, OnDragStart and On_DragEnd clear it.
	/// </summary>
	bool m_cancelEasyTouchEvent = false;

	/// <summary>
	/// Guards ActiveMap and DeActiveMap so the input handlers are subscribed at most once.
	/// </summary>
	bool bActive = false;
    bool m_waittingFtue = false;
    protected GameObject m_helpParticle;
	/// <summary>
	/// Builds the map scene once. It instantiates the Map3D and MapMask prefabs and caches the
	/// cameras, head, camera target, templates and fog tweeners it finds by name. It then loads the
	/// reward table, calls the OnInit hook and loads the player's area. m_curMapIndex starts at -1,
	/// so the final ChangeMapArea call never takes its same-area early exit.
	/// </summary>
	public void Init()
    {
        m_curMapIndex = -1;
        var mapObjPrefab = Resources.Load("StartObjects/Map3D") as GameObject;
        var obj = GameObject.Instantiate(mapObjPrefab) as GameObject;
        obj.name = "Map3D";
        // The camera is found by its path inside the Map3D object instantiated just above, so this
        // lookup must follow that Instantiate.
        GlobalVars.cameraMap =  GameObject.Find("Map3D/StageObjs/CameraTarget/Camera3D");
        CameraEffectManager.Singleton.m_map3DCamera = GlobalVars.cameraMap.GetComponent<Camera>();

        var centerAnchor = GameObject.Find("NGUIRootUI/CenterAnchor");
        mapObjPrefab = Resources.Load("StartObjects/MapMask") as GameObject;
        obj = GameObject.Instantiate(mapObjPrefab) as GameObject;
        obj.name = "MapMask";
        obj.transform.parent = centerAnchor.transform;
        obj.transform.localPosition = new Vector3(0, 0, 0);
        obj.transform.localScale = new Vector3(1, 1, 1);
        m_camera3D = GlobalVars.cameraMap.GetComponent<Camera>();
		m_cameraUI = GlobalVars.cameraGame.GetComponent<Camera> ();

		m_map3DObj = GameObject.Find ("Map3D");
		m_headTrans = UIToolkits.FindComponent<Transform> (m_map3DObj.transform, "HeadObj");
        m_headCloud = m_headTrans.Find("CloudHead").GetComponent<MeshAtlas>();
        if (m_headCloud != null)
        {
            m_headCloud.gameObject.SetActive(false);
        }
        m_headPlayer = m_headTrans.Find("CloudHeadPlayer").GetComponent<MeshAtlas>();
        m_socialHeadsTrans = UIToolkits.FindComponent<Transform> (m_map3DObj.transform, "SocialHeads");
        m_socialHeadItem = UIToolkits.FindComponent<Transform>(m_map3DObj.transform, "StageObjSocial");
        cameraTarget = UIToolkits.FindComponent<Transform>(m_map3DObj.transform, "CameraTarget");
        m_camMoveTween = UIToolkits.FindComponent<TweenPosition>(cameraTarget);
        m_levelRewardsObjInstance = UIToolkits.FindComponent<Transform> (m_map3DObj.transform, "StageReward").gameObject;
        // Chasing templates are looked up only when chasing is enabled; otherwise they stay null.
        if (GameEnviroment.Instance.OpenChasing)
        {
            m_chasingBoxPrefab = UIToolkits.FindComponent<Transform>(m_map3DObj.transform, "ChasingBox").gameObject;
            m_chasingKeyPrefab = UIToolkits.FindComponent<Transform>(m_map3DObj.transform, "ChasingKey").gameObject;
        }

        var uiRoot = GameObject.Find("NGUIRootUI").transform;
        m_mapNearTweener = UIToolkits.FindComponent<TweenAlpha>(uiRoot, "MapNear");
        // Both overlays start fully transparent, and OpenFog later tweens them in.
        m_mapNearTweener.Sample(0, false);
        m_mapFogTweener = UIToolkits.FindComponent<TweenAlpha>(uiRoot, "MapFog");
        m_mapFogTweener.Sample(0, false);

        // The bird starts hidden and only BirdFly shows it.
        GameObject birdObj = GameObject.Find ("FlyBird");
        if( birdObj != null )
        {
            m_bird = birdObj.transform;
            m_bird.gameObject.SetActive(false);
            m_birdAnim = m_bird.GetComponent<Animation>();
        }


		m_newStageNumber = -1;

        int areaIndex = GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
		// Overshoot curve for the stage reveal in HideAreaStages: it rises to 1.12 at 45% of the
		// tween, dips to 0.924 at 71.6%, and ends at 1.
		m_stageAnim = new AnimationCurve (
			new Keyframe(0.0f, 0.0f), 
			new Keyframe(0.45f, 1.12f),
			new Keyframe(0.716f, 0.924f),
			new Keyframe(1.00f, 1.0f)
		);

        // Reward boards need this table, so it is loaded before ChangeMapArea refreshes the
        // stages.
        LoadLevelReward();
        UIToolkits.FindComponent<Component> (m_headTrans, "MySocialHead").gameObject.SetActive (false);
        UIToolkits.FindComponent<Component>(m_headTrans, "SocialHead3d").gameObject.SetActive(false);

        OnInit();

        ChangeMapArea (areaIndex, false);
    }

    public virtual void OnInit() { }

    /// <summary>
    /// Parses one reward per line: stage number, sprite name, description key and an optional
    /// reward string, separated by tabs or spaces. Lines starting with // and empty lines are
    /// skipped. A line "12 RewardIcon RewardDescribeDaily" stores stage 12 with no reward list. A
    /// repeated stage number makes Dictionary.Add throw, and a non-numeric first field makes
    /// Convert.ToInt32 throw.
    /// </summary>
    private void LoadLevelReward()
    {
        String rewardStr = ResourceManager.Singleton.LoadTextFile("LevelRewards");
        if (rewardStr != String.Empty)
        {
            using (StringReader sr = new StringReader(rewardStr))
            {
                var myline = sr.ReadLine();
                while (myline != null)
                {
                    if (myline.StartsWith("//"))
                    {
                        myline = sr.ReadLine();
                        continue;
                    }
                    if (String.IsNullOrEmpty(myline))
                    {
                        myline = sr.ReadLine();
                        continue;
                    }

                    var termArray = myline.Split(new String[] { "\t", " " }, StringSplitOptions.RemoveEmptyEntries);
                    if (termArray.Length > 0)
                    {
                        LevelRewards lr = new LevelRewards();

						int stageNum = Convert.ToInt32(termArray[0]);
						lr.spriteName = termArray[1];
						lr.describe = termArray[2];

                        if (termArray.Length > 3)
                        {
                            lr.rewards = CapsConfig.TranslateStrToRewards(termArray[3]);
                        }
                        m_levelRewardsMap.Add(stageNum, lr);
                    }
                    myline = sr.ReadLine();
                }
            }
        }
    }

    public virtual void OnChangeMapArea(int index) { }
    protected virtual void OnUpdate() { }

    public virtual void RefreshStageSprites(int stageNum, Transform stageTrans) { }
    public MoveFlow HeadMoveFlow { get { return m_moveToType; } }

    /// <summary>
    /// Replaces the shown area with area index. It loads the MapArea prefab (numbered from 1),
    /// rebuilds the stage button array, places portals, blockers, rewards, heads and chasing icons,
    /// and resets the camera bounds. An out-of-range index or a prefab that fails to load leaves
    /// the current area in place. Calling it for the shown area does nothing unless bforce is set.
    /// </summary>
    public void ChangeMapArea(int index, bool bforce = false)
	{
		if (index >= CapsConfig.MapAreaEndStageArray.Length)
        {
			Debug.Log ("地图超出最大数：" + index);
			return;
		}
		if (index == m_curMapIndex && !bforce)
        {
			return;
		}

        RefreshMySocialHead();

        // A fresh help particle is cloned for each area and parented to the new area below, so it
        // is destroyed together with that area.
        m_helpParticle = GameObject.Instantiate(UIToolkits.FindComponent<Transform>(m_map3DObj.transform, "LevelHelpEffect").gameObject) as GameObject;
        m_helpParticle.SetActive(false);

		m_dragEndTime = 0.0f;
		UIWindowManager.Singleton.GetUIWindow<UIChangeMapProgress> ().HideWindow ();

		// The old area stays alive until the new one is set up; DestroyImmediate removes it
		// further down.
		var oldMapArea = m_curMapAreaObj;

		var mapObjPrefab = Resources.Load("Map/MapArea" + (index+1)) as GameObject;
        if (mapObjPrefab == null)
        {
            Debug.Log("Map/MapArea" + (index + 1) + "is null");
            return;
        }
		m_curMapAreaObj = GameObject.Instantiate(mapObjPrefab) as GameObject;
        m_helpParticle.transform.parent = m_curMapAreaObj.transform;
		m_curMapAreaObj.transform.parent = m_map3DObj.transform;
		m_curMapAreaObj.transform.localPosition = Vector3.zero;

		bool bForwarded = true;
		// A gesture that is still running would go on scrolling the new area's camera, so OnDrag
		// is told to ignore its remaining swipe events.
		if (HedgehogTeam.EasyTouch.EasyTouch.current.type != HedgehogTeam.EasyTouch.EasyTouch.EvtType.None) {
			m_cancelEasyTouchEvent = true;
		}

		// Going to a lower index places the camera at the area's end position below; otherwise the
		// camera starts at the start position.
		if (m_curMapIndex > index) {
			bForwarded = false;
		}
		m_curMapIndex = index;
        m_stageBtnsTrans = UIToolkits.FindComponent<Transform> (m_curMapAreaObj.transform, "StageButtons");
        m_mapStages = new Transform[m_stageBtnsTrans.childCount];

        // Area size is the gap between end stages. With ends 30 and 60, area 1 holds 60 - 30 = 30
        // stages and area 0 holds 30.
        if (index > 0)
        {
            m_curMapSize = CapsConfig.MapAreaEndStageArray[index] - CapsConfig.MapAreaEndStageArray[index - 1];
        }
        else
        {
            m_curMapSize = CapsConfig.MapAreaEndStageArray[index];
        }

        for (int i = 0; i < m_mapStages.Length; ++i)
        {
            // Buttons are found by the names Stage1, Stage2 and so on, so slot i holds StageN with
            // N = i + 1. A name that is not found leaves a null slot.
            m_mapStages[i] = m_stageBtnsTrans.Find("Stage" + (i + 1));
        }
		// When the head is parked on a blocker, the blocker at the finished stage is found by its
		// 1-based position in this area's blocker list, which matches the object names Blocker1,
		// Blocker2 and so on.
		if (IsHeadStopInBlocker ()) {
			int blockerIndex = CapsConfig.MapBlockers [m_curMapIndex].FindIndex (p => p.Stage == LocalUser.Current.FinishedStageCount) + 1;
			m_currentBlockerTrans = UIToolkits.FindComponent<Transform> (m_curMapAreaObj.transform, "Blocker" + blockerIndex);
		}

		RefreshPortals ();

		// Area index 1 tints the fog with the configured color, and other areas use white. During
		// the login flow the alpha is 0, so the fog starts invisible.
		if (index == 1) {
			if( GlobalVars.CurAppFlow == TAppFlow.Login )
			{
				m_mapFogTweener.GetComponent<UISprite> ().color = new Color( CapsConfig.Map2FogColor[0],   CapsConfig.Map2FogColor[1],  CapsConfig.Map2FogColor[2], 0f);
			}
			else
			{
			m_mapFogTweener.GetComponent<UISprite> ().color = new Color( CapsConfig.Map2FogColor[0],   CapsConfig.Map2FogColor[1],  CapsConfig.Map2FogColor[2]);
			}
		}
		else
		{
			if( GlobalVars.CurAppFlow == TAppFlow.Login )
			{
				m_mapFogTweener.GetComponent<UISprite> ().color = new Color(1,1,1,0f);
			}
			else
			{
				m_mapFogTweener.GetComponent<UISprite> ().color = new Color(1,1,1);
			}
		}
        // The lookup tables refer to children of the destroyed area, so they are cleared right
        // after it.
        UnityEngine.GameObject.DestroyImmediate(oldMapArea);
        m_SocialHeadsMap.Clear();
		m_levelRewardsObjMap.Clear ();
		m_timeStageObjMap.Clear ();
        m_portalToNextArea = UIToolkits.FindComponent<Transform>(m_map3DObj.transform, "PortalToNextArea");
        m_portalToNextAreaEffect = UIToolkits.FindComponent<Transform>(m_map3DObj.transform, "PortalToNextAreaEffect");
        m_portalToLastArea = UIToolkits.FindComponent<Transform>(m_map3DObj.transform, "PortalToLastArea");
		// HideAreaStages runs after RefreshMapStages so that its hiding and zero scale are not
		// undone when RefreshMapStages activates each stage within the area size.
		SetStageHelp (true);
		RefreshMapStages ();
		HideAreaStages ();
		RefreshBlocker ();
        RefreshMyHead ();
        RefreshChasingIcon ();
		OnChangeMapArea (index);

		// Area end positions come from config, and areas without an entry use 240. The tween
		// target gets the value before the wide-mode adjustment below.
		if (m_curMapIndex >= CapsConfig.MapAreaEndPoszArray.Length) {
			m_endPos = 240f;
		} else {
			m_endPos = CapsConfig.MapAreaEndPoszArray [m_curMapIndex];
		}
		m_camMoveTween.to.z = m_endPos;


        // Wide screens get 4 more units of travel at the start and 12 more at the end.
        if (BaseApplication.BaseSingleton.IsWideMode)
        {
            m_startPos = CapsConfig.MapStartPosZ - 4;
            m_endPos += 12;
        }
        else
        {
            m_startPos = CapsConfig.MapStartPosZ;
        }

        // Both the target and the actual camera Z are set, so the new area appears without easing.
        if (bForwarded) {
			m_targetZ = m_startPos;
			cameraTarget.LocalPositionZ (m_startPos);
		} else {
			m_targetZ = m_endPos;
			cameraTarget.LocalPositionZ (m_endPos);
		}
	}

	/// <summary>
	/// Scrolls the camera to the player's newest stage, but only when that stage is in the area
	/// already shown.
	/// </summary>
	public void TryMoveToArrivedStage()
	{
		int areaIndex = GetMapAreaIndex (LocalUser.Current.StageAvailableCount);
		if (areaIndex == m_curMapIndex) {
			MoveToStage (LocalUser.Current.StageAvailableCount);
		}
	}

	/// <summary>
	/// Updates each configured blocker that lies in the shown area and within the total stage
	/// count. A blocker past the newest stage is shown with its collider off and gets a reward
	/// board keyed stage + 1000 when the table has one. The blocker at the newest stage is shown
	/// with its collider on, so it can be tapped. Earlier blockers are only passed to the hook as
	/// Passed.
	/// </summary>
	public void RefreshBlocker()
    {
        foreach (var blockStage in CapsConfig.Blockers)
        {
            if (blockStage.Stage <= CapsConfig.TotalStageCount)
            {
                int areaIndex = GetMapAreaIndex(blockStage.Stage);
                if (areaIndex == m_curMapIndex)
                {
                    // FindIndex returns -1 when the stage is not in this area's list, which
                    // produces the name Blocker0.
                    int blockerIndex = CapsConfig.MapBlockers[m_curMapIndex].FindIndex(p => p.Stage == blockStage.Stage) + 1;
                    Transform blocker = UIToolkits.FindComponent<Transform>(m_curMapAreaObj.transform, "Blocker" + blockerIndex);

                    if (blockStage.Stage > LocalUser.Current.StageAvailableCount)
                    {
                        blocker.gameObject.SetActive(true);
                        blocker.GetComponent<BoxCollider>().enabled = false;
                        RefreshCurrentBlocker(blocker, blockStage.Stage, BlockerState.UnReached);

                        LevelRewards lr = null;
                        m_levelRewardsMap.TryGetValue(blockStage.Stage + 1000, out lr);
                        GameObject rewardObj = null;
                        m_levelRewardsObjMap.TryGetValue(blockStage.Stage + 1000, out rewardObj);

                        if (lr != null && rewardObj == null)
                        {
                            if (blockStage.Stage > LocalUser.Current.StageAvailableCount)
                            {
                                rewardObj = UIToolkits.Instantiate(m_levelRewardsObjInstance);
                                rewardObj.gameObject.SetActive(true);
                                rewardObj.transform.parent = m_curMapAreaObj.transform;
                                rewardObj.transform.position = blocker.transform.position;
								rewardObj.name = "Reward" + (blockStage.Stage + 1000);
								m_levelRewardsObjMap.Add (blockStage.Stage + 1000, rewardObj);
                                var rewardBoard = UIToolkits.FindComponent<MeshAtlas>(rewardObj.transform, "StageRewardBoard");
                                rewardBoard.spriteName = lr.spriteName;
                            }
                        }
                    }
                    else if (blockStage.Stage == LocalUser.Current.StageAvailableCount)
                    {
                        blocker.gameObject.SetActive(true);
                        blocker.GetComponent<BoxCollider>().enabled = true;
                        RefreshCurrentBlocker(blocker, blockStage.Stage, BlockerState.Available);
                    }
                    else
                    {
                        RefreshCurrentBlocker(blocker, blockStage.Stage, BlockerState.Passed);
                    }
                }
            }
        }
	}

	protected enum BlockerState
	{
		UnReached,
		Available,
		Passed
	}

	/// <summary>
	/// Hook for subclasses to style a blocker by its state; the base does nothing.
	/// </summary>
	protected virtual void RefreshCurrentBlocker(Transform blocktrans, int blockStage, BlockerState state)
	{
	}
	
    /// <summary>
    /// Plays the opening fly-over, in the first area only. It closes the current popup, pans the
    /// camera to the area end with its tween, flies the bird, and pops stage buttons 2 onward in
    /// with the TweenScale prepared by HideAreaStages. BirdFlyFinished runs 0.7 s after the camera
    /// tween ends. While m_moveToType is FlyBird, Update skips camera easing and keeps the back
    /// button locked.
    /// </summary>
    public void BirdFly()
	{
		BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow ();
        if (m_curMapIndex == 0)
        {
            m_moveToType = MoveFlow.FlyBird;

            m_camMoveTween.PlayForward();

            m_bird.gameObject.SetActive(true);
            var birdTween = m_bird.transform.GetComponent<TweenPosition>();
            birdTween.enabled = true;
            birdTween.PlayForward();
            m_birdAnim.Rewind();
            m_birdAnim.Play();
            // Clearing first keeps callbacks from earlier plays from firing again.
            m_camMoveTween.onFinished.Clear();

            EventDelegate.Set(m_camMoveTween.onFinished, () =>
            {
                Timer.AddDelayFunc(0.7f, BirdFlyFinished);
            });

            for (var i = 0; i < m_curMapSize; ++i)
            {
                // In the first area m_curMapIndex * m_curMapSize is 0, so this compares stage i +
                // 1 with the total stage count.
                if (m_curMapIndex * m_curMapSize + i + 1 > CapsConfig.TotalStageCount)
                {
                    m_mapStages[i].gameObject.SetActive(false);
                }
                else if (i > 0)
                {
                    m_mapStages[i].gameObject.SetActive(true);
                    var ts = m_mapStages[i].gameObject.GetComponent<TweenScale>();
                    if (ts != null)
                    {
                        ts.enabled = true;
                        ts.PlayForward();
                    }
                }
            }
        }
	}

	/// <summary>
	/// Hides the bird and eases the camera back to stage 1. If the newest stage is 2, the head
	/// starts moving there after 0.5 s; otherwise the back button is released.
	/// </summary>
	void BirdFlyFinished()
	{
		m_bird.gameObject.SetActive (false);

		CameraMoveTo(m_mapStages[0].transform.localPosition, true);

		if (LocalUser.Current.StageAvailableCount == 2) {
			Timer.AddDelayFunc (0.5f, () => {
				HeadMoveToStage (LocalUser.Current.StageAvailableCount);
			});
		} else {
			GlobalVars.LockBackButton = false;
		}
	}

	/// <summary>
	/// Prepares the first area's staged reveal when the area tip and the map story are both on.
	/// Stage 1 stays visible, and stages past the total are hidden. Every other stage is hidden at
	/// zero scale with a disabled TweenScale that waits GetStageShowDelay() * i. With the default
	/// 0.08 s, stage 6 (i = 5) waits 0.4 s and then grows to 2.5 over 0.2 s.
	/// </summary>
	public void HideAreaStages()
	{
        if (m_curMapIndex == 0 && GlobalVars.NeedPlayArearTip == 1 && CapsConfig.Instance.OpenMapStory == 1)
		{
			var apperTime = 0.2f;
			for (var i = 0; i < m_curMapSize; ++i)
			{
				if(GetStageNumFromIndex(i) > CapsConfig.TotalStageCount)
				{
					m_mapStages[i].gameObject.SetActive(false);
				}
				else if(i == 0)
				{
					m_mapStages[i].gameObject.SetActive(true);
				}
				else
				{
					var delayTime = GetStageShowDelay()*i;
					m_mapStages[i].gameObject.SetActive(false);
					m_mapStages[i].localScale = new Vector3(0, 0, 0);
					var ts = m_mapStages[i].gameObject.GetComponent<TweenScale>();
					if (ts == null)
					{
						ts = m_mapStages[i].gameObject.AddComponent<TweenScale>();
					}
					ts.enabled = false;
					ts.delay = delayTime;
					ts.duration = apperTime;
					ts.animationCurve = m_stageAnim;
                    ts.from = new Vector3(0, 0, 0);
                    ts.to = new Vector3(2.5f, 2.5f, 1);
				}
			}
		}
	}

	/// <summary>
	/// Per-stage stagger for the reveal; subclasses may change it.
	/// </summary>
	protected virtual float GetStageShowDelay() {
		return 0.08f;
	}

	/// <summary>
	/// Enables map input and the map HUD once per activation. When the VersionUp flag is set, it
	/// forces a head move and, unless the head is parked on a blocker, sets the newest stage to
	/// finished + 1. A pending move flag then starts HeadMoveToStage.
	/// </summary>
	public void ActiveMap()
	{
		if (bActive) {
			return;
		}
        bActive = true;
        HedgehogTeam.EasyTouch.EasyTouch.On_SimpleTap += OnTap;
		HedgehogTeam.EasyTouch.EasyTouch.On_Swipe += OnDrag;
		HedgehogTeam.EasyTouch.EasyTouch.On_SwipeStart += OnDragStart;
		HedgehogTeam.EasyTouch.EasyTouch.On_SwipeEnd += On_DragEnd;

		SetStageHelp (true);

        LoginState.Instance.RefreshColorMask();
        CameraEffectManager.Singleton.EndBlurRapid();
        HudManager.Instance.ShowMapItems();

		if (GlobalVars.VersionUp)
		{
			GlobalVars.VersionUp = false;
			LocalUser.Current.NeedMoveHeadToNextStage = 1;
			if (!IsHeadStopInBlocker())
			{
				LocalUser.Current.StageAvailableCount = LocalUser.Current.FinishedStageCount+1;
			}
			DB.SetInt("NeedMoveHeadToNextStage",1);
		}

		if (LocalUser.Current.NeedMoveHeadToNextStage == 1)
		{
			HeadMoveToStage(LocalUser.Current.StageAvailableCount);
		}

        RefreshChasingIcon ();
    }

	/// <summary>
	/// Ends a swipe by clearing the cancel flag. When no camera callback or head move is pending
	/// and the screen is not blurred, it also stops the area-change countdown and hides its
	/// progress window.
	/// </summary>
	void On_DragEnd(HedgehogTeam.EasyTouch.Gesture gesture)	
	{
		m_cancelEasyTouchEvent = false;

		if( m_moveToCallback != null )
			return;

		if (CameraEffectManager.Singleton.Blured || m_moveToType != MoveFlow.None)
			return;
		
		m_dragEndTime = 0.0f;
		UIWindowManager.Singleton.GetUIWindow<UIChangeMapProgress> ().HideWindow ();
	}

	/// <summary>
	/// Reverse of ActiveMap: removes the input handlers, drops any pending target stage and hides
	/// the help particle.
	/// </summary>
	public void DeActiveMap()
	{
		if (!bActive) {
			return;
		}
        bActive = false;
        HedgehogTeam.EasyTouch.EasyTouch.On_SimpleTap -= OnTap;
		HedgehogTeam.EasyTouch.EasyTouch.On_Swipe -= OnDrag;
		HedgehogTeam.EasyTouch.EasyTouch.On_SwipeEnd -= On_DragEnd;
		HedgehogTeam.EasyTouch.EasyTouch.On_SwipeStart -= OnDragStart;
		m_newStageNumber = -1;
		SetStageHelp (false);
	}

	public void HideMapObj()
	{
		m_map3DObj.SetActive (false);
	}

	public void ShowMapObj()
	{
		m_map3DObj.SetActive (true);
	}

	/// <summary>
	/// Redraws one stage button of the shown area: its reward board, lock state, number and friend
	/// heads. Stages above nCurMax are locked unless developer mode is on. While the area tip is
	/// pending nCurMax is 1, so only stage 1 looks open. A stage whose in-area index falls outside
	/// the button array throws.
	/// </summary>
	public void RefreshStage(int stageNum)
	{
		int nCurMax = LocalUser.Current.StageAvailableCount;
		if( GlobalVars.NeedPlayArearTip == 1 )
		{
			nCurMax = 1;
		}
		int index = GetIndexFromStageNum (stageNum);
        if (index < 0 || index >= m_mapStages.Length)
        {
            throw new Exception("MapController.RefreshStage, stage=" + stageNum + ",index=" + index);
        }
		var mapButton = m_mapStages [index];

		var buttonPoint = UIToolkits.FindComponent<MeshAtlas>(mapButton, "Point");
        var buttonStar = UIToolkits.FindComponent<MeshAtlas>(mapButton, "Star");
		var buttonBtn = mapButton.GetComponent<Collider>();
		var stageNumberObj = UIToolkits.FindComponent<StageNumber3D>(mapButton,"Number");

        GameObject rewardObj = null;
		// Time-limited stages always get a new board with the RewardTimeStage sprite, and any
		// older board for the stage is destroyed first.
		if (TimeStageManager.Instance.IsTimeStage(stageNum)) {
			if (m_levelRewardsObjMap.TryGetValue (stageNum, out rewardObj)) {
				UnityEngine.Object.DestroyImmediate (rewardObj);
				m_levelRewardsObjMap.Remove (stageNum);
			}
			rewardObj = UIToolkits.Instantiate(m_levelRewardsObjInstance);
			rewardObj.gameObject.SetActive(true);
			rewardObj.transform.parent = m_curMapAreaObj.transform;
			rewardObj.transform.position = mapButton.transform.position;
			rewardObj.name = "Reward" + stageNum;
			if (!m_levelRewardsObjMap.ContainsKey (stageNum)) {
				m_levelRewardsObjMap.Add (stageNum, rewardObj);
			}
			var rewardBoard = UIToolkits.FindComponent<MeshAtlas> (rewardObj.transform, "StageRewardBoard");
			rewardBoard.spriteName = "RewardTimeStage";
		} else {
			LevelRewards lr = null;
			m_levelRewardsMap.TryGetValue (stageNum, out lr);
			m_levelRewardsObjMap.TryGetValue (stageNum, out rewardObj);

			// Other stages get a board only if the reward table lists them, no board exists yet,
			// and the stage is still ahead of the player. Without challenge mode, stage 30 gets no
			// board.
			if (lr != null && rewardObj == null) {
				if (stageNum > LocalUser.Current.StageAvailableCount) {
                    if (GameEnviroment.Instance.UseChallenge)
                    {
                        rewardObj = UIToolkits.Instantiate(m_levelRewardsObjInstance);
                        rewardObj.gameObject.SetActive(true);
                        rewardObj.transform.parent = m_curMapAreaObj.transform;
                        rewardObj.transform.position = mapButton.transform.position;
                        rewardObj.name = "Reward" + stageNum;
                        if (!m_levelRewardsObjMap.ContainsKey(stageNum))
                        {
                            m_levelRewardsObjMap.Add(stageNum, rewardObj);
                        }
                        var rewardBoard = UIToolkits.FindComponent<MeshAtlas>(rewardObj.transform, "StageRewardBoard");
                        rewardBoard.spriteName = lr.spriteName;
                    }
                    else if( stageNum != 30 )
                    {
                        rewardObj = UIToolkits.Instantiate(m_levelRewardsObjInstance);
                        rewardObj.gameObject.SetActive(true);
                        rewardObj.transform.parent = m_curMapAreaObj.transform;
                        rewardObj.transform.position = mapButton.transform.position;
                        rewardObj.name = "Reward" + stageNum;
                        if (!m_levelRewardsObjMap.ContainsKey(stageNum))
                        {
                            m_levelRewardsObjMap.Add(stageNum, rewardObj);
                        }
                        var rewardBoard = UIToolkits.FindComponent<MeshAtlas>(rewardObj.transform, "StageRewardBoard");
                        rewardBoard.spriteName = lr.spriteName;
                    }
                }
            }
        }

        buttonPoint.gameObject.SetActive(true);

        //如果是未开启，那么设置状态
        if (GlobalVars.DeveloperMode == false && stageNum > nCurMax)
		{
            if (buttonStar != null)
            {
                buttonStar.gameObject.SetActive(false);
            }
            stageNumberObj.gameObject.SetActive(false);
			buttonPoint.spriteName = "MapPoint_NotOpen";

			buttonBtn.enabled = false;
		}
		else
		{
			// An open stage keeps its board object but hides it, so the icon shows only on locked
			// stages.
			if (rewardObj != null)
			{
				rewardObj.gameObject.SetActive (false);
			}
			stageNumberObj.gameObject.SetActive(true);
			stageNumberObj.SetStageNumber(stageNum);
			RefreshStageSprites(stageNum, mapButton);
			buttonBtn.enabled = true;
		}

		RefreshFriendHeads (stageNum);
	}

	/// <summary>
	/// The forward portal and its effect appear once the newest stage lies past this area's last
	/// stage, and always in developer mode.
	/// </summary>
	public void RefreshPortals()
	{
		if (LocalUser.Current.StageAvailableCount > CapsConfig.MapAreaEndStageArray [m_curMapIndex] || GlobalVars.DeveloperMode) {
			if (m_portalToNextArea != null)
				m_portalToNextArea.gameObject.SetActive (true);
			if (m_portalToNextAreaEffect != null)
				m_portalToNextAreaEffect.gameObject.SetActive (true);
		} else {
			if (m_portalToNextArea != null)
				m_portalToNextArea.gameObject.SetActive (false);
			if (m_portalToNextAreaEffect != null)
				m_portalToNextAreaEffect.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Behind a loading screen, loads the next area and snaps the camera to its first stage. The
	/// loading screen closes 0.5 s later, and then the map tutorial check and the area story run.
	/// Arriving by a head move (MoveToPortal) also syncs friend data first.
	/// </summary>
	public void OnPortalToNextArea()
	{
		if (m_moveToType == MoveFlow.MoveToPortal) {
            CloudStore.Instance.SyncFriendsDatas();
		}
		AudioController.Play("Button");
        UILoading.ShowLoading(()=> {
			ChangeMapArea (m_curMapIndex+1);
            CameraMoveTo(m_mapStages[0].localPosition, false);
            Timer.AddDelayFunc(0.5f, () =>
            {
                UILoading.HideLoading(() =>
                {
                    StartMapFtue();
					m_mapUI.ShowMapStory();
                });
            });
        });
    }
	
    /// <summary>
    /// Loads the previous area behind a loading screen and snaps the camera to where that area's
    /// forward portal sits.
    /// </summary>
    public void OnPortalToLastArea()
	{
		AudioController.Play("Button");
		UILoading.ShowLoading(()=> {
            ChangeMapArea (m_curMapIndex - 1);
            CameraMoveTo(m_portalToNextArea.localPosition, false);
            Timer.AddDelayFunc(0.5f, () =>
            {
                UILoading.HideLoading();
            });
        });
    }

	/// <summary>
	/// Hook that gets the name and object of a tap hit that the built-in cases in OnTap do not
	/// return from; the base does nothing.
	/// </summary>
	public virtual void TapOnMap(string objName, GameObject obj)
	{
	}

	/// <summary>
	/// Casts a ray from the tap through the map camera and acts on the name of the hit object. Taps
	/// are ignored while a camera callback or a head move is pending, or while the screen is
	/// blurred.
	/// </summary>
	public void OnTap(HedgehogTeam.EasyTouch.Gesture gesture) 
	{
		m_cancelEasyTouchEvent = false;

		if( m_moveToCallback != null )
			return;

		if (CameraEffectManager.Singleton.Blured || m_moveToType != MoveFlow.None)
			return;

		Ray ray = m_camera3D.ScreenPointToRay(gesture.position);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, Mathf.Infinity))
		{
			string strObj = hit.collider.gameObject.name;
			if (strObj.Equals("StageRewardBoard"))
			{
				// Reward objects are named Reward plus their key, so the text after the first 6
				// characters is the stage, or stage + 1000 for a blocker: Reward1030 gives 1030.
				if (hit.collider.gameObject.transform.parent.name.Length >= 6)
				{
					string strNum = hit.collider.gameObject.transform.parent.name.Substring(6);
					OnClickReward(Convert.ToInt32(strNum));
				}
			}
			else if (strObj.Length >= 5 && strObj.Substring(0,5).Equals("Stage"))
			{
				// Button StageN maps to in-area index N - 1 and then to the global stage. With
				// ends 30 and 60, Stage5 in area 1 is stage 35.
				string strIndex = hit.collider.gameObject.name.Substring(5);
				OnStageClicked(GetStageNumFromIndex(Convert.ToInt32(strIndex)-1));
				return;
			}
            if (GameEnviroment.Instance.EnableRiddleStage && strObj.Length >= 6 && strObj.Substring(0, 6).Equals("Riddle"))
            {
                // RiddleN picks the N-th riddle entry of this area, in the order RiddleManager
                // lists them.
                string strIndex = strObj.Substring(6);
                int index = Convert.ToInt32(strIndex);

                var stageList = RiddleManager.m_datas.Where(p => p.mapIndex == m_curMapIndex).ToList();
                OnRiddleClicked(stageList[index - 1].level);
            }
            // At least one character must follow Blocker, so the bare name Blocker does not match.
            if (hit.collider.gameObject.name.Length > 7 && hit.collider.gameObject.name.Substring(0, 7).Equals("Blocker"))
			{
				OnBlockerClicked ();
				return;
			}
			else if(hit.collider.gameObject.name.Equals("PortalToNextArea"))
			{
				OnPortalToNextArea();
				return;
			}		
			else if(hit.collider.gameObject.name.Equals("PortalToLastArea"))
			{
				OnPortalToLastArea();
				return;
			}
            else if(hit.collider.gameObject.name == "SocialHead0")
            {
                // Tapping the first friend head replays the tweens of heads 1 to 8 that are
                // active.
                for(int i = 1; i < 9; ++i)
                {
                    var tween = UIToolkits.FindComponent<TweenPosition>(hit.collider.gameObject.transform.parent, "SocialHead" + i);
                    if (tween.gameObject.activeSelf)
                    {
                        tween.ResetToBeginning();
                        tween.PlayForward();
                    }
                }
            }
			// Any friend head shows a notice with the friend's name, stage and stars. The star
			// count falls back to the sum of per-stage stars when TotalStars is 0 or less.
			if(hit.collider.gameObject.name.Contains("SocialHead"))
			{
				var friendData = TransformDataManager.Instance.GetTransData<CloudFriendData>(hit.collider.gameObject.transform);
                if (friendData == null)
                {
                    return;
                }
                InGameNoticeManager.Instance.AddNotice(string.Format("{0} 以 {2} 颗星星完成第 {1} 关", friendData.DisplayName, friendData.AvailabeStage, friendData.TotalStars <= 0 ? friendData.Stars.Sum() : friendData.TotalStars), 3.0f);
			}
			TapOnMap(hit.collider.gameObject.name, hit.collider.gameObject);
		}
	}


	/// <summary>
	/// True when the map story is on and the newest stage is stage 2 in the first area, or, in
	/// later areas, one above some area's last stage. With ends 30 and 60, a newest stage of 31
	/// returns true.
	/// </summary>
	public bool IsAreaFirstStage()
	{
		if (LocalUser.Current.StageAvailableCount > 1 && CapsConfig.Instance.OpenMapStory == 1) {
			if (m_curMapIndex == 0) {
				return LocalUser.Current.StageAvailableCount == 2;
			} else {
				if (Array.IndexOf (CapsConfig.MapAreaEndStageArray, LocalUser.Current.StageAvailableCount - 1) > -1) {
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Converts an index within the shown area to a global stage. With ends 30 and 60, index 4 in
	/// area 1 gives 30 + 4 + 1 = 35.
	/// </summary>
	public int GetStageNumFromIndex( int index )
	{
		if (m_curMapIndex > 0) {
			return CapsConfig.MapAreaEndStageArray [m_curMapIndex - 1] + index + 1;
		} else {
			return index + 1;
		}
	}

	/// <summary>
	/// Inverse of GetStageNumFromIndex, but it uses the stage's own area, not the shown one: stage
	/// 35 gives 35 - 30 - 1 = 4 whichever area is shown.
	/// </summary>
	public int GetIndexFromStageNum(int num)
	{
		int mapIndex = GetMapAreaIndex (num);
		if( mapIndex > 0 ) {
			return num - CapsConfig.MapAreaEndStageArray [mapIndex-1] - 1;
		}
		else
		{
			return num - 1;
		}
	}

	/// <summary>
	/// Runs after the post-arrival delay and acts on m_moveToType. A stage arrival starts the time
	/// stage and opens the stage if no reward, challenge, riddle or map popup claims the screen;
	/// when the gold rate flag is 0, it opens the stage only if the rate prompt does not show.
	/// Blocker, portal and tutorial arrivals open the blocker, enter the next area or start the map
	/// tutorial. It then clears the move state, shows the help particle again if hidden, and
	/// releases the back button and the HUD colliders.
	/// </summary>
	void OnMoveHeadRealEnd(int stageNum)
	{
        int stage = m_newStageNumber;
		if (m_moveToType == MoveFlow.MoveToStage)
		{
			LevelRewards lr = null;
			m_levelRewardsMap.TryGetValue (stageNum, out lr);

			TimeStageManager.Instance.StartTimeStage ();
			if (!m_mapUI.CheckMapRewardPop(lr) && !m_mapUI.CheckChallengeNoticePop() && !m_mapUI.CheckRiddleStagePop() && !MapPopManager.HasMapPopWindow())
			{
                if (ServerFlag.Instance.GetIntFlag("OpenGoldRate") == 0)
                {
                    if (!m_mapUI.PopRate())
                    {
                        OnStageClicked(stage);
                    }
                }
                else
                {
                    OnStageClicked(stage);
                }
			}
		}
		else if (m_moveToType == MoveFlow.MoveToBlocker)
		{
			OnBlockerClicked ();
		}
		else if (m_moveToType == MoveFlow.MoveToPortal)
		{
			OnPortalToNextArea ();
		}
		else if (m_moveToType == MoveFlow.StartMapFtue)
		{
			StartMapFtue ();
		}

        if (m_helpParticle != null && !m_helpParticle.gameObject.activeSelf)
        {
            SetStageHelp(true);
        }

        m_moveToType = MoveFlow.None;
        GlobalVars.LockBackButton = false;
		HudManager.Instance.OpenCollider ();

		moveFrom = null;
		moveTo = null;
		m_newStageNumber = -1;
    }

	/// <summary>
	/// Called by Update when the head's travel time is up. It removes the arrival stage's reward
	/// icon, puts the head on moveTo plus the offsets, and clears the move-to-next-stage flag
	/// locally, in the user record and in DB. It uploads the user data when logged in and stops the
	/// move timer. It may then start one of several map tutorials and return. Otherwise it
	/// schedules OnMoveHeadRealEnd after 0.5 s for stage or tutorial arrivals, 0.3 s for blockers,
	/// and 1 s for anything else.
	/// </summary>
	public void OnMoveHeadEnd(int stageNum)
	{
		var oldStageNum = stageNum;
		// Arriving at stage 21 sends a level-complete analytics event for level 20.
		if (stageNum == 21)
		{
		    Kochava.Event ev = new Kochava.Event(Kochava.EventType.LevelComplete);
		    ev.level = "20";		    
		    Kochava.Tracker.SendEvent(ev);
		}


		// Blocker rewards are keyed by stage + 1000, so the key is shifted to find the blocker's
		// icon.
		if (m_moveToType == MoveFlow.MoveToBlocker)
		{
			oldStageNum += 1000;
		}

		//移除奖励图标
		GameObject lrObj = null;
		if( m_levelRewardsObjMap.TryGetValue(oldStageNum, out lrObj) )
		{
				UnityEngine.Object.DestroyImmediate(lrObj);
				m_levelRewardsObjMap.Remove(oldStageNum);
		}
		//移除奖励图标
		if( m_timeStageObjMap.TryGetValue(oldStageNum, out lrObj) )
		{
			UnityEngine.Object.DestroyImmediate(lrObj);
			m_timeStageObjMap.Remove(oldStageNum);
		}

        if (moveTo != null)
        {
            m_headTrans.position = moveTo.position;
        }
        else
        {
            UnityEngine.Debug.LogError("moveTo is null");
        }
        // The world position of moveTo is copied first, and the offsets are then added in local
        // space.
        m_headTrans.localPosition = new Vector3(m_headTrans.localPosition.x + HeadXOffset, m_headTrans.localPosition.y + HeadYOffset, m_headTrans.localPosition.z  + HeadZOffset);
        LocalUser.Current.NeedMoveHeadToNextStage = 0;
		Match3Application.ResetCustomDimensions();
		GlobalVars.ArriveNewLevel = true;


		CloudLoginManager.Instance.CurrentUser ["NeedMoveHeadToNextStage"] = 0;
		DB.SetInt ("NeedMoveHeadToNextStage", 0);
        
		if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess) {
			CloudLoginManager.Instance.UploadUserData ();
		}
		if (GiftBagManager.Instance.Active) {
			GiftBagManager.Instance.StartCacheImg ();
		}

		int nCurStage = m_newStageNumber;
		// Zeroing the start time stops the interpolation branch in Update, so its delayed-step
		// branch can run.
		m_newStageMoveStartTime = 0;
		float fNeededDelayTime = 0.3f;
		if( m_moveToType == MoveFlow.MoveToStage || m_moveToType == MoveFlow.StartMapFtue ) {
			m_currentBlockerTrans = null;
			fNeededDelayTime = 0.5f;
			m_hasplayStageEffect = false;
		} 
		else if( m_moveToType != MoveFlow.MoveToBlocker ) {
			fNeededDelayTime = 1f;
		}

        // When the rate prompt is due for this stage, the flow is cleared, so the delayed step
        // only resets the state.
        if (m_mapUI.CheckRatePop(nCurStage))
        {
            m_moveToType = MoveFlow.None;
            m_mapUI.PopRate();
        }
        
        TimeStageManager.Instance.Finished(nCurStage);

		// Each tutorial block below follows the same pattern. It clears queued map popups and
		// moves the tutorial window to the UI camera. If the tutorial data loads, it shows the
		// tutorial, releases the back button and HUD, and returns without setting
		// m_endMoveWaittingTime, so OnMoveHeadRealEnd is not scheduled.
		if( nCurStage == CapsConfig.Instance.OpenMissionStageNum )
		{
            if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
            {
                MapPopManager.ClearMapPopWindow();
                var ftueWindow = UIWindowManager.Singleton.GetUIWindow<UIFTUE>();
                if (ftueWindow != null && ftueWindow.CurWindowCamera != UIWindow.WindowCamera.UICamera)
                {
                    UIWindowManager.Singleton.MoveWindowToCamera(ftueWindow, UIWindow.WindowCamera.UICamera);
                }
                if (ftueWindow.LoadFtueDataFile("FTUEMission"))
				{
					GlobalVars.InMapFTUE = true;
					m_waittingFtue = !UIWindowManager.Singleton.GetUIWindow<UIFTUE>().ShowFTUE();
					UIWindowManager.Singleton.GetUIWindow<UIFTUE>().HideSkipBtn();
					GlobalVars.LockBackButton = false;
					m_moveToType = MoveFlow.None;
					HudManager.Instance.OpenCollider ();
                    return;
				}
			}
		}

        if (PiggyManager.Instance.IsPiggyOpen)
        {
            if (nCurStage == PiggyManager.Instance.PiggyConfig[PiggyType.Free].openLevel)
            {
                MapPopManager.ClearMapPopWindow();
                var ftueWind = UIWindowManager.Singleton.GetUIWindow<UIFTUE>();
                if (ftueWind != null && ftueWind.CurWindowCamera != UIWindow.WindowCamera.UICamera)
                {
                    UIWindowManager.Singleton.MoveWindowToCamera(ftueWind, UIWindow.WindowCamera.UICamera);
                }
                if (ftueWind.LoadFtueDataFile("FTUEPiggyFirst"))
                {
                    GlobalVars.InMapFTUE = true;
                    m_waittingFtue = !UIWindowManager.Singleton.GetUIWindow<UIFTUE>().ShowFTUE();
                    UIWindowManager.Singleton.GetUIWindow<UIFTUE>().HideSkipBtn();
                    GlobalVars.LockBackButton = false;
                    m_moveToType = MoveFlow.None;
                    HudManager.Instance.OpenCollider();
                    return;
                }
            }
            else if (PiggyManager.Instance.CurrType == PiggyType.Free && PiggyManager.Instance.IsPiggyFull())
            {
                MapPopManager.ClearMapPopWindow();
                var ftueWind = UIWindowManager.Singleton.GetUIWindow<UIFTUE>();
                if (ftueWind != null && ftueWind.CurWindowCamera != UIWindow.WindowCamera.UICamera)
                {
                    UIWindowManager.Singleton.MoveWindowToCamera(ftueWind, UIWindow.WindowCamera.UICamera);
                }
                if (ftueWind.LoadFtueDataFile("FTUEPiggyFinish"))
                {
                    LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIPiggyBreak>());
                    GlobalVars.InMapFTUE = true;
                    m_waittingFtue = !UIWindowManager.Singleton.GetUIWindow<UIFTUE>().ShowFTUE();
                    UIWindowManager.Singleton.GetUIWindow<UIFTUE>().HideSkipBtn();
                    GlobalVars.LockBackButton = false;
                    m_moveToType = MoveFlow.None;
                    HudManager.Instance.OpenCollider();
                    return;
                }
            }
        }

        if (nCurStage == CapsConfig.Instance.OpenDailyRewardsStageNum)
		{
			MapPopManager.ClearMapPopWindow();
            var ftueWind = UIWindowManager.Singleton.GetUIWindow<UIFTUE>();
            if (ftueWind != null && ftueWind.CurWindowCamera != UIWindow.WindowCamera.UICamera)
            {
                UIWindowManager.Singleton.MoveWindowToCamera(ftueWind, UIWindow.WindowCamera.UICamera);
            }
			if( ftueWind.LoadFtueDataFile("FTUEDailyReward") )
			{
				GlobalVars.InMapFTUE = true;
				m_waittingFtue = !UIWindowManager.Singleton.GetUIWindow<UIFTUE>().ShowFTUE();
				UIWindowManager.Singleton.GetUIWindow<UIFTUE>().HideSkipBtn();
                GlobalVars.LockBackButton = false;
                m_moveToType = MoveFlow.None;
                HudManager.Instance.OpenCollider ();
                return;
			}
		}

		if (nCurStage == RiddleManager.Singleton.GetOpenStage(1) + 1)
		{
			MapPopManager.ClearMapPopWindow();
            var ftueWind = UIWindowManager.Singleton.GetUIWindow<UIFTUE>();
            if (ftueWind != null && ftueWind.CurWindowCamera != UIWindow.WindowCamera.UICamera)
            {
                UIWindowManager.Singleton.MoveWindowToCamera(ftueWind, UIWindow.WindowCamera.UICamera);
            }
            if (UIWindowManager.Singleton.GetUIWindow<UIFTUE>().LoadFtueDataFile("FTUERiddle") )
			{
				GlobalVars.InMapFTUE = true;
				m_waittingFtue = !UIWindowManager.Singleton.GetUIWindow<UIFTUE>().ShowFTUE();
				UIWindowManager.Singleton.GetUIWindow<UIFTUE>().HideSkipBtn();
                GlobalVars.LockBackButton = false;
                m_moveToType = MoveFlow.None;
                HudManager.Instance.OpenCollider ();
                return;
			}
		}

		// Stages 1 to 3 only move the tutorial window to the UI camera and fall through to the
		// normal delay.
		if( nCurStage <= 3 )
        {
            MapPopManager.ClearMapPopWindow();
            var ftueWind = UIWindowManager.Singleton.GetUIWindow<UIFTUE>();
            if (ftueWind != null && ftueWind.CurWindowCamera != UIWindow.WindowCamera.UICamera)
            {
                UIWindowManager.Singleton.MoveWindowToCamera(ftueWind, UIWindow.WindowCamera.UICamera);
            }
		}

		// The step is scheduled only when nothing is already waiting, so a second call does not
		// push the time back.
		if (m_endMoveWaittingTime == 0.0f) {
			m_endMoveWaittingTime = Time.realtimeSinceStartup + fNeededDelayTime;
		}
	}

	public virtual void OpenBlock()
	{

	}

    /// <summary>
    /// Shows the downloaded profile picture when the login manager has one. Otherwise it shows the
    /// built-in head sprite named Head plus the local head number.
    /// </summary>
    public void RefreshMySocialHead()
    {
        if (CloudLoginManager.Instance == null)
            return;
        if (CloudLoginManager.Instance.MyHeadImg == null)
        {
            m_headPlayer.gameObject.SetActive(true);
            m_headPlayer.spriteName = "Head" + LocalUser.Current.LocalHead;
        }
        else
        {
            SetMySocialHead(CloudLoginManager.Instance.MyHeadImg);
            m_headPlayer.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Real time at which OnMoveHeadRealEnd should run, or 0 when nothing is scheduled.
	/// </summary>
	float m_endMoveWaittingTime = 0.0f;
	/// <summary>
	/// Real time at which a drag first reached an area edge, or 0 when not counting. Update shows
	/// the area-change prompt once 0.3 s have passed.
	/// </summary>
	float m_dragEndTime = 0.0f;
	/// <summary>
	/// Per-frame driver. It stops early while loading or while a popup or tutorial window is up.
	/// Otherwise it eases the camera and manages the area-change prompt. It then advances one of
	/// these: the head move, the delayed arrival step, a pending camera callback, or the map UI
	/// popup check.
	/// </summary>
	public void Update()
    {

        if (GlobalVars.IsLoading)
            return;

		if (LoginState.Instance == null) {
			Debug.LogError ("LoginState.Instance == null");
			return;
		}

		if (LoginState.Instance.GetPopUpWindow () != null) {
			return;
		}

        // The tutorial request from StartMapFtue is consumed here, on the first frame that no
        // popup blocks it.
        if (m_startFtue)
        {
            m_startFtue = false;
            PopMapFtue();
        }

		if( UIWindowManager.Singleton.IsVisible("UIFTUE") )
        {
			return;
		}

		if( UIWindowManager.Singleton.IsVisible("UIChallengeList") ) {
			return;
		}

		if (m_moveToType == MoveFlow.FlyBird)
		{
			GlobalVars.LockBackButton = true;
		} else {
			// Closes 5 × deltaTime of the remaining gap each frame; at 60 fps that is about 8% per
			// frame.
			cameraTarget.LocalPositionZ (Mathf.Lerp (cameraTarget.localPosition.z, m_targetZ, Time.deltaTime * 5));

            if (m_dragEndTime > 0.0f)
            {
                if ((RealTime.time - m_dragEndTime) > 0.3f)
                {
                    if (!UIWindowManager.Singleton.IsVisible<UIChangeMapProgress>())
                    {
                        // At the far end, the forward prompt appears only if this area is not the
                        // last and the player has unlocked stages past it. At the start, the back
                        // prompt appears in any area after the first.
                        if (m_targetZ == m_endPos && CurrentMapIndex < CapsConfig.MapAreaEndStageArray.Length && CapsConfig.MapAreaEndStageArray[CurrentMapIndex] < CapsConfig.TotalStageCount && LocalUser.Current.StageAvailableCount > CapsConfig.MapAreaEndStageArray[CurrentMapIndex])
                        {
                            UIWindowManager.Singleton.GetUIWindow<UIChangeMapProgress>().ShowChangeProgress(true);
                        }

                        if (m_targetZ == m_startPos && CurrentMapIndex > 0)
                        {
                            UIWindowManager.Singleton.GetUIWindow<UIChangeMapProgress>().ShowChangeProgress(false);
                        }
                    }
                }
            }
            // A pending camera callback becomes due once the camera is within 3 units of its
            // target. The cast to int truncates, so a gap of 2.9 counts as 2.
            var cameraZ = (int)(Mathf.Abs(cameraTarget.localPosition.z - m_targetZ));
            if (m_moveToCallback != null && cameraZ < 3 && m_needDealCallback == false)
            {
                m_needDealCallback = true;
            }
		}

		if( UIWindowManager.Singleton.IsVisible("UIFTUENew") ) {
			return;
		}

        // When the map UI's blocker handling reports true, it takes over the rest of the frame.
        if (m_mapUI.UpdateBlocker())
        {
            return;
        }
        
		if (m_newStageMoveStartTime > 0) {
			SetStageHelp (false);
			float deltaTime = Timer.GetSysTimeSinceStartUp () - m_newStageMoveStartTime;
			GlobalVars.LockBackButton = true;
			if (HudManager.Instance != null)
				HudManager.Instance.HideCollider ();

			// The arrival effect fires once, at 70% of the travel time, for stage and tutorial
			// moves only; PlayStageDisplayEffect sets the flag.
			if (!m_hasplayStageEffect && deltaTime > HeadMoveTime*0.7f ) {
				if( m_moveToType == MoveFlow.MoveToStage || m_moveToType == MoveFlow.StartMapFtue )
					PlayStageDisplayEffect(m_newStageNumber);
			}
				
			if (deltaTime > HeadMoveTime  ) {
				OnMoveHeadEnd (m_newStageNumber);
			} else {
                if (moveTo == null) {
                    throw new Exception("moveTo is Null,stage=" + GlobalVars.CurStageNum);
                }
                // Both endpoints get the same offsets, and the head is interpolated linearly: 0.5
                // s into a 1 s move it sits halfway.
                var to = new Vector3 (moveTo.position.x + HeadXOffset, moveTo.position.y + HeadYOffset, moveTo.position.z + HeadZOffset);
                Vector3 from = moveFrom.position;
                from.x += HeadXOffset;
                from.y += HeadYOffset;
                from.z += HeadZOffset;
				m_headTrans.position = Vector3.Lerp (from, to, deltaTime/HeadMoveTime);
			}
		}else if(m_endMoveWaittingTime > 0.0f && Time.realtimeSinceStartup > m_endMoveWaittingTime) {
				m_endMoveWaittingTime = 0.0f;
				OnMoveHeadRealEnd(m_newStageNumber);
		} else if( m_needDealCallback ) {
				m_moveToCallback(); 
				m_moveToCallback = null;
				m_needDealCallback = false;
		} else {
            m_mapUI.CheckPopUpWindow(m_moveToType);
        }
	}

    bool m_startFtue = false;
    /// <summary>
    /// Loads the map tutorial when tutorials are enabled and flags it for Update to show. Nothing
    /// is shown if the manager has no tutorial.
    /// </summary>
    public void StartMapFtue()
    {
        if (FtueManager.Instance == null)
        {
            return;
        }
        if (GlobalVars.UseFTUE)
        {
            FtueManager.Instance.LoadStageFtue(FtueType.Map);
        }        
        if (FtueManager.Instance != null && FtueManager.Instance.HasFtue() )
        {
            m_startFtue = true;
        }
        else
        {
            m_startFtue = false;
        }
    }

    /// <summary>
    /// Shows the tutorial steps that have become available. When the last step asks for it,
    /// finishing the tutorial opens the newest stage through ClickStage.
    /// </summary>
    void PopMapFtue()
    {
        if (FtueManager.Instance.CurrentFtue == null)
        {
            return;
        }
        var ftueList = FtueManager.Instance.CurrentFtue.GetArrivedFtue();
        if (ftueList != null && ftueList.Count > 0)
        {
            var window = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
            if (window == null)
            {
                window = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
            }
			FtueManager.Instance.ChangeUIParent (true);
            window.LoadFtueData(ftueList);
            if (ftueList[ftueList.Count - 1].camMoveBackOpenStage)
            {
                window.ShowFTUE(() =>
                {
                    ClickStage(LocalUser.Current.StageAvailableCount);
                });
            }
            else
            {
                window.ShowFTUE(null);
            }
            HudManager.Instance.ShowMapItems();
        }
    }

	/// <summary>
	/// Update relies on this flag to call the effect once per move, so overrides need to keep
	/// setting it.
	/// </summary>
	protected virtual void PlayStageDisplayEffect( int stage ) {
		m_hasplayStageEffect = true;
	}

	bool m_hasplayStageEffect = false;
	System.Action m_moveToCallback;
	bool m_needDealCallback = false;
	/// <summary>
	/// Scrolls the camera to a stage, switching areas behind a loading screen when needed. It
	/// stores callback to run once the camera is within 3 units of its target. A stage in another
	/// area is framed at its button position, and a stage in the shown area gets the 25-unit Z
	/// offset.
	/// </summary>
	public void MoveToStage( int stageNum, System.Action callback = null )
    {
		int stageIndex = GetIndexFromStageNum (stageNum);

		m_moveToCallback = callback;

		int destMapArea = GetMapAreaIndex(stageNum);
		if (destMapArea != m_curMapIndex)
        {
			UILoading.ShowLoading(()=>{
				ChangeMapArea(destMapArea);
                // stageIndex was computed before the area change and stays valid, because
                // GetIndexFromStageNum uses the stage's own area.
                Vector3 cameraPos = m_mapStages[stageIndex].localPosition;
                CameraMoveTo(cameraPos, true);
                Timer.AddDelayFunc(0.5f, () =>
                {
                    UILoading.HideLoading();
                });

            });
		}
        else
        {
            Vector3 cameraPos = m_mapStages[stageIndex].localPosition + MAP_CAMERA_OFFSET;
            CameraMoveTo(cameraPos, true);
        }

	}

	/// <summary>
	/// Raises the newest stage by one, saves it and prepares the head move off the blocker. The
	/// head goes to the next stage, or to the forward portal when the blocker was the area's last
	/// stage: with an area ending at 30, a blocker at 30 gives 31 - 1 = 30 and takes the portal
	/// path. It only sets the endpoints and the flow; the move starts when SetNewStageMoveStart
	/// records a start time.
	/// </summary>
	public void UnlockBlocker()
    {
        LocalUser.Current.StageAvailableCount++;
		DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
        if (WinningStreak.Instance.IsActive)
        {
            WinningStreak.Instance.RweardLevelUp();
        }
        if (GlobalVars.TDAccount != null)
        {
            GlobalVars.TDAccount.SetLevel(LocalUser.Current.StageAvailableCount);
        }
        m_newStageNumber = LocalUser.Current.StageAvailableCount;
        m_mapUI.SetBlockerHidePointStart();

        if (m_newStageNumber - 1 != CapsConfig.MapAreaEndStageArray [m_curMapIndex]) {
			moveFrom = m_currentBlockerTrans;
			moveTo = m_mapStages[GetIndexFromStageNum(m_newStageNumber)];
			m_moveToType = MoveFlow.MoveToStage;
		} else {
			moveFrom = m_currentBlockerTrans;
			moveTo = m_portalToNextArea.transform;
			m_moveToType = MoveFlow.MoveToPortal;
		}
	}

	/// <summary>
	/// Starts a head move to stageNum and chooses its path. The head moves onto the blocker when it
	/// is parked on one, and to the forward portal when stageNum is one past the area's last stage.
	/// It comes out of the back portal when stageNum is the first stage of a later area, and
	/// otherwise it starts from the previous stage. The flow becomes StartMapFtue instead of
	/// MoveToStage when a tutorial is waiting.
	/// </summary>
	public void HeadMoveToStage(int stageNum)
    {
        if (stageNum == -1)
        {
            Debug.LogError("HeadMoveToStage: Stage num = -1");
        }
        //判断下地图是否有关联
        if (m_map3DObj == null)
        {
            return;
        }

        m_helpParticle.SetActive(false);
		//主要用来保存move to stage的值，到moveheadend才用
		m_newStageNumber = stageNum;
        SetNewStageMoveStart();
        // The head starts at stageNum's button and ends on the blocker of the finished stage, and
        // the blockers are refreshed for the new state.
        if (IsHeadStopInBlocker())
        {
            int blockerIndex = CapsConfig.MapBlockers[m_curMapIndex].FindIndex(p => p.Stage == LocalUser.Current.FinishedStageCount) + 1;
            m_currentBlockerTrans = UIToolkits.FindComponent<Transform>(m_curMapAreaObj.transform, "Blocker" + blockerIndex);
            RefreshBlocker();
            moveFrom = m_mapStages[GetIndexFromStageNum(m_newStageNumber)];
            moveTo = m_currentBlockerTrans;
            m_moveToType = MoveFlow.MoveToBlocker;
        }
        else if (m_newStageNumber - 1 == CapsConfig.MapAreaEndStageArray[m_curMapIndex])
        {
            moveFrom = m_mapStages[GetIndexFromStageNum(m_newStageNumber - 1)];
            moveTo = m_portalToNextArea.transform;
            m_moveToType = MoveFlow.MoveToPortal;
        }
        else
        {
            //为了模拟从上一块地图移动过来的效果做的特殊处理 
            if (m_curMapIndex > 0)
            {
                int lastStageNum = CapsConfig.MapAreaEndStageArray[m_curMapIndex - 1];
                // In area 1 with ends 30 and 60, stageNum 31 gives 31 - 30 = 1, so the head comes
                // out of the back portal.
                if (m_newStageNumber - lastStageNum == 1)
                {
                    moveFrom = m_portalToLastArea.transform;
                    moveTo = m_mapStages[GetIndexFromStageNum(m_newStageNumber)];
                }
                else
                {
                    moveFrom = m_mapStages[GetIndexFromStageNum(m_newStageNumber - 1)];
                    moveTo = m_mapStages[GetIndexFromStageNum(m_newStageNumber)];
                }
            }
            else
            {
                moveFrom = m_mapStages[GetIndexFromStageNum(m_newStageNumber - 1)];
                moveTo = m_mapStages[GetIndexFromStageNum(m_newStageNumber)];
            }
            if (FtueManager.Instance != null && FtueManager.Instance.CurrentFtue != null && FtueManager.Instance.CurrentFtue.GetArrivedFtue().Count > 0)	{
                m_moveToType = MoveFlow.StartMapFtue;
            }
            else
            {
                m_moveToType = MoveFlow.MoveToStage;
            }
		    Instance.ShowStageEffect (LocalUser.Current.StageAvailableCount);
        }
		CloudLoginManager.Instance.RefreshFriendsNomination ();
    }

	public virtual void OnHeadMoveToStage()
	{
	}

	/// <summary>
	/// Redraws the portals and every button slot. Slots within the area size are activated and
	/// refreshed; extra slots in the prefab are hidden.
	/// </summary>
	public void RefreshMapStages()
	{
		RefreshPortals ();
		for (int i = 0; i < m_mapStages.Length; ++i )
        {
			if (i < m_curMapSize)
            {
				m_mapStages [i].gameObject.SetActive (true);
				RefreshStage (GetStageNumFromIndex (i));
			}
            else
            {
				m_mapStages [i].gameObject.SetActive (false);
			}
		}
	}

    /// <summary>
    /// Hides the head when the newest stage is in another area. Otherwise, a pending move snaps the
    /// camera to the previous stage and starts the move. Without a pending move, the head is placed
    /// on the blocker or on the newest stage, and the camera snaps to it.
    /// </summary>
    public void RefreshMyHead()
    {
        int areaIndex = GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
        if (m_curMapIndex != areaIndex)
        {
            m_headTrans.gameObject.SetActive(false);
        }
        else
        {
            m_headTrans.gameObject.SetActive(true);
            if (LocalUser.Current.NeedMoveHeadToNextStage == 1)
            {
                int index = GetIndexFromStageNum(LocalUser.Current.StageAvailableCount - 1);
                CameraMoveTo(m_mapStages[index].localPosition, false);
                HeadMoveToStage(LocalUser.Current.StageAvailableCount);
            }
            else
            {
                if (IsHeadStopInBlocker())
                {
                    m_headTrans.position = m_currentBlockerTrans.position;
                    m_headTrans.localPosition = new Vector3(m_headTrans.localPosition.x + HeadXOffset, m_headTrans.localPosition.y + HeadYOffset, m_headTrans.localPosition.z  + HeadZOffset);
                }
                else
                {
                    int index = GetIndexFromStageNum (LocalUser.Current.StageAvailableCount);
                    m_headTrans.position = m_mapStages[index].position; 
                    m_headTrans.localPosition = new Vector3(m_headTrans.localPosition.x + HeadXOffset, m_headTrans.localPosition.y + HeadYOffset, m_headTrans.localPosition.z  + HeadZOffset);
                }
                CameraMoveTo(m_headTrans.localPosition, false);
            }
        }
    }


    /// <summary>
    /// Shows the help particle on the newest stage when that stage is in the shown area and no
    /// blocker holds the head. In every other case, including vis false, it stops and hides the
    /// particle. Only X gets the head offset.
    /// </summary>
    public void SetStageHelp(bool vis)
	{
		if (vis && GetMapAreaIndex (LocalUser.Current.StageAvailableCount) == m_curMapIndex && !IsHeadStopInBlocker()) {
            m_helpParticle.SetActive(true);
            m_helpParticle.transform.position = m_mapStages[GetIndexFromStageNum(LocalUser.Current.StageAvailableCount)].position;
            m_helpParticle.transform.LocalPositionX(m_helpParticle.transform.localPosition.x + HeadXOffset);
            m_helpParticle.transform.localScale = new Vector3 (1,1,1);
            PlayLevelHelpParticle(true);
        }
		else
        {
			PlayLevelHelpParticle(false);
            m_helpParticle.SetActive(false);
        }
	}

	public void AddStagePartile( int stageNumber ) {

	}

    /// <summary>
    /// Plays the button sound when sound is on, and passes the riddle on when riddle stages are
    /// enabled.
    /// </summary>
    public void OnRiddleClicked(int riddleNumber)
    {
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("Button");
        }
        if (GameEnviroment.Instance.EnableRiddleStage)
        {
            RiddleManager.Singleton.OnRiddleStageClick(riddleNumber);
        }
    }

	/// <summary>
	/// Time stages open their info window. Other stages show a short notice built from the reward
	/// table, and keys above 1000 are treated as blocker rewards. Keys not in the table do nothing.
	/// </summary>
	public void OnClickReward(int stageNum)
	{
		if (TimeStageManager.Instance.IsTimeStage (stageNum))
        {
			UIWindowManager.Singleton.GetUIWindow<UITimeStageInfo>().RefreshRewards(stageNum);
			LoginState.Instance.PopUpWindow (UIWindowManager.Singleton.GetUIWindow<UITimeStageInfo>());
		}
        else
        {
            LevelRewards lr;
            if (m_levelRewardsMap.TryGetValue(stageNum, out lr))
            {
                if( stageNum > 1000 ) {
					InGameNoticeManager.Instance.AddNotice( "地图关卡障碍" + Localization.Get(lr.describe), 1.5f);
				}
				else
				{
					InGameNoticeManager.Instance.AddNotice(string.Format(  "第 {0} 关", stageNum) + " " + GetStrDes(lr.describe) , 1.5f);
				}
            }
        }
    }

	/// <summary>
	/// Maps a reward description key to display text with inline color markup; an unknown key gives
	/// an empty string.
	/// </summary>
	string GetStrDes(string describe)
	{
		string str = string.Empty;
		switch (describe) {
		case "RewardDescribeMission":
			{
				str = "解锁[bd8d8d]甜蜜任务[-]";
				break;
			}
		case "RewardDescribeItemHammer":
			{
				str = "领取 [bd8d8d]小勺[-] 道具";
				break;
			}
		case "RewardDescribeDaily":
			{
				str = "解锁 [bd8d8d]每日签到[-]功能";
				break;
			}
		case "RewardDescribeItemPreAddmove":
			{
				str = "领取 [bd8d8d]额外步数[-] 道具";
				break;
			}
		case "RewardDescribeItemResort":
			{
				str = "领取 [bd8d8d]重排[-] 道具";
				break;
			}
		case "RewardDescribeItemRainbow":
			{
				str = "领取 [bd8d8d]调色盘[-] 道具";
				break;
			}
		case "RewardDescribeItemExchange":
			{
				str = "领取 [bd8d8d]交换[-] 道具";
				break;
			}
		case "RewardDescribeChallenge":
			{
				str = "解锁 [bd8d8d]挑战赛[-]";
				break;
			}
		case "RewardDescribeItemPreRainbow":
			{
				str = "领取 [bd8d8d]彩虹[-] 道具";
				break;
			}
		case "RewardDescribeItemPreBomb":
			{
				str = "领取 [bd8d8d]特殊炸弹[-] 道具";
				break;
			}
		case "RewardAddFriend":
			{
				str = "好友推荐"; 
				break;
			}
		case "RewardDescribeStage":
			{
				str = "第 {0} 关";
				break;
			}
		case "RewardDescribeBlocker":
			{
				str = "地图关卡障碍";
				break;
			}
		}
		return str;
	}

	/// <summary>
	/// Opens a stage, with 0 meaning the newest stage. Without hearts it shows the no-hearts window
	/// and stops; otherwise it opens the stage info and scrolls the camera to the stage.
	/// </summary>
	public void OnStageClicked(int stageNum=0)
	{
		AudioController.Play("Button");

        if (stageNum == 0)
        {
            GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;
        }
        else
        {
            GlobalVars.CurStageNum = stageNum;
        }

        if (!HeartManager.CanUseHeart())
        {
            UINoMoreHearts.ClickedStageNumber = GlobalVars.CurStageNum;
            Match3Application.Singleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
            return;
        }
        LoginState.Instance.PopUpStageInfo();

		MoveToStage (GlobalVars.CurStageNum );
	}

    /// <summary>
    /// Like OnStageClicked, but it first switches to the stage's area (nothing happens if that area
    /// is shown). It leaves CurStageNum unchanged when hearts are out.
    /// </summary>
    public void ClickStage(int stageNumber)
    {
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("Button");
        }
        ChangeMapArea(GetMapAreaIndex(stageNumber));

        if (!HeartManager.CanUseHeart())
        {
            Match3Application.Singleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
        }
        else
        {
            GlobalVars.CurStageNum = stageNumber;
            LoginState.Instance.PopUpStageInfo();
            int index = GetIndexFromStageNum(stageNumber);
            CameraMoveTo(m_mapStages[index].localPosition, true);
        }
    }

	/// <summary>
	/// Opens the window for the blocker the head is parked at. The number after the 7-character
	/// prefix Blocker picks this area's blocker entry (Blocker2 is entry 1), which is then located
	/// in the global blocker list. With stars 3, 2, 3 over three unlocked stages the total is 8;
	/// against an UnLockStar of 10 that shows UIBlocker, otherwise UIBlockComplete.
	/// </summary>
	public void OnBlockerClicked()
	{
		if (m_currentBlockerTrans == null)
			return;
		Int32 blockerIndex = Convert.ToInt32 (m_currentBlockerTrans.name.Substring(7));
        BlockerData blockData = CapsConfig.MapBlockers[m_curMapIndex][blockerIndex - 1];

        GlobalVars.CurBlockerIndex = CapsConfig.Blockers.FindIndex(p => p.Stage == blockData.Stage);
        GlobalVars.CurStageNum = CapsConfig.Blockers[GlobalVars.CurBlockerIndex].Stage;

        AudioController.Play("Button");

        CameraMoveTo(m_currentBlockerTrans.localPosition, true);

        if (LocalUser.Current.StageStars.Take(LocalUser.Current.StageAvailableCount).Sum() < CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar)
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBlocker>());
        }
        else
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBlockComplete>());
        }
	}

    /// <summary>
    /// Friend-head groups by stage in the shown area; cleared on each area change.
    /// </summary>
    Dictionary<int, Transform> m_SocialHeadsMap = new Dictionary<int, Transform>();
    /// <summary>
    /// Switches the player's head to the downloaded picture: shows the social head mesh with the
    /// texture and hides the loading marker.
    /// </summary>
    public void SetMySocialHead(Texture2D texture)
    {
        UIToolkits.FindComponent<Component>(m_headTrans, "MySocialHead").gameObject.SetActive(true);
        UIToolkits.FindComponent<Component>(m_headTrans, "Headloading").gameObject.SetActive(false);
        var meshObj = UIToolkits.FindComponent<Component>(m_headTrans, "SocialHead3d").gameObject;
        meshObj.SetActive(true);
        meshObj.GetComponent<Renderer>().material.mainTexture = texture;
    }

	/// <summary>
	/// Camera target Z and finger Y at swipe start; OnDrag measures the whole swipe from these
	/// values.
	/// </summary>
	float startZ;
	float fingerStartY;
    public void OnDragStart(HedgehogTeam.EasyTouch.Gesture gesture)
    {
		m_cancelEasyTouchEvent = false;

		if( m_moveToCallback != null )
			return;

        startZ = m_targetZ;
        fingerStartY = gesture.position.y;
    }

	/// <summary>
	/// Maps the finger's vertical travel to a new target Z. The pixel delta is scaled to the app's
	/// logical height and then by 0.4. A 100-pixel move on a 1920-pixel screen with a logical
	/// height of 1280 moves 100 × 1280 / 1920 × 0.4 ≈ 26.7 units, and upward swipes lower Z. The
	/// result is clamped to the area bounds.
	/// </summary>
	public void OnDrag(HedgehogTeam.EasyTouch.Gesture gesture)
    {
		if (m_cancelEasyTouchEvent) {
			return;
		}

		if( m_moveToCallback != null )
			return;

		if (CameraEffectManager.Singleton.Blured || m_moveToType != MoveFlow.None)
			return;

        float deltaY = gesture.position.y - fingerStartY;
        deltaY = deltaY * (float)BaseApplication.BaseSingleton.Height / Screen.height;
		deltaY *= 0.4f;
        float z = startZ - deltaY;
        if (z > m_endPos)
        {
            z = m_endPos;
        }
        if (z < m_startPos)
        {
            z = m_startPos;
        }
		// Reaching a bound starts the area-change countdown once, and moving away from both bounds
		// hides the prompt. The check uses the target from before this drag's value is applied.
		if (m_targetZ == m_startPos || m_targetZ == m_endPos)
        {
			if (m_dragEndTime == 0.0f)
			{
				m_dragEndTime = RealTime.time;
			}
		}
		else if (m_dragEndTime > 0.0f)
		{
			UIWindowManager.Singleton.GetUIWindow<UIChangeMapProgress> ().HideWindow ();
		}
		m_targetZ = z;
    }

    /// <summary>
    /// Only the Z of pos is used, clamped to the area bounds. With bLerp, Update eases toward it;
    /// otherwise the camera jumps there.
    /// </summary>
    public void CameraMoveTo(Vector3 pos, bool bLerp)
	{
        float z = pos.z;

        if (z > m_endPos)
        {
            z = m_endPos;
        }
        if (z < m_startPos)
        {
            z = m_startPos;
        }
        m_targetZ = z;
        if (!bLerp)
        {
            cameraTarget.LocalPositionZ(m_targetZ);
        }
	}

	/// <summary>
	/// True when four conditions hold: the shown area holds the newest stage, the last finished
	/// stage is a blocker, finished equals newest, and that stage is not the game's last stage.
	/// </summary>
	public bool IsHeadStopInBlocker()
	{
		int index = GetMapAreaIndex (LocalUser.Current.StageAvailableCount);
		if (index != m_curMapIndex) {
			return false;
		}
		bool bisBlocker = false;
		for (int blockerIdx = 0; blockerIdx < CapsConfig.Blockers.Count; blockerIdx++) {
			if (LocalUser.Current.FinishedStageCount == CapsConfig.Blockers [blockerIdx].Stage) {
				bisBlocker = true;
				break;	
			}
		}
		return bisBlocker && LocalUser.Current.FinishedStageCount == LocalUser.Current.StageAvailableCount && !(LocalUser.Current.FinishedStageCount == CapsConfig.TotalStageCount);
	}

	/// <summary>
	/// True if any configured blocker sits at the given stage.
	/// </summary>
	public static bool IsBlockerLevel(int buttonStageNum)
	{
		return CapsConfig.Blockers.FindIndex (p => p.Stage == buttonStageNum) > -1;			
	}

    /// <summary>
    /// Shows up to 9 heads of friends whose newest stage is stage, reusing or creating one group
    /// object per stage; it requires a login and a non-empty friend list. The player's own newest
    /// stage never gets a group, and groups for stages without friends are hidden.
    /// </summary>
    public void RefreshFriendHeads(int stage)
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            return;
        }
        if (CloudLoginManager.Instance.CurrentUser.Friends.Count == 0)
        {
            return;
        }

        if (stage == LocalUser.Current.StageAvailableCount)
        {
            if (m_SocialHeadsMap.ContainsKey(stage))
            {
                m_SocialHeadsMap[stage].gameObject.SetActive(false);
            }
			return;
        }
        var friendList = CloudLoginManager.Instance.CurrentUser.Friends.Where(p => p.AvailabeStage == stage).ToList();
        if (friendList.Count == 0)
        {
            if (m_SocialHeadsMap.ContainsKey(stage))
            {
                m_SocialHeadsMap[stage].gameObject.SetActive(false);
            }
            return;
        }

        var pos = m_mapStages[GetIndexFromStageNum(stage)].position;

		Transform stageObj;
		if (m_SocialHeadsMap.ContainsKey (stage)) {
			stageObj = m_SocialHeadsMap [stage];
		} else {
			stageObj = UIToolkits.Instantiate(m_socialHeadItem.gameObject).transform;
			stageObj.gameObject.SetActive (true);
			stageObj.parent = m_curMapAreaObj.transform;
			m_SocialHeadsMap.Add (stage, stageObj);
		}
		
		#region new method.
        stageObj.gameObject.SetActive(true);
        stageObj.position = pos;
        stageObj.localPosition = new Vector3(stageObj.localPosition.x + HeadXOffset, stageObj.localPosition.y + HeadYOffset, stageObj.localPosition.z  + HeadZOffset);
        // Head i is shifted 0.3 × i from its template position, so the ninth head (i = 8) moves
        // 2.4 units along X.
        var _max = friendList.Count <= 9 ? friendList.Count : 9;
        for (int i = 0; i < 9; ++i)
        {
            var socialHeads = UIToolkits.FindComponent<Transform>(stageObj, "SocialHead"+ i);
            if (i < _max)
            {
                var friendData = friendList[i];
                socialHeads.LocalPositionX(UIToolkits.FindComponent<Transform>(m_socialHeadItem, "SocialHead" + i).localPosition.x + i * 0.3f);
                TransformDataManager.Instance.SetTransData(socialHeads, friendData);

                socialHeads.gameObject.SetActive(true);
                var meshObj = UIToolkits.FindComponent<Transform>(socialHeads, "SocialHead3d");
                var loadingObj = UIToolkits.FindComponent<Transform>(socialHeads, "HeadLoading");
                var headMeshAtlas = UIToolkits.FindComponent<MeshAtlas>(socialHeads, "CloudHead");

                var netImg = meshObj.GetComponent<Renderer>();
                // The area index is captured so that a picture finishing its download after an
                // area change is not applied.
                int _indexOfMap = CurrentMapIndex;
                if (!string.IsNullOrEmpty(friendData.HeadUrl) && friendData.HeadUrl.Contains("http"))
                {
                    meshObj.gameObject.SetActive(true);
                    loadingObj.gameObject.SetActive(true);
                    CloudLoginManager.Instance.DownLoadHead(friendData.HeadUrl, (Texture2D img) =>
                    {
                        if (_indexOfMap == CurrentMapIndex)
                        {
                            loadingObj.gameObject.SetActive(false);
                            netImg.material.mainTexture = img;
						}
                    });
                }
                else
                {
                    // Without a web address, HeadUrl is used as a built-in head number, and Head1
                    // is the default.
                    if(headMeshAtlas != null)
                    {
                        headMeshAtlas.gameObject.SetActive(true);
                        if (!string.IsNullOrEmpty(friendData.HeadUrl))
                        {
                            headMeshAtlas.spriteName = "Head" + friendData.HeadUrl;
                        }
                        else
                        {
                            headMeshAtlas.spriteName = "Head" + 1;
                        }
                    }
                    loadingObj.gameObject.SetActive(false);
                    netImg.material.mainTexture = null;
                }
            }
            else
            {
                socialHeads.gameObject.SetActive(false);
            }
        }
		#endregion
    }


	#region BoxAndKey

	/// <summary>
	/// Hook to highlight a newly reached stage; the base does nothing.
	/// </summary>
	public virtual void ShowStageEffect( int num ){}

	/// <summary>
	/// Plays or stops the help particle system; Play(true) also plays child systems.
	/// </summary>
	protected virtual void PlayLevelHelpParticle(bool b)
	{
		if (b)
		{
			m_helpParticle.GetComponent<ParticleSystem>().Play(true);
		}
		else
		{
			m_helpParticle.GetComponent<ParticleSystem>().Stop();
		}
	}

	#region StageMove

	/// <summary>
	/// Records the current system time, which starts the head interpolation in Update.
	/// </summary>
	public void SetNewStageMoveStart()
	{
		m_newStageMoveStartTime = Timer.GetSysTimeSinceStartUp();		
	}

	/// <summary>
	/// Places the chasing box or key icon for stageNum, reusing an existing child of the area or
	/// cloning the prefab. A stage past this area's end puts the icon on Blocker2. The icon stays
	/// hidden while its create animation is flagged as pending.
	/// </summary>
	public void ShowChasingIcon(int stageNum, Transform stageTrans)
	{
		if (ChasingManager.Instance.CheckIsBoxStage(stageNum)) {
			var box = UIToolkits.FindComponent<Transform> (m_curMapAreaObj.transform, "ChasingBox");
			if (box != null) {
				m_chasingBox = box.gameObject;
			} else {
				m_chasingBox = UIToolkits.Instantiate (m_chasingBoxPrefab);
				m_chasingBox.transform.parent = m_curMapAreaObj.transform;
				m_chasingBox.name = "ChasingBox";
			}
			if (stageNum > CapsConfig.MapAreaEndStageArray [CurrentMapIndex]) {
				var blockerTrans = UIToolkits.FindComponent<Transform> (m_curMapAreaObj.transform, "Blocker2");
				m_chasingBox.transform.position = blockerTrans.position;
			} else {
				m_chasingBox.transform.position = stageTrans.transform.position;
			}
            if (ChasingManager.Instance.showBoxCreate)
            {
                m_chasingBox.gameObject.SetActive(false);
            }
            else
            {
                m_chasingBox.gameObject.SetActive(true);
            }
		} else if(ChasingManager.Instance.CheckIsKeyStage(stageNum)) {
			var key = UIToolkits.FindComponent<Transform> (m_curMapAreaObj.transform, "ChasingKey");
			if (key != null) {
				m_chasingKey = key.gameObject;
			} else {
				m_chasingKey = UIToolkits.Instantiate (m_chasingKeyPrefab);
				m_chasingKey.transform.parent = m_curMapAreaObj.transform;
				m_chasingKey.name = "ChasingKey";
			}
			if (stageNum > CapsConfig.MapAreaEndStageArray [CurrentMapIndex]) {
				var blockerTrans = UIToolkits.FindComponent<Transform> (m_curMapAreaObj.transform, "Blocker2");
				m_chasingKey.transform.position = blockerTrans.position;
			} else {
				m_chasingKey.transform.position = stageTrans.transform.position;
			}
            if (ChasingManager.Instance.showKeyCreate)
            {
                m_chasingKey.gameObject.SetActive(false);
            }
            else
            {
                m_chasingKey.gameObject.SetActive(true);
            }
        }
    }

	/// <summary>
	/// While chasing is active, shows the box and the key when they are due, and destroys any icon
	/// that should no longer show.
	/// </summary>
	public void RefreshChasingIcon()
	{
		if (ChasingManager.Instance.IsActive) {
			if (ChasingManager.Instance.ShouldShowBox ()) {
				int index = GetIndexFromStageNum (ChasingManager.Instance.GetBoxStageId ());
				Transform stageTrans = m_mapStages [index];
				ShowChasingIcon (ChasingManager.Instance.GetBoxStageId (), stageTrans);
			} else if (m_chasingBox != null) {
				UnityEngine.Object.DestroyImmediate (m_chasingBox);
				m_chasingBox = null;
			}
			if (ChasingManager.Instance.ShouldShowKey ()) {
				int index = GetIndexFromStageNum (ChasingManager.Instance.GetKeyStageId ());
				Transform stageTrans = m_mapStages [index];
				ShowChasingIcon (ChasingManager.Instance.GetKeyStageId (), stageTrans);
			} else if (m_chasingKey != null) {
				UnityEngine.Object.DestroyImmediate (m_chasingKey);
				m_chasingKey = null;
			}
		}
	}

	/// <summary>
	/// Scrolls to the box stage, clamped to this area's last stage, and then reveals the box with
	/// its scale tween. 0.3 s after the tween ends, it opens the newest stage unless a map popup is
	/// queued.
	/// </summary>
	public void PlayChasingBox()
	{
		int stageId = ChasingManager.Instance.GetBoxStageId();
		if (stageId > CapsConfig.MapAreaEndStageArray [CurrentMapIndex]) {
			stageId = CapsConfig.MapAreaEndStageArray [CurrentMapIndex];
		}
		this.MoveToStage (stageId, delegate {
			if (m_chasingBox != null) {
				m_chasingBox.SetActive (true);
				TweenScale ts = m_chasingBox.GetComponentInChildren<TweenScale> ();
				ts.onFinished.Clear();
				ts.AddOnFinished (()=> 
				{
					Timer.AddDelayFunc(0.3f, ()=>
						{ 
							if (MapPopManager.HasMapPopWindow () == false) {
								this.OnStageClicked (LocalUser.Current.StageAvailableCount);
							}
						}
					);
				});
				ts.PlayForward ();
			}
		});
	}

	/// <summary>
	/// Runs the same sequence as PlayChasingBox for the key icon.
	/// </summary>
	public void PlayChasingKey()
	{
		int stageId = ChasingManager.Instance.GetKeyStageId ();
		if (stageId > CapsConfig.MapAreaEndStageArray [CurrentMapIndex]) {
			stageId = CapsConfig.MapAreaEndStageArray [CurrentMapIndex];
		}
		this.MoveToStage (stageId, delegate {
			if (m_chasingKey != null) {
				m_chasingKey.SetActive (true);
				TweenScale ts = m_chasingKey.GetComponentInChildren<TweenScale>();
				ts.onFinished.Clear();
				ts.AddOnFinished (()=> {
					Timer.AddDelayFunc(0.3f, ()=> {
						if( MapPopManager.HasMapPopWindow() == false ) {
							this.OnStageClicked(LocalUser.Current.StageAvailableCount);
						}
					});
				});
				ts.PlayForward ();
			}
		});
	}
	#endregion

	#endregion
}
