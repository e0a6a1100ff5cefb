/*
 * Keeps one board block's logic state: grid position, colour, special type, life-cycle state, and
 * bookkeeping for dropping, eating and collection goals, with empty virtual hooks for visuals that
 * a subclass can override. Eat moves a block into Eating and adjusts the owning GameArea's
 * counters once per block. The CurState setter zeroes the cell's idle step count on Moving and
 * resets scale on MovingEnd. Reset and Copy clear or duplicate most logic fields, and
 * RefreshBlockSprite picks which of the stage's collection slots the block counts toward.
 */
using UnityEngine;

public class LogicBlock
{
    public HitType hitBy;
    /// <summary>
    /// Owning area; the Moving branch of the CurState setter and Eat both dereference it, so it
    /// must be set before they run.
    /// </summary>
    public GameArea m_myArea;

    protected TBlockColor m_color;
    /// <summary>
    /// Grid coordinates; the CurState setter uses them to index m_myArea.m_gridDatas.
    /// </summary>
    public int x, y;
    protected BlockState m_curState;

    public int specialHitCount;
    public int WaitingStep;
    public float m_eatStartTime;
    public bool m_bEatByGenSpecial;
    public bool HasBeenHit;
    public bool IsRealEat;

    public TSpecialBlock special;
    public TSpecialBlock saveSpecial;


    public TBlockColor saveColor;
    public int saveSpecialHitCount;
    public float EatDuration;
    public int TimeBombCountDown;
    public Position droppingFrom;
    public float DropingStartTime;
    public int x_move, y_move;
    public bool HasBeenCollected;
    public bool IndirectionEat;
    public int nutIndex;
    //用于绘制被消除方式
    public Position eatLinePos;
    public int hittingCount;

    /// <summary>
    /// -1 when the block counts toward no collection slot, otherwise the slot index (0 to 3) chosen
    /// by RefreshBlockSprite.
    /// </summary>
    public int CollectIndex = -1;

    public bool IsJetBlock = false;

    public int flameRiseCount;

    public LogicBlock()
    {

    }

    /// <summary>
    /// Setting Moving zeroes noActionStep for the grid cell at x, y. Setting MovingEnd calls
    /// SetTransScale, which does nothing unless a subclass overrides it. Copy assigns m_curState
    /// directly, so these side effects don't run there.
    /// </summary>
    public BlockState CurState 
    { 
        get
        {
            return m_curState;
        }
        set
        {
            if (value != BlockState.Normal)
            {
                if(value == BlockState.Moving)
                {
                    m_myArea.m_gridDatas[x,y].noActionStep = 0;
                }
            }
            if (value == BlockState.MovingEnd)
            {
                SetTransScale(Vector3.one);
            }

            m_curState = value;
        }
    }

    public TBlockColor color
    {
        get
        {
            return m_color;
        }
        set
        {
            m_color = value;
        }
    }

    public virtual void EnableAndPlayAnim(string animName)
    {

    }

