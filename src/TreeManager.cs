/*
 * Singleton holder for tree-upgrade data: function descriptors, reward tables and per-id state or
 * timing maps, exposed through read-only properties. Construction registers the instance and calls
 * OnCreate, and ReLoad replaces it with a new one. All the collections are built by field
 * initializers, so a new instance starts with empty lists and maps.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class TreeManager
{
    public const int STATE_MAX = 30;

    /// <summary>
    /// One upgrade effect: its kind, integer parameters read according to that kind, and any
    /// rewards attached to it.
    /// </summary>
    public struct TreeFunction
    {
        public TreeFunctionType type;
        public int[] param;
        public GameRewards rewards;
    }

    public enum TreeFunctionType
    {
        TimedItem = 0,
        ReduceHeartTime = 1,
        PlusHeartLimit = 2,
        PlusScore = 3,
        PlusChallengeScore = 4,
        WateringChance = 5,
        ReduceRewardTime = 6,
        TreeStage = 7,
        PlusChallengeStep = 8,
        PlusStep = 9,
        PlusColorScore = 10,
        PlusChallengePetpointReward = 11,
        GetItem = 12,
        PlusAddStep = 13,
        GenerateBombAfterBombItemUsed = 14,
        Max,
    }

    public struct SPlushChallengeStep
    {
        public int stage;
        public int step;
    }

    struct WarteringItem
    {
        public int rate;
        public GameRewards reward;
    };

    private int m_warteringItemRateTotal = 0;
    private List<TreeFunction> m_treeFunctions = new List<TreeFunction>();
    private List<int[][]> m_treeRewards = new List<int[][]>();
    private HashSet<int> m_rewardState = new HashSet<int>();
    private Dictionary<int, DateTime> m_rewardTime = new Dictionary<int, DateTime>();
    private Dictionary<int, int> m_functionState = new Dictionary<int, int>();
    private Dictionary<TreeFunctionType, int> m_functionEffect = new Dictionary<TreeFunctionType, int>();
    private int[] m_plusColorScore = new int[6];
    private List<WarteringItem> m_warteringItems = new List<WarteringItem>();
    public SPlushChallengeStep PlusChallengeStep = new SPlushChallengeStep();
    /// <summary>
    /// A second construction throws, so ReLoad must clear Singleton before it creates a new
    /// instance.
    /// </summary>
    public TreeManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
            OnCreate();
        }
        else
            throw new System.Exception();
    }

    /// <summary>
    /// Reloads the data.
    /// </summary>
    public static void ReLoad()
    {
        // Clearing first lets the constructor's check pass; the new object then reassigns
        // Singleton.
        Singleton = null;
        new TreeManager();
    }

    void OnCreate()
    {

    }

    #region 属性

    public static TreeManager Singleton
    {
        get;
        private set;
    }

    public List<int[][]> TreeRewards
    {
        get { return m_treeRewards; }
        // The setter discards its value, so callers change the returned list in place rather than
        // assigning a new one.
        private set
        {
        }
    }

    public List<TreeFunction> TreeFunctions
    {
        get { return m_treeFunctions; }
        private set
        {
        }
    }

    public bool IsGenerateBombAfterBombItemUsed
    {
        get;
        private set;
    }
    #endregion

    public int FreeWateringCount
    {
        get;
        private set;
    }
}
