using HedgehogTeam.EasyTouch;
using UnityEngine;

// GameLogic's setup: the singleton and the scene objects it works with (StartObjects/GameArea), starting a stage,
// and the touch handlers through which the player swaps two blocks (drag one onto a neighbour, or tap both).
public partial class GameLogic
{
    private const long l = (long)GridFlag.FishBirth;

    public static GameLogic Singleton { get; private set; }

    private void InitSingleton()
    {
        m_gameArea = GameState.Instance.GameArea;
        Transform area = m_gameArea.transform;
        m_gameZonePanel = area.Find("GameZonePanel");
        m_floor = m_gameZonePanel.Find("Floor").gameObject;
        for (int i = 0; i < m_angle4DirInstances.Length; i++)
        {
            m_angle4DirInstances[i] = m_gameZonePanel.Find("Angle" + i).gameObject;
        }
        m_gridPanel = area.Find("GridPanel");
        m_gridInstance = m_gridPanel.Find("GridInstance").gameObject;
        m_emptyFloor = m_gridPanel.Find("EmptyFloor").gameObject;
        m_rope = m_gridPanel.Find("Rope").gameObject;
        m_flower = m_gridPanel.Find("Flower").gameObject;
        m_jetbottle = m_gridPanel.Find("JetBottle").gameObject;
        m_capsPool = area.Find("CapsPool").gameObject;
        Transform caps = m_capsPool.transform;
        m_selectFrame = caps.Find("SelectFrame");
        m_exchangeEffect0Scale = caps.Find("ExchangeEffect0").GetComponent<TweenScale>();
        m_exchangeEffect0Alpha = caps.Find("ExchangeEffect0").GetComponent<TweenAlpha>();
        m_exchangeEffect1Scale = caps.Find("ExchangeEffect1").GetComponent<TweenScale>();
        m_exchangeEffect1Alpha = caps.Find("ExchangeEffect1").GetComponent<TweenAlpha>();
        m_exchangeItemHand = caps.Find("ExchangeItemHand");
        m_shadowSpriteInstance = caps.Find("ShadowSprite").gameObject;
        m_numInstance = area.Find("NumPanel/Number").gameObject;
        m_ftuePanel = area.Find("FtuePanel").GetComponent<UIPanel>();
        m_restoreObj = area.Find("Restore").gameObject;

        m_blockArea = new GameBlockArea();
        m_aiBlockArea = new AIBlockArea();
        m_gameTransporter = new GameTransporter(m_gridBackImage, m_gridInstance);

        m_gameHeadUI = UIWindowManager.Singleton.GetUIWindow<UIGameHead>();
        m_stageTargetUI = UIWindowManager.Singleton.GetUIWindow<UIStageTarget>();
        m_bloomingTimeUI = UIWindowManager.Singleton.CreateWindow<UIWindow>("UIBloomingTime", UIWindowManager.Anchor.Center, true, true);
        m_showTimeUI = UIWindowManager.Singleton.CreateWindow<UIWindow>("UIShowTime", UIWindowManager.Anchor.Center, true, true);
        m_hurryTimeUI = UIWindowManager.Singleton.CreateWindow<UIWindow>("UIHurryTime", UIWindowManager.Anchor.Center, true, true);
        m_quickEndUI = UIWindowManager.Singleton.CreateWindow<UIWindow>("UIQuickEnd", UIWindowManager.Anchor.Center, true, true);
        m_quickEndUI.AddChildComponentMouseClick("QuickEndBtn", QuickEnd);
    }

    // Sets up the stage GlobalVars.CurStageData on the board (seed -1: the stage's own seed) and takes touches.
    public void Init(int seed)
    {
        PlayingStageData.CopyStageData(GlobalVars.CurStageData, false);
        CalcRuntimeGameArea();
        BlockAreaWidth = BlockXEnd - BlockXStart + 1;
        BlockAreaHeight = BlockYEnd - BlockYStart + 1;
        for (int x = 0; x < BlockCountX; x++)
        {
            for (int y = 0; y < BlockCountY; y++)
            {
                if (PlayingStageData.GridData[x, y] != 0 && m_gridBackImage[x, y] == null)
                {
                    m_gridBackImage[x, y] = new GridSprites();
                }
            }
        }
        bHaveFtue = CheckNeedFTUE() && FtueManager.Instance != null && FtueManager.Instance.StageHasFtueData(GlobalVars.CurStageNum, FtueType.Game);
        timerMoveBlock.Stop();
        m_bReadyToStart = 0;
        m_failReason = TGameFailReason.None;
        m_gameArea.SetActive(true);
        m_bAvailable = true;

        InitLogic(seed);

        EasyTouch.On_SimpleTap -= OnTap;
        EasyTouch.On_Swipe -= OnTouchMove;
        EasyTouch.On_TouchStart -= OnTouchBegin;
        EasyTouch.On_TouchUp -= OnTouchEnd;
        EasyTouch.On_SimpleTap += OnTap;
        EasyTouch.On_Swipe += OnTouchMove;
        EasyTouch.On_TouchStart += OnTouchBegin;
        EasyTouch.On_TouchUp += OnTouchEnd;

        PlayMusic();
    }

