/*
 * Dialog for unlocking a map blocker. OnShow hides the cancel button and shows the stars earned
 * against the blocker's requirement. Confirm reports the level, marks the area tip when on an
 * area's first stage, unlocks the blocker, refreshes portals and closes.
 */
#region 命名空间

using UnityEngine;
using System.Linq;
#endregion  


/// <summary>  
/// UIBlockComplete
/// </summary>  
public class UIBlockComplete : UIWindow
{
    #region 变量类


    #endregion

    #region 属性变量

    #endregion


    #region 私有变量
    UILabel m_starCount;
    UISprite m_dialogImg;
    UILabel m_dialogContent;
    #endregion

    #region 构造函数
    public UIBlockComplete()
    {
    }

    #endregion

    #region 生命周期


    public override void OnCreate()
    {
        base.OnCreate();
        m_starCount = GetChildComponent<UILabel>("StarCount");
        m_dialogContent = GetChildComponent<UILabel>("DialogContent");
        m_dialogImg = GetChildComponent<UISprite>("DialogImg");

        AddChildComponentMouseClick("ConfirmBtn", delegate
        {
            if (GlobalVars.TDAccount != null)
            {
                // The reported level is the number of available stages; this step is skipped when
                // no TD account exists.
                GlobalVars.TDAccount.SetLevel(LocalUser.Current.StageAvailableCount);
            }
            if (MapController.Instance.IsAreaFirstStage())
            {
                // The flag is stored in DB as well as in GlobalVars.
                GlobalVars.NeedPlayArearTip = 1;
                DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
            }
            MapController.Instance.UnlockBlocker();
            MapController.Instance.RefreshPortals();
            LoginState.Instance.ClosePopUpWindow();
        });

        AddChildComponentMouseClick("CancelBtn", delegate
        {
            LoginState.Instance.ClosePopUpWindow();
        });

    }

    void LoadTips()
    {
    }

    #endregion

    #region 公开方法

    public override void OnShow()
    {
        base.OnShow();
        if (GetChildComponent<Transform>("CancelBtn") != null)
        {
            GetChildComponent<Transform>("CancelBtn").gameObject.SetActive(false);
        }
        // Stars are summed over the first StageAvailableCount stages, shown in green, over the
        // current blocker's UnLockStar. For example, stars 3, 2 and 1 with two stages available
        // give 5.
        m_starCount.text = "[88ff88]" + LocalUser.Current.StageStars.Take(LocalUser.Current.StageAvailableCount).Sum() + "[-]/" + CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar;
    }

    #endregion

    #region 私有方法

    #endregion

}
