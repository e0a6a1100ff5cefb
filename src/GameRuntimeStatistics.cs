/*
 * Plain counters and timers for one play session, covering wrong moves and clicks, bomb use,
 * steps, items, ads, coins and payments. The class has no methods: every field is public and
 * starts at zero.
 */
using UnityEngine;

public class GameRuntimeStatistics
{
    // 收集糖果往回移的次数
    public int noCollectStepCount = 0;
    // 错误交换次数
    public int wrongMoveCount = 0;
    // 错误交换总次数
    public int wrongMoveTotalCount = 0;
    // 未生成特效炸弹的主动步骤数
    public int noBombStepCount = 0;
    // 点击错误次数
    public int wrongClickCount = 0;
    // 没消除到特效炸弹的次数
    public int missBombStepCount = 0;
    // 消除特效炸弹的次数
    public int getBombCount = 0;
    // 消除特效炸弹并被保留的次数（可以下次使用）
    public int getBombKeepCount = 0;
    // 想下一步的时间
    public float thinkTime = 0;
    // 一个连续掉动作结束的时间
    public float dropEndTime = 0;
    // 补步骤的次数
    public int addStepCount = 0;
    /// <summary>
    /// startStep, useStep and addStep are kept separately from the addStepCount counter above.
    /// </summary>
    public int startStep = 0;
    public int useStep = 0;
    public int addStep = 0;
    public int useItemCount = 0;
    /// <summary>
    /// Coin and payment values come in start and end pairs, with payment totals as floats and
    /// payment counts as ints.
    /// </summary>
    public int startCoins = 0;
    public int watchAdsCount = 0;
    public float startPayments = 0;
    public float endPayments = 0;
    public int startPaymentCount = 0;
    public int endPaymentCount = 0;
    public int endCoins = 0;
    public int costCoins = 0;
}
