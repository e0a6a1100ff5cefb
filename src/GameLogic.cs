/*
 * Holds the shared state of the match logic: UI window handles, board and effect objects, per-cell
 * score and per-column lock arrays, counters of cleared block kinds, combo and timing marks, and
 * the single-instance constructor. None of these fields carry logic of their own; other parts of
 * the partial class read and write them. Each new instance therefore starts from the initial
 * values declared here: zeros, empty collections, freshly allocated arrays and one random
 * generator. Only one instance may ever be built, and the constructor enforces that.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class GameLogic
{

    public GameTransporter m_gameTransporter;

    public List<Position> m_treasureBoxsPos;
    public List<Position> m_roundDoorPos;
    public bool bHaveFtue;

    private UIWindow m_bloomingTimeUI;
    private UIWindow m_showTimeUI;
    private UIStageTarget m_stageTargetUI;
    public UIGameHead m_gameHeadUI;

    private UIWindow m_hurryTimeUI;

    private UIWindow m_quickEndUI;

    //挑战副本界面
    private UIGameChallengeHead m_gameChallengeHeadUI;
    private UIButton m_loadAutoSaveBtn;
    //游戏逻辑方面
    public GameBlockArea m_blockArea;
    public AIBlockArea m_aiBlockArea;

    private int m_saveHelpBlocksCount;
    /// <summary>
    /// Fixed capacity of 20 entries; the separate count field is the only thing that records how
    /// many are in use, so writers must keep that count at or below 20.
    /// </summary>
    private Position[] m_saveHelpBlocks = new Position[20];

    private bool m_gettingExtraScore;

    // 方块矩阵坐标范围及尺寸
    public static int BlockXStart, BlockXEnd;
    /// <summary>
    /// Static, so one set of bounds and sizes is shared by every instance; each reads 0 until
    /// something assigns it.
    /// </summary>
    public static int BlockYStart, BlockYEnd;
    public static int BlockAreaWidth, BlockAreaHeight;
    /// <summary>
    /// Four zero-initialized slots; an index outside 0 to 3 throws IndexOutOfRangeException.
    /// </summary>
    public int[] AICollectCount = new int[4];

    // 改变主状态的地方
    // 两个地方：1.玩家换位置；2.消除后变成清理状态，清理完变成填补状态；
    // 两个地方会变成等待换位置状态；
    // MoveBlock + readyToStartTime = 0
    // 开局状态需要等待READY_TO_START_TIME
    private int m_progress = 0;

    // 记住返回游戏后的状态
    private TGameFlow m_gameFlow;
    private float m_curGameFlowStartTime = 0f;
    private float m_curStateStartTime;
    private float m_lastPlayDropSoundTime = 0f;
    private float m_lastPlayDropNutSoundTime = 0f;
    private float m_lastEndingActTime = 0f;

    public int m_extraStepAdded = 0;

    private float m_lastEatEndSpecialTime = 0f;

    public TSpecialEffect m_curSpecialEffect;
    private Position m_curSpecialEffectPos;
    private int m_effectStep;
    private float m_effectStateDuration = 0;

    public TBlockColor m_colorToBomb;
    private float m_colorToBombLastTime = 0f;
    private TSpecialBlock m_endStepRewordEffect;

    //COMBO声音逻辑
    private int m_comboCount = 0;
    private int m_comboSoundCount = 0;
    private float m_comboSoundPlayTime = 0f;

    /// <summary>
    /// Field initializers like this run before the constructor body, so this array and the score
    /// and lock arrays below are allocated with BlockCountX by BlockCountY cells even on a
    /// construction that then throws.
    /// </summary>
    public GridSprites[,] m_gridBackImage = new GridSprites[BlockCountX, BlockCountY];

    private Position m_touchMoveSelectPos = new Position();
    private Position m_clickMoveSelectPos = new Position();

    // 两次点击块时两个块的位置,[0]为第一次点击
    private Position[] m_selectedPos = new Position[2];

    public int[,] m_scoreToShow = new int[BlockCountX, BlockCountY];

    /// <summary>
    /// One entry per x index, sized by BlockCountX alone, so it has no y dimension.
    /// </summary>
    public int[] m_swapLock = new int[BlockCountX];

    // 统计擦除了每种类型的方块数
    public int m_eatIceCount = 0;
    public int m_eatCreameCount = 0;
    public int m_eatCageCount = 0;
    public int m_eatBootleCount = 0;
    public int m_eatOneStepTimeBomb = 0;
    public int m_eatColorBombCount = 0;

    private int m_useHammerCount = 0;

    public int GetFreeItemCount = 0;

    //这次美术配置中的两种特效，这两种道具都应该换回去
    private bool m_changeBack = false;

    //通过游戏开始时的时间来完成游戏时间的判定，防止游戏时间快速
    private long m_gameStartTime;
    private float m_gameStartTimeReal;

    // 步数时间奖励的逻辑
    private long m_lastStepRewardTime = 0;
    private int m_stepRewardCount = 0;

    public Timer timerMoveBlock = new Timer();

    //一直显示的块
    public Queue<UISprite> m_freeShadowSpriteList = new Queue<UISprite>();
    /// <summary>
    /// A stack, so the most recently pushed stage snapshot is the first one popped back.
    /// </summary>
    private Stack<StageData> m_autoSave = new Stack<StageData>();

    // 达到过关目标后用掉的步数
    public int m_stepCountWhenReachTarget;

    public bool m_bNeedCheckEatAllLineAgain = false;

    private int m_bReadyToStart = 0;
    private float m_readyToStartTime;
    private bool m_bAvailable = false;  //是否可用
    private bool m_bHurryAnimPlayed = false;

    private bool m_bNeedCheckEatLine = false;

    /// <summary>
    /// A HashSet, so adding the same entry twice keeps one copy, and iteration order is not
    /// insertion order.
    /// </summary>
    private HashSet<ShowingGridFlash> m_showingGridFlashLish = new HashSet<ShowingGridFlash>();

    private TGameFailReason m_failReason;

    private HashSet<ShowingNumberEffect> m_freeNumberList = new HashSet<ShowingNumberEffect>();
    /// <summary>
    /// A ShowingNumberEffect can sit in the free set, in this showing set, or in both at once; only
    /// the code that moves entries keeps them apart.
    /// </summary>
    private HashSet<ShowingNumberEffect> m_showingNumberEffectList = new HashSet<ShowingNumberEffect>();

    public float m_lastHelpTime = 0f;

    //机器人操作的结果吗
    public int AIResultCode;

    /// <summary>
    /// Starts at Int32.MinValue rather than 0, so a test against 0 cannot tell whether a value has
    /// been stored yet.
    /// </summary>
    private int m_reservedCode = Int32.MinValue;

    //ftue
    public bool FtueLock = false;
    private GameObject m_gameArea;

    public GameObject m_capsPool;

    private GameObject m_chocMachine;

    private Position touchBeginPos;
    private Position touchBeginGrid;

    public GameObject m_gridInstance;
    private GameObject m_floor;

    private GameObject m_emptyFloor;

    private GameObject m_numInstance;
    //显示那些一直显示的块
    private GameObject m_shadowSpriteInstance;
    public UIPanel m_ftuePanel;

    private GameObject m_rope;

    private GameObject m_flower;

    private GameObject m_jetbottle;

    private GameObject[] m_angle4DirInstances = new GameObject[16];
    private List<GameObject> m_gridAngles = new List<GameObject>();
    //是否需要停止FTUE的逻辑
    public bool m_bStopFTUE = false;

    private bool m_bFailedFTUE;
    private Position m_firstSelectedExchangePos;
    private List<TBlockColor> m_dropAmplification = new List<TBlockColor>();

    private GameObject m_firstSelectedExchangeEffect;
    private TweenScale m_exchangeEffect0Scale;
    private TweenAlpha m_exchangeEffect0Alpha;
    private TweenScale m_exchangeEffect1Scale;
    private TweenAlpha m_exchangeEffect1Alpha;
    private Transform m_selectFrame;
    /// <summary>
    /// Seeded from the system clock by the default System.Random constructor, and separate from
    /// UnityEngine.Random, so drawing from it does not advance Unity's sequence.
    /// </summary>
    public System.Random m_uirandom = new System.Random();
    private Transform m_exchangeItemHand;
    private Transform m_exchangingBlock;
    private float m_exchangeMoveTime;
    public List<TBlockColor> m_canUseColorList = new List<TBlockColor>();
    private bool m_isUsingExchangeItem = false;
    private List<PreGameItems> m_pregameItemHintBlocks = new List<PreGameItems>();
    public float m_lastFlashBlockTime = 0f;
    private float m_flashBlockStartTime = 0f;
    private Position m_flashBlockStartPos;
    private float m_flashInterval;
    
    private List<Position> posContainer = new List<Position>();
    private Dictionary<Position, TSpecialBlock> posVirus = new Dictionary<Position, TSpecialBlock>();
    private Transform m_gridPanel = null;
    private Transform m_gameZonePanel = null;

    public bool IsAddStepByItem = false;

    public int m_use5Steps;

    private string track_Reg = "Track_Registation";

    private float m_keepPingPongIceTipStartTime;
    private float m_diffAmplification;

    public int m_passStageLeftStep;

    public bool m_hasPlayGameEndTween = false;

    private bool m_quickEnd = false;
    private int m_saveQuickEndScore = 0;
    private int m_restoreCount = 0;
    private Vector2 m_restorePos;
    private GameObject m_restoreObj = null;
    private bool m_resortSuccess = false;

    private int m_addStepScoreByAnim = 0;

    /// <summary>
    /// Stores this in Singleton before calling InitSingleton, so anything InitSingleton does
    /// through Singleton already sees this instance. A second construction throws a bare Exception
    /// with no message, and the first instance stays in Singleton.
    /// </summary>
    public GameLogic()
    {
        if (Singleton == null)
        {
            Singleton = this;
            InitSingleton();
        }
        else
        {
            throw new System.Exception();
        }
    }
}