    /// <summary>
    /// Scans the four collection slots in order and takes the first slot with a positive count
    /// whose target matches. A match is either a plain colour match (never for Rainbow) or a
    /// special target that matches the block's special. CollectCount and CollectColors must each
    /// have at least four entries.
    /// </summary>
    public virtual void RefreshBlockSprite()
    {
        CollectIndex = -1;
        for (int i = 0; i < 4; i++)
        {
            if (GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                if (GlobalVars.CurStageData.CollectColors[i] == this.color && special != TSpecialBlock.Rainbow)
                {
                    CollectIndex = i;
                    break;
                }
                else if (GlobalVars.CurStageData.CollectColors[i] == TBlockColor.LineBomb && (this.special == TSpecialBlock.EatLineDir0 || this.special == TSpecialBlock.EatLineDir1))
                {
                    // Either line direction counts toward a LineBomb slot.
                    CollectIndex = i;
                    break;
                }
                else if (GlobalVars.CurStageData.CollectColors[i] == TBlockColor.Bomb && this.special == TSpecialBlock.Bomb)
                {
                    CollectIndex = i;
                    break;
                }
                else if (GlobalVars.CurStageData.CollectColors[i] == TBlockColor.XBomb && special == TSpecialBlock.XBomb)
                {
                    CollectIndex = i;
                    break;
                }
                else if (GlobalVars.CurStageData.CollectColors[i] == TBlockColor.ColorBomb && special == TSpecialBlock.Rainbow)
                {
                    CollectIndex = i;
                    break;
                }
                else if (GlobalVars.CurStageData.CollectColors[i] == TBlockColor.WenXiang && special == TSpecialBlock.WenXiang)
                {
                    CollectIndex = i;
                    break;
                }
                else if (GlobalVars.CurStageData.CollectColors[i] == TBlockColor.Virus && special == TSpecialBlock.Virus)
                {
                    CollectIndex = i;
                    break;
                }
                else if (GlobalVars.CurStageData.CollectColors[i] == TBlockColor.FissionVirus && special == TSpecialBlock.FissionVirus)
                {
                    CollectIndex = i;
                    break;
                }
                else if (GlobalVars.CurStageData.CollectColors[i] == TBlockColor.SuperVirus && special == TSpecialBlock.SuperVirus)
                {
                    CollectIndex = i;
                    break;
                }
                else if (GlobalVars.CurStageData.CollectColors[i] == TBlockColor.TimeBomb && special == TSpecialBlock.TimeBomb)
                {
                    CollectIndex = i;
                    break;
                }
                else if (special == TSpecialBlock.Nut && GlobalVars.CurStageData.CollectColors[i] == TBlockColor.Nut1 && nutIndex == 1)
                {
                    // There is no break after a nut match, so the scan continues and a later
                    // matching slot can replace this index.
                    CollectIndex = i;
                }
                else if (special == TSpecialBlock.Nut && GlobalVars.CurStageData.CollectColors[i] == TBlockColor.Nut2 && nutIndex == 2)
                {
                    CollectIndex = i;
                }
                else if (GlobalVars.CurStageData.CollectColors[i] == TBlockColor.ColorBubble && special == TSpecialBlock.ColorBubble)
                {
                    CollectIndex = i;
                    break;
                }
                else if(GlobalVars.CurStageData.CollectColors[i] == TBlockColor.FlyBomb && special == TSpecialBlock.FlyBomb)
                {
                    CollectIndex = i;
                    break;
                }
                else if (GlobalVars.CurStageData.CollectColors[i] == TBlockColor.Flame && special == TSpecialBlock.Flame)
                {
                    CollectIndex = i;
                    break;
                }
            }
        }
    }

    public virtual void SetEatEffect(string effectName, string audioName = null, string animName = null)
    {

    }

    public virtual void SetDepth(int depth)
    {

    }

    public virtual void EmitAttachedParticle()
    {

    }

    public virtual void SetVisible(bool val)
    {

    }

    public virtual void SetTransPos(Vector3 pos)
    {

    }

    public virtual void SetTransScale(Vector3 scale)
    {

    }

    public virtual void SetTransRotations(Vector3 rotation)
    {
    }

    public virtual void ResetMove()
    {

    }

    public virtual void StopAnim()
    {

    }

    /// <summary>
    /// Copies logic state only. m_myArea, x, y, hitBy, HasBeenCollected, eatLinePos, hittingCount
    /// and flameRiseCount keep this block's own values. State is assigned to m_curState directly,
    /// bypassing the CurState setter.
    /// </summary>
    public void Copy(LogicBlock block)
    {
        m_color = block.m_color;
        m_curState = block.m_curState;
        
        specialHitCount = block.specialHitCount;
        WaitingStep = block.WaitingStep;
        m_eatStartTime = block.m_eatStartTime;
        m_bEatByGenSpecial = block.m_bEatByGenSpecial;
        HasBeenHit = block.HasBeenHit;


        special = block.special;
        saveSpecial = block.saveSpecial;
        saveColor = block.saveColor;

        EatDuration = block.EatDuration;
        TimeBombCountDown = block.TimeBombCountDown;

        droppingFrom = block.droppingFrom;
        DropingStartTime = block.DropingStartTime;
        x_move = block.x_move;
        y_move = block.y_move;

        IndirectionEat = block.IndirectionEat;
        nutIndex = block.nutIndex;

        saveSpecialHitCount = block.saveSpecialHitCount;
        IsRealEat = block.IsRealEat;
        CollectIndex = block.CollectIndex;
        IsJetBlock = block.IsJetBlock;
    }

