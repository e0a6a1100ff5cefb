/*
 * Shows a vertical score ladder. InitRank builds one cloned row per ranked player, and adds the
 * local user at the bottom with score 0 when unranked. InitRuler lays tick marks across the score
 * range. RefreshItemOffset places every row and tick at score × SCORE_HEIGHT, shifted so the local
 * user's row sits at y 0; rows above that user stay in the rank panel and rows below move to the
 * bottom panel. OnChangeProgress adds to the local user's score, moves that entry up past any
 * score it equals or beats, and redraws. Init needs the panels and crown template that OnCreate
 * looks up.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIGameHeadRank : UIWindow 
{
    Transform m_rankCrown;
    
    /// <summary>
    /// Score entries in rank order, with index 0 as first place; m_rankItems holds the cloned row
    /// for each entry at the same index.
    /// </summary>
    CloudChallenge[] m_rankDatas;
    
    UIPanel m_rankPanel;
    UIPanel m_rankBottomPanel;
    List<Transform> m_rankItems = new List<Transform>();
    List<Ruler> m_rulers = new List<Ruler>();
    /// <summary>
    /// Zero-based index of the local user's entry in m_rankDatas; all rows are positioned relative
    /// to it.
    /// </summary>
    int m_myRankIndex;
    int m_maxScore;
    int m_minScore;
    /// <summary>
    /// Height per score point: a score of 10000 sits 30 units above a score of 0.
    /// </summary>
    readonly float SCORE_HEIGHT = 0.003f;
    /// <summary>
    /// Score spacing between ruler ticks; multiples of SCORE_RULER × BIG_RULER (100000) get the big
    /// tick.
    /// </summary>
    readonly float SCORE_RULER = 5000f;
    readonly int BIG_RULER = 20;
    readonly float MY_RANK_SCALE = 1.2f;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override void OnCreate()
    {
        m_rankCrown = this.GetChildComponent<Transform>("RankCrown");
        m_rankPanel = this.GetChildComponent<UIPanel>("RankPanel");
        m_rankBottomPanel = this.GetChildComponent<UIPanel>("RankBottomPanel");
    }

    /// <summary>
    /// InitRank must run first because InitRuler reads the min and max scores it computes. The
    /// crown template then shows first place's data, or is hidden when the rank list is empty.
    /// </summary>
    public void Init()
    {
        InitRank();
        InitRuler();

        var list = RankManager.Singleton.GetRankList();
        if (list.Count > 0)
        {
            RefreshItem(m_rankCrown, true, 0);
        }
        else
        {
            m_rankCrown.gameObject.SetActive(false);
        }
        RefreshItemOffset();
        InitItemDepth();
    }

    /// <summary>
    /// Destroys only the cloned rows and ticks; the crown template is kept, so Init can run again.
    /// </summary>
    public void Release()
    {
        for (int i = 0; i < m_rankItems.Count; ++i)
        {
            GameObject.DestroyObject(m_rankItems[i].gameObject);
        }
        for (int i = 0; i < m_rulers.Count; ++i)
        {
            GameObject.DestroyObject(m_rulers[i].trans.gameObject);
        }
        m_rankItems.Clear();
        m_rulers.Clear();
        m_rankDatas = null;
    }

    public void InitRank()
    {
        m_rankItems.Clear();
        var list = RankManager.Singleton.GetRankList();

        // MyRank is one-based, and 0 means the local user is not in the list.
        m_myRankIndex = RankManager.Singleton.MyRank - 1;
        if (RankManager.Singleton.MyRank == 0)
        {
            // An unranked local user gets an extra last entry with score 0, so their row always
            // exists; with 5 listed players it goes at index 5.
            m_rankDatas = new CloudChallenge[list.Count + 1];
            CloudChallenge challenge = new CloudChallenge();
            challenge.ChallengeScore = 0;
            challenge.HeadUrl = LocalUser.Current.LocalHead;
            challenge.ChallengeName = LocalUser.Current.GetDisplayName();
            m_rankDatas[list.Count] = challenge;
            m_myRankIndex = list.Count;
        }
        else
        {
            m_rankDatas = new CloudChallenge[list.Count];
        }

        for (int i = 0; i < list.Count; ++i)
        {
            CloudChallenge cc = new CloudChallenge();
            // Keeps only the remainder of the score modulo 10000000.
            cc.ChallengeScore = list[i].ChallengeScore % 10000000;
            cc.ChallengeName = list[i].ChallengeName;
            cc.HeadUrl = list[i].HeadUrl;
            m_rankDatas[i] = cc;
        }
        
        for (int i = 0; i < m_rankDatas.Length; ++i)
        {
            // Each row is a clone of the crown template, so it has the RankNum, ScoreNum, Crown,
            // SocialHead and MyRankBg children that RefreshItem looks up.
            Transform t = Object.Instantiate(m_rankCrown.gameObject).transform;
            t.parent = m_rankPanel.transform;
            t.localScale = Vector3.one;
            t.localPosition = Vector3.zero;

            m_rankItems.Add(t);
        }

        for (int i = 0; i < m_rankDatas.Length; ++i)
        {
            RefreshItem(m_rankItems[i], false, i);
        }

        // Start values for the scan; with at least one entry both end up as real scores.
        m_minScore = 100000000;
        m_maxScore = 0;
        for (int i = 0; i < m_rankDatas.Length; ++i)
        {
            int score = m_rankDatas[i].ChallengeScore;
            if (score < m_minScore)
            {
                m_minScore = score;
            }
            if (score > m_maxScore)
            {
                m_maxScore = score;
            }
        }
    }

    void InitRuler()
    {
        Transform rulerBig = m_rankPanel.transform.Find("Ruler/Big"); 
        Transform rulerSmall = m_rankPanel.transform.Find("Ruler/Small");
        // Converts the panel's view height into a score span; a 60-unit view gives 60 / 0.003 =
        // 20000 points.
        int viewHeight = (int)(m_rankPanel.GetViewSize().y / SCORE_HEIGHT);
        int step = (int)SCORE_RULER;
        // Pads half a view below the lowest score, snaps down to a step and goes one step lower:
        // min 12000 with that view gives 12000 - 10000 = 2000, then 0, then -5000. The end is
        // padded the same way above the top score, plus 200000 more.
        int startScore = m_minScore - viewHeight / 2;
        startScore = startScore / step * step - step;
        int endScore = m_maxScore + viewHeight / 2;
        endScore = endScore / step * step + step + 200000;
        for (int score = startScore; score <= endScore; score += (int)SCORE_RULER)
        {
            GameObject go;
            // Big or small tick by score; each clone goes beside the templates and gets its height
            // later in RefreshItemOffset.
            if (score % ((int)SCORE_RULER * BIG_RULER) == 0)
            {
                go = GameObject.Instantiate(rulerBig.gameObject);
            }
            else
            {
                go = GameObject.Instantiate(rulerSmall.gameObject);
            }
            go.transform.parent = rulerBig.parent;
            go.transform.localPosition = rulerBig.transform.localPosition;
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            Ruler ru = new Ruler();
            ru.trans = go.transform;
            ru.score = score;
            m_rulers.Add(ru);
        }
    }

    /// <summary>
    /// Crown calls skip reparenting and show the crown instead of the rank number, using index 0's
    /// data. The highlight background shows only on the local user's index.
    /// </summary>
    public void RefreshItem(Transform trans, bool isCrown, int index)
    {
        if (!isCrown)
        {
            RefreshParent(trans, index);
        }
        var numRank = trans.Find("RankNum").GetComponent<NumberDrawer>();
        var numScore = trans.Find("ScoreNum").GetComponent<NumberDrawer>();
        Transform crown = trans.Find("Crown");
        SocialHeadTexture head = trans.Find("SocialHead").GetComponent<SocialHeadTexture>();
        Transform myRankBg = trans.Find("MyRankBg");
        myRankBg.gameObject.SetActive(index == m_myRankIndex);
        numRank.gameObject.SetActive(!isCrown);
        crown.gameObject.SetActive(isCrown);

        numRank.SetNumberRapid(index + 1);
        numScore.SetNumberRapid(m_rankDatas[index].ChallengeScore);
        head.TryDisplayHead(m_rankDatas[index].HeadUrl);
    }

    /// <summary>
    /// Scale is reset only when the parent actually changes, so the local user's 1.2 scale stays
    /// while the row remains in the rank panel.
    /// </summary>
    void RefreshParent(Transform trans, int index)
    {
        if (index < m_myRankIndex)
        {
            if (trans.parent != m_rankPanel.transform)
            {
                trans.parent = m_rankPanel.transform;
                trans.localScale = Vector3.one;
            }
        }
        else if (index == m_myRankIndex)
        {
            if (trans.parent != m_rankPanel.transform)
            {
                trans.parent = m_rankPanel.transform;
                trans.localScale = Vector3.one * MY_RANK_SCALE;
            }
        }
        else
        {
            if (trans.parent != m_rankBottomPanel.transform)
            {
                trans.parent = m_rankBottomPanel.transform;
                trans.localScale = Vector3.one;
            }
        }
    }

    void RefreshItemOffset()
    {
        float myOffset = GetOffset(m_myRankIndex);
        for (int i = 0; i < m_rankItems.Count; ++i)
        {
            float offset = GetOffset(i);
            // Subtracting the local user's offset puts their row at y 0; with my score 10000, a
            // row at 12000 sits at 6.
            m_rankItems[i].LocalPositionY(offset - myOffset);
            RefreshParent(m_rankItems[i], i);
            
            // Each row is switched off and back on after its position and parent are set.
            m_rankItems[i].gameObject.SetActive(false);
            m_rankItems[i].gameObject.SetActive(true);
        }

        for (int i = 0; i < m_rulers.Count; ++i)
        {
            // Ticks use the same shift as rows, so they stay aligned with the scores.
            float offset = m_rulers[i].score * SCORE_HEIGHT;
            m_rulers[i].trans.LocalPositionY(offset - myOffset);
        }
    }

    void InitItemDepth()
    {
        for (int i = 0; i < m_rankItems.Count; ++i)
        {
            InitItemComponentDepth(m_rankItems[i], i);
        }
    }

    /// <summary>
    /// Recurses into children first. Each sprite or texture keeps only its depth's last digit and
    /// adds index × 10, so a depth-3 sprite in row 2 becomes 23 and later rows draw over earlier
    /// ones.
    /// </summary>
    void InitItemComponentDepth(Transform trans, int index)
    {
        for (int i = 0; i < trans.childCount; ++i)
        {
            InitItemComponentDepth(trans.GetChild(i), index);
        }
        UIWidget widget = trans.GetComponent<UISprite>();
        if (widget == null)
        {
            widget = trans.GetComponent<UITexture>();
        }
        if (widget != null)
        {
            int initDepth = widget.depth % 10;
            int newDepth = index * 10 + initDepth;
            if (newDepth != initDepth)
            {
                widget.depth = newDepth;
            }
        }
    }

    float GetOffset(int index)
    {
        return m_rankDatas[index].ChallengeScore * SCORE_HEIGHT;
    }

    /// <summary>
    /// Swaps upward while the local score is at least the one above, so ties also pass. For
    /// example, with index 3 at 900 and index 2 at 1000, a change of +200 gives 1100 ≥ 1000: the
    /// entries swap, the index becomes 2, and row 3 is redrawn with the displaced entry. A negative
    /// change never moves the entry down. Afterward the local row is redrawn, the crown too when it
    /// reaches first place, and all rows are repositioned.
    /// </summary>
    public void OnChangeProgress(int change)
    {
        m_rankDatas[m_myRankIndex].ChallengeScore += change;

        while (m_myRankIndex > 0 && m_rankDatas[m_myRankIndex].ChallengeScore >= m_rankDatas[m_myRankIndex - 1].ChallengeScore)
        {
            var t = m_rankDatas[m_myRankIndex];
            m_rankDatas[m_myRankIndex] = m_rankDatas[m_myRankIndex - 1];
            m_rankDatas[m_myRankIndex - 1] = t;

            --m_myRankIndex;
            RefreshItem(m_rankItems[m_myRankIndex + 1], false, m_myRankIndex + 1);
        }
        RefreshItem(m_rankItems[m_myRankIndex], false, m_myRankIndex);

        if (m_myRankIndex == 0)
        {
            RefreshItem(m_rankCrown, true, 0);
        }

        RefreshItemOffset();
    }

    struct Ruler
    {
        public Transform trans;
        public float score;
    }
}
