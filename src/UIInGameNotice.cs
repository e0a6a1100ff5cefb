/*
 * Drives a single top-anchored banner window that hosts five boards: achievement, mission, general
 * notice, map notice and collection progress. Each Pop method activates exactly one board,
 * deactivates the others, fills that board's Content label or collection widgets, and shows the
 * window, so the latest call decides what is displayed. The collection board may be absent, so the
 * other Pop methods skip it when it is null, while PopCollectBoard requires it. Achievement text
 * comes from a fixed template table indexed by achievement id, and collection values come from
 * CollectionManager.
 */
using UnityEngine;

public delegate void NoticeFinish();

public class UIInGameNotice : UIWindow
{
    private UILabel m_missionTitleLabel;
    private Transform m_missionBoard;
    private Transform m_achivementBoard;
    private Transform m_noticeBoard;
    private Transform m_noticeMap;
    private Transform m_showEffect;
    private Transform m_collectBoard;

    /// <summary>
    /// Overrides the anchor so the window manager places the banner at the top.
    /// </summary>
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        // Boards are cached once here; the Pop methods only toggle and fill them.
        m_missionBoard = GetChildComponent<Transform>("MissionBoard");
        m_achivementBoard = GetChildComponent<Transform>("AchivementBoard");
        m_noticeBoard = GetChildComponent<Transform>("NoticeBoard");
        m_noticeMap = GetChildComponent<Transform>("NoticeMap");
        m_missionTitleLabel = GetChildComponent<UILabel>("MissionTitle");
        m_showEffect = GetChildComponent<Transform>("ArchivmentUIShowEffect");
        m_collectBoard = GetChildComponent<Transform>("CollectBoard");
    }

    public void PopArchivement(ArchivementData data)
    {
        ShowWindow();
        m_achivementBoard.gameObject.SetActive(true);
        m_missionBoard.gameObject.SetActive(false);
        m_noticeBoard.gameObject.SetActive(false);
        // CollectBoard may be missing from the layout, hence the null check here and in the other
        // Pop methods.
        if (m_collectBoard != null)
        {
            m_collectBoard.gameObject.SetActive(false);
        }
        m_noticeMap.gameObject.SetActive(false);
        // The template is chosen by the achievement id converted with ToInt plus one, so an id
        // converting to 0 gives template 1. Its {0} is filled with the target at currentProgress,
        // so currentProgress must be a valid index into targets.
        UILabel label = UIToolkits.FindComponent<UILabel>(m_achivementBoard, "Content");
        if (data.type == ArchivementType.Normal) {
            label.text = string.Format(GetStr(data.id.ToInt() + 1), data.targets[data.currentProgress]); 
        } else { 
            label.text = string.Format(GetStr(data.id.ToInt() + 1), data.targets[data.currentProgress]); 
        }
    }

    /// <summary>
    /// Maps a one-based template id to a format string, most with a {0} placeholder for the target;
    /// ids outside 1 to 30 return string.Empty.
    /// </summary>
    private string GetStr(int id) {
        string s = string.Empty;
        switch (id)
        {
            case 1:
                s = "完成 {0} 关";
                break;
            case 2:
                s = "收集 {0} 颗星星";
                break;
            case 3:
                s = "连续登陆 {0} 天";
                break;
            case 4:
                s = "收集 {0} 个彩虹饼干";
                break;
            case 5:
                s = "收集 {0} 个特殊饼干炸弹";
                break;
            case 6:
                s = "收集 {0} 个特殊饼干炸弹";
                break;
            case 7:
                s = "收集 {0} 个特殊饼干炸弹";
                break;
            case 8:
                s = "收集 {0} 个紫色饼干";
                break;
            case 9:
                s = "收集 {0} 个绿色饼干";
                break;
            case 10:
                s = "收集 {0}  个蓝色饼干";
                break;
            case 11:
                s = "收集 {0} 个黄色饼干";
                break;
            case 12:
                s = "收集 {0} 个红色饼干";
                break;
            case 13:
                s = "收集 {0} 个深蓝色饼干";
                break;
            case 14:
                s = "参加 {0} 次挑战赛";
                break;
            case 15:
                s = "成功完成所有挑战关卡 {0} 次";
                break;
            case 16:
                s = "给他人点赞 {0} 次";
                break;
            case 17:
                s = "伙伴总共完成 {0} 关";
                break;
            case 18:
                s = "打赏给开发者￥6";
                break;
            case 19:
                s = "完成 {0} 消除连锁";
                break;
            case 20:
                s = "消耗 {0} 金币";
                break;
            case 21:
                s = "一步内消除 {0} 个冰块";
                break;
            case 22:
                s = "一步内消除 {0} 个奶油";
                break;
            case 23:
                s = "一步消除 {0} 个饼干笼子";
                break;
            case 24:
                s = "一步消除 {0} 个定时炸弹";
                break;
            case 25:
                s = "一步消除 {0} 个定时炸弹";
                break;
            case 26:
                s = "一步收集 {0} 个甜点瓶";
                break;
            case 27:
                s = "用完所有步数刚好过关 {0} 次";
                break;
            case 28:
                s = "单关内使用 {0} 次小勺道具";
                break;
            case 29:
                s = "单关内使用 {0} 次小勺道具";
                break;
            case 30:
                s = "单关内使用 {0} 次小勺道具";
                break;
        }
        return s;
    }

    public void PopMission()
    {
        ShowWindow();
        m_achivementBoard.gameObject.SetActive(false);
        m_missionBoard.gameObject.SetActive(true);
        m_noticeBoard.gameObject.SetActive(false);
        if (m_collectBoard != null)
        {
            m_collectBoard.gameObject.SetActive(false);
        }
        m_noticeMap.gameObject.SetActive(false);
        // The mission board's title and content are fixed text; nothing about the mission itself
        // is passed in.
        m_missionTitleLabel.text = "通关";
        UILabel label = UIToolkits.FindComponent<UILabel>(m_missionBoard, "Content");
        label.text = "任务完成！在主界面里领取你的奖励吧！";
    }

    public void PopNotice(string str)
    {
        ShowWindow();
        m_achivementBoard.gameObject.SetActive(false);
        m_missionBoard.gameObject.SetActive(false);
        m_noticeBoard.gameObject.SetActive(true);
        if (m_collectBoard != null)
        {
            m_collectBoard.gameObject.SetActive(false);
        }
        m_noticeMap.gameObject.SetActive(false);
        UILabel label = UIToolkits.FindComponent<UILabel>(m_noticeBoard, "Content");
        // The caller's string is shown exactly as given.
        label.text = str;
    }

    /// <summary>
    /// Works like PopNotice but uses the NoticeMap board, and fills the label before ShowWindow
    /// instead of after.
    /// </summary>
    public void PopNoticeInMap(string str)
    { 
        m_achivementBoard.gameObject.SetActive(false);
        m_missionBoard.gameObject.SetActive(false);
        if (m_collectBoard != null)
        {
            m_collectBoard.gameObject.SetActive(false);
        }
        m_noticeBoard.gameObject.SetActive(false);     
        m_noticeMap.gameObject.SetActive(true);
        UILabel label = UIToolkits.FindComponent<UILabel>(m_noticeMap, "Content");
        label.text = str;
        ShowWindow();
    
    }

    public void PopCollectBoard() {
        m_collectBoard.gameObject.SetActive(true);
        m_achivementBoard.gameObject.SetActive(false);
        m_missionBoard.gameObject.SetActive(false);
        m_noticeBoard.gameObject.SetActive(false);
        m_noticeMap.gameObject.SetActive(false);

        // The icon and slider are looked up by name on each call rather than cached in OnCreate.
        this.GetChildComponent<UISprite>("IconCollect").spriteName = CollectionManager.Instance.GetCollectionIcon();
        UISlider sliderCollect = this.GetChildComponent<UISlider>("SliderCollect");

        // The bar animates only when its value differs from GetCollectProcess(): it jumps to
        // GetCollectProcess(true), then 0.2 s later tweens over 0.5 s to GetCollectProcess(). When
        // the values are already equal, the bar is left as it is.
        if (sliderCollect.value != CollectionManager.Instance.GetCollectProcess()) {
            sliderCollect.value = CollectionManager.Instance.GetCollectProcess(true);
            Timer.AddDelayFunc(0.2f, delegate() {
                TweenSlider.Begin(sliderCollect, 0.5f, CollectionManager.Instance.GetCollectProcess(true), CollectionManager.Instance.GetCollectProcess());
            });
        }

        // Reaching the needed count shows "Finish" and the finish sprite; otherwise the label
        // reads count over need, e.g. 3 of 10 gives "3/10".
        if (CollectionManager.Instance.CollectCount >= CollectionManager.Instance.GetRweardNeedCount()) {
            this.GetChildComponent<UILabel>("LabelCollectCount").text = "Finish";
            this.GetChildComponent<UISprite>("SpriteCollectFinish").gameObject.SetActive(true);
        } else {
            this.GetChildComponent<UILabel>("LabelCollectCount").text = CollectionManager.Instance.CollectCount + "/" + CollectionManager.Instance.GetRweardNeedCount() ;
            this.GetChildComponent<UISprite>("SpriteCollectFinish").gameObject.SetActive(false);
        }

        // The window is shown last, after all widgets are updated.
        ShowWindow();             
    }
}
