/*
 * Loads reminder templates from a tab- or space-separated text table into lists keyed by trigger
 * type. PushNotification picks one trigger type from challenge play, hearts, fail and quit counts,
 * coins, bag items and the stage reached. It copies each template of that type, giving the copy a
 * trigger time, a random id and sometimes a random amount. The copies are saved as JSON under
 * SaveNotification. GetPushType matches the id reported by the Android receiver against them, and
 * PopNotification takes a due copy, deletes the saved key and grants its bonus. Android calls are
 * wrapped so that other platforms and native errors only log and fall through.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//在选择本地方通知的时候存储
public class NotificationManager
{
    /// <summary>
    /// The integer values are the ones read from column 1 of the table, so they must stay in step
    /// with it; None (0) is what GetPushType returns when nothing matches.
    /// </summary>
    public enum NotificationType
    {
        None,

        今天参加过挑战赛 = 1,
        以前参加过挑战赛 = 2,
        退出时心耗光=3,
        连续失败3次_金币大于100=4,
        连续失败3次_道具大于1=5,
        连续失败3次_没有金币和道具=6,
        前3关中退出=7,
        前3关间退出=8,
        在3_15关退出 =9,
        在16_30关退出=10,
        在31_60关退出=11,
        在61_最后一关退出=12,
        通关提醒=13,
    }
    /// <summary>
    /// Holds the templates grouped by type, in table order; it is filled once in OnCreate and only
    /// read afterwards.
    /// </summary>
    private Dictionary<NotificationType, List<NotificationItem>> m_map = new Dictionary<NotificationType, List<NotificationItem>>();

    /// <summary>
    /// Stays null until saved JSON exists, either when OnCreate runs or when LoadPushNotification
    /// is called; GetPushType checks for null, but PopNotification needs it loaded.
    /// </summary>
    private List<NotificationItem> m_pushedNotifications;

    public class NotificationItem
    {
        /// <summary>
        /// A hash of a fresh Guid string, compared with the id that the Android receiver returns in
        /// GetPushType.
        /// </summary>
        public int Id { get; set; }
        public NotificationType NotificationType { get; set; }
        public string Content { get; set; }
        public int AlertDay { get; set; }
        public int AlertSecond { get; set; }
        public int PushType { get; set; } //推送类型 0：本地推送 1：_文本； 2：_文本_随机数 ； 3：_文本_随机数 
        public GameRewards Rewards { get; set; }
        /// <summary>
        /// The random count put into the text through {0}, and later applied as the bonus: extra
        /// Sentiment for type 2, friend requests sent for type 3.
        /// </summary>
        public int TmpValue { get; set; }
        /// <summary>
        /// PopNotification only treats a copy as due once the current time has reached this value.
        /// </summary>
        public DateTime TriggerTime { get; set; }
    }
    /// <summary>
    /// Only one instance may exist: the first one becomes Singleton and loads the config, and any
    /// later construction throws.
    /// </summary>
    public NotificationManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
            OnCreate();
        }
        else
        {
            throw new Exception();
        }
    }
    public static NotificationManager Singleton { get; private set; }

    /// <summary>
    /// Takes whole days plus a fixed hour when second is 0, otherwise an exact offset. At 15:30
    /// with day=1 and second=0, the result is tomorrow at 20:00. At 09:00 with day=0 and second=0,
    /// it is today at 12:00. With second=600, it is now plus day days plus ten minutes, whatever
    /// the hour.
    /// </summary>
    private DateTime GetPushTime(int day, int second = 0)//根据时间判断推送时间
    {
        if (DateTime.Now.Hour >= 12)
        {
            if (second == 0)
            {
                return DateTime.Now.AddDays(day).Date.AddHours(20); //推送时间到 时
            }
            else
            {
                return DateTime.Now.AddDays(day).AddSeconds(second);
            }
        }
        else
        {
            if (second == 0)
            {
                return DateTime.Now.AddDays(day).Date.AddHours(12);
            }
            else
            {
                return DateTime.Now.AddDays(day).AddSeconds(second);
            }
        }
    }
    private void OnCreate()
    {
        // If the table is empty or missing, m_map stays empty and PushNotification returns early.
        string textContent = ResourceManager.Singleton.LoadTextFile("Notification");
        if (!string.IsNullOrEmpty(textContent))
        {
            ConfigOperator config = new ConfigOperator();
            var list = config.ReadTextTable(textContent, new string[] { "\t", " " });
            foreach (var item in list)
            {
                var notification = new NotificationItem();
                notification.NotificationType = (NotificationType)item[1].ToInt();
                notification.AlertDay = item[2].ToInt(); //推送时间
                notification.AlertSecond = item[3].ToInt(); //推送时间
                // Space is one of the column separators, so the content column uses underscores
                // for spaces, and they are put back here.
                notification.Content = item[4].Replace("_", " "); //推送内容
                notification.PushType = item[5].ToInt(); //推送分类 0：本地推送 1：_文本； 2：_文本_随机数 ； 3：_文本_随机数
                // The reward column is optional; a row with only six columns keeps Rewards null.
                if (item.Length > 6 && !string.IsNullOrEmpty(item[6]))
                {
                    notification.Rewards = CapsConfig.TranslateStrToRewards(item[6]);
                }
                if (m_map.ContainsKey(notification.NotificationType))
                {
                    m_map[notification.NotificationType].Add(notification);
                }
                else
                {
                    m_map.Add(notification.NotificationType, new List<NotificationItem>() { notification });
                }
            }
        }
        if (DB.HasKey("SaveNotification"))
        {
            // Restores the copies saved by an earlier PushNotification, so the state survives a
            // restart.
            m_pushedNotifications = JsonConvert.DeserializeObject<List<NotificationItem>>(DB.GetString("SaveNotification"));
        }
    }

    /// <summary>
    /// Asks the native receiver which notification id it delivered and returns the type of the
    /// saved copy with that id. It returns None off Android, when nothing is saved, when no id
    /// matches, or when the native call throws.
    /// </summary>
    public NotificationType GetPushType()
    {
        string id = string.Empty;
        try
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                using (AndroidJavaObject jo = new AndroidJavaObject("com.landetro.notification.AlarmReceiver"))
                {
                    if (jo != null)
                    {
                        id = jo.CallStatic<string>("GetPushId");
                        if (m_pushedNotifications != null)
                        {
                            var item = m_pushedNotifications.FirstOrDefault(p => p.Id == id.ToInt());
                            if (item != null)
                            {
                                return item.NotificationType;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            LogException(e.Message);
        }
        return NotificationType.None;
    }

    /// <summary>
    /// Forwards to the native receiver on Android only; any failure is logged and swallowed.
    /// </summary>
    public void RemovePushBackFlag()
    {
        Debug.Log("RemovePushBackFlag");
        try
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                using (AndroidJavaObject jc = new AndroidJavaObject("com.landetro.notification.AlarmReceiver"))
                {
                    jc.CallStatic("RemovePushBackFlag");
                }
            }
        }
        catch (Exception e)
        {
            LogException(e.Message);
        }
    }

    /// <summary>
    /// Returns without saving anything if statistics, challenge data or templates are missing, or
    /// if no branch finds a template list.
    /// </summary>
    public void PushNotification()
    {
        if (LocalUser.Current.GameStatistics == null || LocalUser.Current.GameStatistics.GetStageStatistics() == null || LocalUser.Current.GameStatistics.ChallengeStageFinished == null)
        {
            return;
        }
        if (m_map == null || m_map.Count <= 0)
        {
            return;
        }

        // Seeded from the current second times the year; it supplies the random amounts for types
        // 2 and 3.
        System.Random r = new System.Random(System.DateTime.Now.Second * System.DateTime.Now.Year);
        int challengeFinishedCount = LocalUser.Current.GameStatistics.ChallengeStageFinished.Sum();
        // Quits and fails are added over the whole stage statistics, so three quits alone reach
        // the threshold below.
        int totalStageFaileQuit = LocalUser.Current.GameStatistics.GetStageStatistics().QuitCount + LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount;
        int totalStageQuitCount = LocalUser.Current.GameStatistics.GetStageStatistics().QuitCount;
        List<NotificationItem> pushList = null;
        // The challenge branch is taken with more than 10 challenge stages finished, or with more
        // finished than days played: 4 days and 6 finished qualifies. If the player has no
        // challenge today or before, pushList stays null and nothing is saved.
        if (challengeFinishedCount > 10 || GlobalVars.PlayDays < challengeFinishedCount)
        {
            if (ChallengeManager.HasChallengeToday())
            {
                m_map.TryGetValue(NotificationType.今天参加过挑战赛, out pushList);
            }
            else
            {
                if (ChallengeManager.HasChallengeBeforeNow())
                {
                    m_map.TryGetValue(NotificationType.以前参加过挑战赛, out pushList);
                }
            }
        }
        else
        {
            // The branches are checked in order, so empty hearts come before failures, and
            // failures come before the stage-based types.
            if (HeartManager.HeartCount == 0)//退出时心耗光 
            {
                m_map.TryGetValue(NotificationType.退出时心耗光, out pushList);
            }
            else if (totalStageFaileQuit >= 3)
            {
                if (LocalUser.Current.Coins > 100)
                {
                    m_map.TryGetValue(NotificationType.连续失败3次_金币大于100, out pushList);
                }
                else
                {
                    // Reached only with 100 coins or fewer, so the coin type always wins when both
                    // coins and items are present.
                    if (GameUserItemManager.Instance.GetBagItems().Count > 1)
                    {
                        m_map.TryGetValue(NotificationType.连续失败3次_道具大于1, out pushList);
                    }
                    else
                    {
                        m_map.TryGetValue(NotificationType.连续失败3次_没有金币和道具, out pushList);
                    }
                }

            }
            else if (LocalUser.Current.StageAvailableCount <= 3)
            {
                // Splits the first three stages by whether the player has ever quit a stage.
                if (totalStageQuitCount > 0)
                {
                    m_map.TryGetValue(NotificationType.前3关中退出, out pushList);
                }
                else
                {
                    m_map.TryGetValue(NotificationType.前3关间退出, out pushList);
                }
            }
            else if (LocalUser.Current.StageAvailableCount <= 15)
            {
                // Stage tiers are upper bounds checked in order. With StageAvailableCount 20, the
                // 15 check fails and the 30 check matches, picking 在16_30关退出. A count above
                // TotalStageCount matches none of them.
                m_map.TryGetValue(NotificationType.在3_15关退出, out pushList);
            }
            else if (LocalUser.Current.StageAvailableCount <= 30)
            {
                m_map.TryGetValue(NotificationType.在16_30关退出, out pushList);
            }
            else if (LocalUser.Current.StageAvailableCount <= 60)
            {
                m_map.TryGetValue(NotificationType.在31_60关退出, out pushList);
            }
            else if (LocalUser.Current.StageAvailableCount < CapsConfig.TotalStageCount)
            {
                m_map.TryGetValue(NotificationType.在61_最后一关退出, out pushList);
            }
            else if (LocalUser.Current.StageAvailableCount == CapsConfig.TotalStageCount)
            {
                m_map.TryGetValue(NotificationType.通关提醒, out pushList);
            }
        }

        if (pushList == null || pushList.Count <= 0)
        {
            return;
        }
        List<NotificationItem> list = new List<NotificationItem>();
        for (int i = 0; i < pushList.Count; i++)
        {
            if (pushList[i] == null)
            {
                continue;
            }
            var tnContent = string.Empty;
            // Trigger time is fixed now from the template's day and second offsets, using
            // GetPushTime's noon or evening rule.
            var pushTime = GetPushTime(pushList[i].AlertDay, pushList[i].AlertSecond);
            NotificationItem newItem = new NotificationItem();
            newItem.AlertDay = pushList[i].AlertDay;
            newItem.AlertSecond = pushList[i].AlertSecond;
            newItem.NotificationType = pushList[i].NotificationType;
            newItem.PushType = pushList[i].PushType;
            newItem.Rewards = pushList[i].Rewards;
            newItem.TriggerTime = pushTime;
            newItem.Id  = Guid.NewGuid().ToString().GetHashCode();
            bool isAdd = false;

            // Only types 2, 3 and 4 set isAdd; any other type is logged but not kept in the saved
            // list.
            if (pushList[i].PushType == 1)
            {

                tnContent = pushList[i].Content;
            }
            else if (pushList[i].PushType == 2)
            {

                // Next(1, 6) gives 1 to 5, which is formatted into the text.
                newItem.TmpValue = r.Next(1, 6);
                tnContent = string.Format(pushList[i].Content, newItem.TmpValue);
                isAdd = true;
            }
            else if (pushList[i].PushType == 3 && CloudLoginManager.Instance.CurrentUser != null)
            {

                // Needs a signed-in user with fewer than 20 friends. The 50 minus count bound is
                // therefore at least 31, so the result is always Next(1, 4), from 1 to 3. With 5
                // friends, min(45, 2) gives 2.
                if (CloudLoginManager.Instance.CurrentUser.Friends != null && CloudLoginManager.Instance.CurrentUser.Friends.Count < 20)
                {
                    newItem.TmpValue = Math.Min(50 - CloudLoginManager.Instance.CurrentUser.Friends.Count, r.Next(1, 4));
                    tnContent = string.Format(pushList[i].Content, newItem.TmpValue);
                    isAdd = true;
                }
            }
            else if (pushList[i].PushType == 4)
            {
                tnContent = pushList[i].Content;
                isAdd = true;
            }

            if (isAdd)
            {
                newItem.Content = tnContent;
                list.Add(newItem);
            }
            Debug.Log("[Notification] Trigger Time:" +newItem.TriggerTime+" type:"+newItem.NotificationType+" pushType:"+newItem.PushType);

        }
        // Overwrites any earlier saved list; if nothing qualified, the previous save is left as it
        // was.
        if (list.Count > 0)
        {
            string save = JsonConvert.SerializeObject(list);
            DB.SetString("SaveNotification", save);
        }

    }

    /// <summary>
    /// Must run after PushNotification for PopNotification to see the new copies, because
    /// PushNotification only writes DB.
    /// </summary>
    public void LoadPushNotification()
    {
        m_pushedNotifications = JsonConvert.DeserializeObject<List<NotificationItem>>(DB.GetString("SaveNotification"));

    }

    public void PopNotification()
    {
        if (!DB.HasKey("SaveNotification"))
        {
            return;
        }
        // Among the copies whose trigger time has passed, takes the one with the largest AlertDay;
        // if none is due yet, nothing changes and the save is kept.
        var item = m_pushedNotifications.OrderByDescending(p => p.AlertDay).FirstOrDefault(p => DateTime.Now >= p.TriggerTime);

        if (item != null)
        {
            // Deleting the key before granting means each saved list pays out at most once, even
            // if the grant below fails.
            DB.DeleteKey("SaveNotification");

            if (item.PushType == 4)
            {
                DoPopNotification(item);
            }
            else if (item.PushType == 2 && CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
            {
                //增加赞
                CloudLoginManager.Instance.CurrentUser.PublicData.Sentiment += item.TmpValue;
            }
            //增加好友
            else if (item.PushType == 3 && CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
            {
                // Fetches nominated users and sends a friend request on the player's behalf to the
                // first TmpValue of them. Each request first loads that user's info and is sent
                // from its callback. A failed fetch does nothing.
                CloudStore.Instance.GetNominationFriends((users) =>
                {
                    var friends = users.Take(item.TmpValue).ToList();
                    for (int i = 0; i < friends.Count; i++)
                    {
                        CloudStore.Instance.GetOtherUserInfo(friends[i].UserId, false, (u) =>
                        {
                            CloudStore.Instance.UploadGameMessage(u, CloudLoginManager.Instance.CurrentUser.UserId, KiiMsgType.SendFriendRequest);
                        });
                    }
                }, () =>
                {
                });
            }
        }
    }
    /// <summary>
    /// 弹出通知后提醒游戏更新
    /// </summary>
    /// <param name="item"></param>
    protected virtual void DoPopNotification(NotificationItem item)
    {

    }


    public void OnUpdate()
    {
    }


    /// <summary>
    /// Clears every alarm the native receiver holds, on Android only.
    /// </summary>
    public void RemoveAllLocalNotifications()
    {
        try
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                Debug.Log("Clear notification---------------------------------------");
                using (AndroidJavaObject jo = new AndroidJavaObject("com.landetro.notification.AlarmReceiver"))
                {
                    jo.CallStatic("ClearAll");
                }
            }
        }
        catch (Exception e)
        {
            LogException(e.Message);
        }
    }

    /// <summary>
    /// Converts the target date into whole seconds from now, cut down toward zero: a date 90.7 s
    /// ahead gives 90. It registers the alarm with the app's product name, the text and a repeat
    /// flag that is true when repetition is above 0.
    /// </summary>
    public void AddLocalNotifications(int id, string str, DateTime date, int repetition = 0)
    {
        try
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                using (AndroidJavaObject jo = new AndroidJavaObject("com.landetro.notification.AlarmReceiver"))
                {
                    int seconds = (int)(date - System.DateTime.Now).TotalSeconds;
                    jo.CallStatic("Register", id, string.Empty, Application.productName, str, seconds, repetition > 0 ? true : false);
                }
            }
        }
        catch (Exception e)
        {
            LogException(e.Message);
        }
    }

    /// <summary>
    /// Logs only the message text; the stack trace of the caught exception is not kept.
    /// </summary>
    private void LogException(string exception)
    {
        Debug.LogError(exception);
    }
}