    public static Position GoTo(Position pos, TDirection direction)
    {
        return GoTo(pos, direction, 1);
    }

    public Position FindRandomPos()
    {
        return FindRandomPos(TBlockColor.None);
    }

    public void AddGridParticleEffect(string effectName, string audioName, Position pos)
    {
        AddGridParticleEffect(effectName, audioName, pos, 0f);
    }

    // A sprite that shows the part of a block still above the entrance of the portal it falls through.
    public UISprite GetMirrorSprite(GameBlock block)
    {
        UISprite sprite;
        if (m_freeShadowSpriteList.Count > 0)
        {
            sprite = m_freeShadowSpriteList.Dequeue();
        }
        else
        {
            GameObject go = Object.Instantiate(m_shadowSpriteInstance) as GameObject;
            go.transform.parent = m_shadowSpriteInstance.transform.parent;
            go.transform.localScale = m_shadowSpriteInstance.transform.localScale;
            sprite = go.GetComponent<UISprite>();
        }
        sprite.spriteName = block.m_blockSprite.spriteName;
        sprite.type = UIBasicSprite.Type.Filled;
        sprite.gameObject.SetActive(true);
        return sprite;
    }

    public void OnTouchBegin(Gesture ges)
    {
        m_touchMoveSelectPos.MakeItUnAvailable();
        if (ges.isOverGui || ges.fingerIndex != 0 || !IsMoveAble() || GlobalVars.UsingItem != PurchasedItem.None || GlobalVars.EditState != TEditState.Normal)
        {
            return;
        }
        Position block = GetBlockByTouch((int)ges.position.x, (int)ges.position.y);
        if (!block.IsAvailable() || m_blocks[block.x, block.y] == null)
        {
            return;
        }
        touchBeginPos = new Position((int)ges.position.x, (int)ges.position.y);
        touchBeginGrid = block;
        m_touchMoveSelectPos = block;
    }

    // A drag of more than half a block from the touched block swaps it with the neighbour in that direction.
    public void OnTouchMove(Gesture ges)
    {
        if (!m_touchMoveSelectPos.IsAvailable() || ges.fingerIndex != 0)
        {
            return;
        }
        float scale = (float)BaseApplication.BaseSingleton.Height / Screen.height;
        float dx = (ges.position.x - touchBeginPos.x) * scale;
        float dy = (ges.position.y - touchBeginPos.y) * scale;
        if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dy)) < BLOCKWIDTH / 2)
        {
            return;
        }
        TDirection dir;
        if (Mathf.Abs(dx) > Mathf.Abs(dy))
        {
            dir = dx > 0 ? TDirection.EDir_Right : TDirection.EDir_Left;
        }
        else
        {
            dir = dy > 0 ? TDirection.EDir_Up : TDirection.EDir_Down;
        }
        m_touchMoveSelectPos.MakeItUnAvailable();
        SetClickMoveSelectedPos(Position.UnAvailablePos);
        TryExchange(touchBeginGrid, GoTo(touchBeginGrid, dir));
    }

    // A touch that ends without a drag selects its block, or swaps it with the selected neighbour.
    public void OnTouchEnd(Gesture ges)
    {
        Position touched = m_touchMoveSelectPos;
        m_touchMoveSelectPos.MakeItUnAvailable();
        if (!touched.IsAvailable())
        {
            return;
        }
        Position selected = m_clickMoveSelectPos;
        SetClickMoveSelectedPos(Position.UnAvailablePos);
        if (selected.IsAvailable() && Mathf.Abs(selected.x - touched.x) + Mathf.Abs(selected.y - touched.y) == 1)
        {
            TryExchange(selected, touched);
        }
        else if (!selected.Equals(touched))
        {
            SetClickMoveSelectedPos(touched);
        }
    }

    private bool TryExchange(Position p0, Position p1)
    {
        if (!IsMoveAble() || !m_blockArea.CheckPosAvailable(p0) || !m_blockArea.CheckPosAvailable(p1))
        {
            return false;
        }
        GameBlock block0 = m_blocks[p0.x, p0.y];
        GameBlock block1 = m_blocks[p1.x, p1.y];
        if (block0 == null || block1 == null || !block0.SelectAble() || !block1.SelectAble())
        {
            return false;
        }
        if (!m_blockArea.GetSpecialCounter(block0.special).config.exchange || !m_blockArea.GetSpecialCounter(block1.special).config.exchange)
        {
            return false;
        }
        if (m_blockArea.HasRopes(p0.x, p0.y, GameUitil.GetDirFromPos(p0, p1)))
        {
            return false;
        }
        MoveSelected(p0, p1);
        return true;
    }
}
