/*
 * Runs a bottom-anchored race animation in which the local player's sprite runs right toward a
 * target x while up to five pooled competitor clones run left past it, and a rank label counts
 * down from one position to another. Callers set ranks with SetMyPos, optionally fill slots with
 * AddCompetitor, then drive the sequence with ChangeRunState. OnUpdate moves the sprites each
 * frame, derives the public static SceneMoveSpeed from the time spent in the current state, and
 * advances the state from Passing to End or from FailedRunning to Failed to End on its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPassOthers : UIWindow {
    /// <summary>
    /// Local x positions used as run targets: the player starts at OutsidePos, stops at FailedPos
    /// on failure or FinishPos on success, and Speed is the player's rightward speed in units per
    /// second.
    /// </summary>
    const float OutsidePos = -450f;
    const float IdlePos = -200f;
    const float FailedPos = -100f;
    const float FinishPos = 450f;
    const float Speed = 150f;

    /// <summary>
    /// Public and static, so it is shared across instances; it is written only by ChangeRunState,
    /// OnUpdate and the delayed End callback.
    /// </summary>
    public static float SceneMoveSpeed;

    /// <summary>
    /// Fixed pool of five competitor slots; the loops below index 0..4 directly, so the list must
    /// hold exactly five entries after OnCreate.
    /// </summary>
    List<RunningRoles> m_competitorList = new List<RunningRoles>();
    RunningRoles m_me = new RunningRoles();

    /// <summary>
    /// The x the player sprite moves toward; OnUpdate only moves it rightward, so a target left of
    /// the sprite makes it snap there.
    /// </summary>
    float m_meRunTarget;

    UILabel m_meLabel;

    RunState m_runState;

    Transform m_flagTrans;
    Transform m_cinimaTrans;
    UILabel m_flagNum;


    Transform m_runTrans;
    Transform m_failedTrans;
    int m_fromPos;
    int m_toPos;
    int m_curShowingPos;
    /// <summary>
    /// Time of the first frame a competitor fell behind the player; any value below 0.1 is treated
    /// as "no pass yet".
    /// </summary>
    float m_passingStartTime;

    float m_curStateStartTime;
    /// <summary>
    /// Guards against scheduling the delayed switch to End on every Failed frame; each state change
    /// clears it.
    /// </summary>
    bool m_endQueued;

    TweenAlpha m_alphaTweener;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    /// <summary>
    /// Stores the starting and final rank for the label and resets the pass timer, so it should be
    /// called before the Passing state begins.
    /// </summary>
    public void SetMyPos(int from, int to)
    {
        m_fromPos = from;
        m_toPos = to;
        m_curShowingPos = from;
        m_passingStartTime = 0f;
    }


    public override void OnCreate() {
        base.OnCreate();

        m_me.name = LocalUser.Current.GetDisplayName();
        m_me.trans = GetChildComponent<Transform>("Dog");
        m_runTrans = UIToolkits.FindComponent<Transform>(m_me.trans, "Run");
        m_failedTrans = UIToolkits.FindComponent<Transform>(m_me.trans, "Failed");
        m_alphaTweener = GetChildComponent<TweenAlpha>("Cover");
        m_meLabel = UIToolkits.FindComponent<UILabel>(m_me.trans, "NoLabel");
        m_meLabel.text = "No." + m_curShowingPos;
        m_flagTrans = GetChildComponent<Transform>("Flag");
        m_flagNum = UIToolkits.FindComponent<UILabel>(m_flagTrans, "StageNumLabel");
        m_cinimaTrans = GetChildComponent<Transform>("Cinima");

        // Builds the five hidden competitors by cloning the player's "Dog" object under the same
        // parent, with each rank label hidden.
        for (int i = 0; i < 5; ++i)
        {
            var role = new RunningRoles();
            role.name = "test";
            // Speed comes from the -160..-200 bounds, so competitors move toward smaller x.
            role.speed = UnityEngine.Random.Range(-160, -200);
            GameObject dog = GameObject.Instantiate(m_me.trans.gameObject);
            role.trans = dog.transform;

            UIToolkits.FindComponent<UILabel>(dog.transform, "NoLabel").gameObject.SetActive(false);
            role.trans.parent = m_me.trans.parent;
            role.trans.localPosition = m_me.trans.localPosition;
            role.trans.localScale = m_me.trans.localScale;

            // Each clone starts 0..400 units right of FinishPos, which staggers the order in which
            // they reach the player.
            float x = FinishPos + UnityEngine.Random.Range(0, 400);
            role.trans.localPosition = new Vector3(x, role.trans.localPosition.y, role.trans.localPosition.z);
            UIToolkits.FindComponent<FramedSprite>(role.trans, "Run").frameRate = 10f + UnityEngine.Random.Range(0f, 2f);
            m_competitorList.Add(role);

            role.bActive = false;
            role.trans.gameObject.SetActive(false);
        }
    }

    void LoadMyHead()
    {
        var mySocialHead = UIToolkits.FindComponent<SocialHeadTexture>(m_me.trans, "SocialHead");
        mySocialHead.gameObject.SetActive(true);
        mySocialHead.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr(null));

    }
    /// <summary>
    /// Records the state and its start time, which OnUpdate uses to ramp SceneMoveSpeed, then sets
    /// the sprites, cover fade and run target for that state.
    /// </summary>
    public void ChangeRunState(RunState state)
    {
        m_runState = state;
        m_curStateStartTime = Timer.GetSysTimeSinceStartUp();
        m_endQueued = false;
        switch(state)
        {
            // Reset state: the cover is made fully opaque, the player is placed at OutsidePos with
            // no run target left, and the scene stops.
            case RunState.Outside:
                m_runTrans.gameObject.SetActive(true);
                m_failedTrans.gameObject.SetActive(false);
                m_alphaTweener.GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
                m_me.trans.localPosition = new Vector3(OutsidePos, m_me.trans.localPosition.y, m_me.trans.localPosition.z);
                m_meRunTarget = OutsidePos;
                SceneMoveSpeed = 0f;
                break;
            case RunState.Passing:
                m_runTrans.gameObject.SetActive(true);
                m_failedTrans.gameObject.SetActive(false);
                m_alphaTweener.PlayForward();
                m_meRunTarget = FinishPos;
                m_meLabel.gameObject.SetActive(true);
                LoadMyHead();
                break;
            case RunState.End:
                m_alphaTweener.PlayReverse();
                break;
            // The failed animation is rewound here but stays hidden until the Failed state swaps
            // the run sprite for it.
            case RunState.FailedRunning:
                m_runTrans.gameObject.SetActive(true);
                m_failedTrans.gameObject.SetActive(false);
                FramedSprite sprite = m_failedTrans.GetComponent<FramedSprite>();
                sprite.ResetToBeginningPos();
                m_alphaTweener.PlayForward();
                m_meRunTarget = FailedPos;
                m_meLabel.gameObject.SetActive(false);
                var mySocialHead = UIToolkits.FindComponent<SocialHeadTexture>(m_me.trans, "SocialHead");
                mySocialHead.gameObject.SetActive(false);
                break;
            case RunState.Failed:
                m_runTrans.gameObject.SetActive(false);
                m_failedTrans.gameObject.SetActive(true);
                break;
        }        
    }

    /// <summary>
    /// Reuses the first inactive slot, re-randomizing its speed, start x and frame rate, and
    /// returns its head texture so the caller can fill it; returns null when all five slots are
    /// active.
    /// </summary>
    public SocialHeadTexture AddCompetitor(string name)
    {
        for (int i = 0; i < 5; ++i)
        {
            var role = m_competitorList[i];
            if(!role.bActive)
            {
                role.name = name;
                role.speed = UnityEngine.Random.Range(-160, -200);

                role.trans.parent = m_me.trans.parent;
                role.trans.localPosition = m_me.trans.localPosition;
                role.trans.localScale = m_me.trans.localScale;

                float x = FinishPos + UnityEngine.Random.Range(0, 400);
                role.trans.localPosition = new Vector3(x, role.trans.localPosition.y, role.trans.localPosition.z);
                UIToolkits.FindComponent<FramedSprite>(role.trans, "Run").frameRate = 10f + UnityEngine.Random.Range(0f, 2f);
                role.bActive = true;
                role.trans.gameObject.SetActive(true);
                return UIToolkits.FindComponent<SocialHeadTexture>(role.trans, "SocialHead");
            }
        }

        return null;
    }

    /// <summary>
    /// Every show restarts from the Outside state with the flag hidden; in wide mode the Cinima
    /// child is moved to y 57.
    /// </summary>
    public override void OnShow() {
        base.OnShow();

        ChangeRunState(RunState.Outside);
        m_flagTrans.gameObject.SetActive(false);

        if (BaseApplication.BaseSingleton.IsWideMode)
        {
            m_cinimaTrans.LocalPositionY(57f);
        }
    }

    /// <summary>
    /// Frees every competitor slot so the next AddCompetitor calls start from slot 0.
    /// </summary>
    public override void OnHide() {
        base.OnHide();

        for (int i = 0; i < 5; ++i)
        {
            var role = m_competitorList[i];
            role.trans.gameObject.SetActive(false);
            role.bActive = false;
        }
    }

    void ShowFlag(int stageNum)
    {
        // Only the first call after the flag was hidden sets its x to 470 and its number; later
        // calls leave an already shown flag unchanged.
        if (!m_flagTrans.gameObject.activeSelf)
        {
            m_flagTrans.gameObject.SetActive(true);
            UI_Extensions.LocalPositionX(m_flagTrans, 470f);
            m_flagNum.text = stageNum.ToString();
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Steps the player right by Speed times the frame time, then snaps to the target once
        // within 0.01. From -450 to FinishPos 450 takes 900 / 150 = 6 seconds.
        if(m_meRunTarget - m_me.trans.localPosition.x > 0.01f)
        {
            m_me.trans.localPosition = new Vector3(m_me.trans.localPosition.x + Time.deltaTime * Speed, m_me.trans.localPosition.y, m_me.trans.localPosition.z);
        }
        else
        {
            m_me.trans.localPosition = new Vector3(m_meRunTarget, m_me.trans.localPosition.y, m_me.trans.localPosition.z);
        }

        if (m_runState == RunState.Failed)
        {
            // Decays linearly from 2 to 0 over two seconds of the Failed state; once it drops
            // below 1.3, about 0.7 seconds in, the flag appears with the next progress number.
            SceneMoveSpeed = 2f - (Timer.GetSysTimeSinceStartUp() - m_curStateStartTime);
            if (SceneMoveSpeed < 1.3f)
            {
                ShowFlag(ChallengeManager.CurrChallengeProgress + 1);
            }
            if (SceneMoveSpeed < 0f)
            {
                SceneMoveSpeed = 0f;
            }
            if (!m_endQueued)
            {
                m_endQueued = true;
                // The two-second delay matches the decay, so the scene halts and the cover fades
                // back in as End begins.
                Timer.AddDelayFunc(2f, () => {
                    SceneMoveSpeed = 0f;
                    ChangeRunState(RunState.End);
                });
            }
        }

        // In End the scene slows from its current speed toward 0 over two seconds; once at 0.1 or
        // below it is no longer recomputed.
        if(m_runState == RunState.End && SceneMoveSpeed > 0.1f)
        {
            SceneMoveSpeed = 2f - (Timer.GetSysTimeSinceStartUp() - m_curStateStartTime);
            if (SceneMoveSpeed < 0f)
            {
                SceneMoveSpeed = 0f;
            }
        }

        if(m_runState == RunState.FailedRunning)
        {
            if(m_me.trans.localPosition.x > FailedPos - 0.1f)
            {
                ChangeRunState(RunState.Failed);
            }
            else
            {
                // Ramps the scene speed up at 2 per second, capped at 2 after one second, while
                // the player runs to FailedPos; from OutsidePos that run takes 350 / 150, about
                // 2.3 seconds.
                SceneMoveSpeed = (Timer.GetSysTimeSinceStartUp() - m_curStateStartTime) * 2f;
                if(SceneMoveSpeed > 2f)
                {
                    SceneMoveSpeed = 2f;
                }
            }
        }

        // Everything below runs only in the Passing state.
        if (m_runState != RunState.Passing)
        {
            return;
        }

        SceneMoveSpeed = (Timer.GetSysTimeSinceStartUp() - m_curStateStartTime) * 2f;
        if (SceneMoveSpeed > 2f)
        {
            SceneMoveSpeed = 2f;
        }

        m_meLabel.text = "No." + m_curShowingPos;
        // passedOtherCnt counts active competitors at or to the right of the player; runnersCnt
        // counts those still on screen.
        int passedOtherCnt = 0;
        int runnersCnt = 0;
        for (int i = 0; i < 5; ++i)
        {
            var competitor = m_competitorList[i];
            if(!competitor.bActive)
            {
                continue;
            }

            competitor.trans.localPosition = new Vector3(competitor.trans.localPosition.x + Time.deltaTime * competitor.speed, competitor.trans.localPosition.y, competitor.trans.localPosition.z);
            if (competitor.trans.localPosition.x < m_me.trans.localPosition.x)
            {
                if (m_passingStartTime < 0.1f)
                {
                    m_passingStartTime = Timer.GetSysTimeSinceStartUp();
                }
            }
            else
            {
                passedOtherCnt++;
            }

            // A competitor more than 100 units past OutsidePos, below x -550, returns to the pool.
            if (competitor.trans.localPosition.x < OutsidePos - 100)
            {
                competitor.bActive = false;
                competitor.trans.gameObject.SetActive(false);
            }
            else
            {
                runnersCnt++;
            }
        }

        // The x threshold reuses the Speed value, 150; the current flag shows once the player is
        // that far right and no competitor has fallen behind yet.
        if (m_me.trans.localPosition.x > Speed && m_passingStartTime < 0.1f)
        {
            ShowFlag(ChallengeManager.CurrChallengeProgress);        
        }

        

        if (m_passingStartTime > 0.1f)
        {
            if (passedOtherCnt > 0)
            {
                float deltaTime = Timer.GetSysTimeSinceStartUp() - m_passingStartTime;
                // Counts the rank down from m_fromPos, clamped at m_toPos plus the competitors
                // still ahead. With from 10, to 5 and 2 ahead, after 0.5 s it is 10 + (int)(-3.5)
                // = 7, which equals the floor of 7; later values fall below 7 and are clamped.
                m_curShowingPos = m_fromPos + (int)((m_toPos - passedOtherCnt - m_fromPos) * deltaTime);
                if(m_curShowingPos < m_toPos + passedOtherCnt)
                {
                    m_curShowingPos = m_toPos + passedOtherCnt;
                }

                m_meLabel.text = "No." + m_curShowingPos;
            }
            else
            {
                m_meLabel.text = "No." + m_toPos;
            }
        }

        
        // The race ends only after the player reaches FinishPos and every competitor has been
        // pooled.
        if (m_me.trans.localPosition.x > FinishPos - 0.1f && runnersCnt == 0)
        {
            ChangeRunState(RunState.End);
        }
    }


}