    /// <summary>
    /// Either the cage bit or the treasure box bit locks the block, whatever other bits are set,
    /// unless it is already being eaten. A locked block can't be selected, and Eat leaves the
    /// counters alone for it.
    /// </summary>
    public void InitLockState(long flag)
    {
        if ((flag & (long)GridFlag.Cage) > 0 && CurState != BlockState.Eating)
        {
            CurState = BlockState.Locked;
        }
        if ((flag & (long)GridFlag.TreasureBox) > 0 && CurState != BlockState.Eating)
        {
            CurState = BlockState.Locked;
        }
    }


    public bool IsEating()
    {
        return CurState == BlockState.Eating;
    }


    /// <summary>
    /// MovingEnd still counts as dropping, so Eat lowers DropingBlockCount for blocks in either
    /// moving state.
    /// </summary>
    public bool IsDroping()
    {
        return (CurState == BlockState.Moving || CurState == BlockState.MovingEnd);
    }

    public bool IsDropDownAble()
    {
        return CurState == BlockState.Normal || CurState == BlockState.MovingEnd;
    }

    /// <summary>
    /// Only Normal-state blocks that are not one of the three virus specials can be selected;
    /// Locked, Eating and moving blocks are excluded.
    /// </summary>
    public bool SelectAble()
    {
        if (CurState != BlockState.Normal )
        {
            return false;
        }
        if (special == TSpecialBlock.Virus || special == TSpecialBlock.FissionVirus || special == TSpecialBlock.SuperVirus)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the block to an empty Normal state at 0,0 through the CurState setter, where Normal
    /// has no side effects. CollectIndex, droppingFrom, DropingStartTime, EatDuration,
    /// saveSpecialHitCount, HasBeenCollected, eatLinePos and m_myArea are left untouched.
    /// </summary>
    public virtual void Reset()
    {
        specialHitCount = 0;
        WaitingStep = 0;
        m_bEatByGenSpecial = false;
        HasBeenHit = false;
        IndirectionEat = false;
        special = TSpecialBlock.Normal;
        CurState = BlockState.Normal;
        saveSpecial = TSpecialBlock.Normal;
        saveColor = TBlockColor.None;
        color = TBlockColor.None;
        m_eatStartTime = 0f;
        hitBy = HitType.None; 
        nutIndex = 0;
        TimeBombCountDown = 0;
        IsRealEat = false;
        x_move = 0;
        y_move = 0;
        x = 0;
        y = 0;
        hittingCount = 0;
        IsJetBlock = false;
        flameRiseCount = 0;
    }

    /// <summary>
    /// A second Eat on a block that is already eating can only move its start time earlier, never
    /// later, and it skips the counters, so they change once per block. For example, a start of 5
    /// with a new call at CurTime 3 and delay 1 becomes 4.
    /// </summary>
    public virtual void Eat(float delay = 0f)
    {
        if (CurState == BlockState.Eating)
        {
            if (m_eatStartTime > m_myArea.CurTime + delay)
            {
                m_eatStartTime = m_myArea.CurTime + delay;
            }
        }
        else
        {
            // Counters are skipped for locked blocks and for specials whose config has changeSkin
            // set. Otherwise a special lowers its type's current and drop-down counts and raises
            // its destroy count, and a nut also lowers nut1 or nut2 by nutIndex. A plain block
            // lowers its colour's current count and raises its total destroyed.
            if(CurState != BlockState.Locked && !m_myArea.GetSpecialCounter(this.special).config.changeSkin)
            {
                if (special != TSpecialBlock.Normal)
                {
                    if (special == TSpecialBlock.Nut)
                    {
                        if (nutIndex == 1)
                        {
                            m_myArea.GetSpecialCounter(this.special).nut1--;
                        }
                        else if (nutIndex == 2)
                        {
                            m_myArea.GetSpecialCounter(this.special).nut2--;
                        }
                    }
                    m_myArea.GetSpecialCounter(this.special).currentCount--;
                    m_myArea.GetSpecialCounter(special).dropDownCount--;
                    m_myArea.GetSpecialCounter(special).destoryCount++;
                }
                else
                {
                    m_myArea.GetGameCounter(color).currentCount--;
                    m_myArea.GetGameCounter(color).totalDestoryCount++;
                }
            }

            // Checked before the state becomes Eating; afterwards IsDroping would be false and
            // DropingBlockCount would never be lowered for this block.
            if(IsDroping())
            {
                m_myArea.DropingBlockCount--;
            }

            CurState = BlockState.Eating;
            m_myArea.EatingBlockCount++;
            m_eatStartTime = m_myArea.CurTime + delay;

        }
    }

}
