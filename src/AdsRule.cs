/*
 * Display rule of one ad unit (one ad id of one platform and ad type), beside SDKRule which rules
 * the platform as a whole. ConditionMatch passes only when the platform rule passes for this ad
 * type and then this unit is open, the player has reached its opening stage, its pop interval has
 * passed and today's pop count is below its maximum. By default the unit takes its values from the
 * platform rule; subclasses (UpltvAdsRule) read their own. Pop time and daily pop count are kept in
 * DB per platform, type and id.
 */
using System;
using UnityEngine;

public class AdsRule
{
    protected SDKRule m_sdkRule;
    protected TelviDor.AdPlatform m_sdk;
    protected TelviDor.AdType m_adtype;
    protected string m_adId;

    public virtual AdsRule Init(SDKRule sdkRule, TelviDor.AdPlatform sdk, TelviDor.AdType adtype, string adid = "")
    {
        m_sdkRule = sdkRule;
        m_sdk = sdk;
        m_adtype = adtype;
        m_adId = adid;
        return this;
    }

    public AdsRuleState ConditionMatch()
    {
        AdsRuleState state = m_sdkRule.ConditionMatch(m_adtype);
        if (state != AdsRuleState.Success)
        {
            return state;
        }
        if (!Open())
        {
            Log("失败! 未开启！");
            return AdsRuleState.NotOpen;
        }
        if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge && GlobalVars.CurStageNum < getOpenStage())
        {
            Log("失败! 当前" + GlobalVars.CurStageNum + " 未达到指定关卡" + getOpenStage());
            return AdsRuleState.NotArrivedStage;
        }
        if ((DateTime.Now - lastPopTime()).TotalSeconds < getPopSpace())
        {
            Log("失败! 弹出间隔小于" + getPopSpace() + "秒!");
            return AdsRuleState.SpaceError;
        }
        if (getPopCount() >= getPopMaxcount())
        {
            Log("失败! 弹出次数为" + getPopCount() + " 最大:" + getPopMaxcount());
            return AdsRuleState.LimitPopCount;
        }
        return AdsRuleState.Success;
    }

    protected virtual bool Open()
    {
        return m_sdkRule.Open(m_adtype);
    }

    protected virtual int getOpenStage()
    {
        return m_sdkRule.getOpenStage(m_adtype);
    }

    protected virtual int getPopMaxcount()
    {
        return m_sdkRule.getPopMaxcount(m_adtype);
    }

    protected virtual int getPopSpace()
    {
        return m_sdkRule.getPopSpace(m_adtype);
    }

    /// <summary>
    /// A value of this unit's remote configuration; the plain rule has none and gives default(T).
    /// </summary>
    public virtual T GetData<T>(string key)
    {
        return default(T);
    }

    private string getKey()
    {
        return m_sdk.ToString() + m_adtype.ToString() + m_adId;
    }

    protected void Log(string msg)
    {
        Debug.Log("sdk:" + m_sdk + " adtype:" + m_adtype + " adid:" + m_adId + " msg:" + msg);
    }

    private DateTime lastPopTime()
    {
        return new DateTime(DB.GetLong(getKey() + "Time", DateTime.MinValue.Ticks));
    }

    private int getPopCount()
    {
        if ((DateTime.Now.Date - lastPopTime().Date).TotalDays >= 1.0)
        {
            DB.SetInt(getKey() + "PopCount", 0);
        }
        return DB.GetInt(getKey() + "PopCount", 0);
    }

    public void ReducePopCount()
    {
        int popCount = getPopCount();
        if (popCount < getPopMaxcount())
        {
            DB.SetInt(getKey() + "PopCount", ++popCount);
        }
        Log("已弹出" + popCount + "次!");
    }

    public void SetPopTime()
    {
        DB.SetLong(getKey() + "Time", DateTime.Now.Ticks);
    }

    public virtual void Dump()
    {
        Log("Dump Base");
    }
}
