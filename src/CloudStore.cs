/*
 * The game's data on the cloud server besides the player's own profile: server game info and
 * notices, the player's public data, friends and messages, level scores, level and challenge
 * comments, challenge rooms, daily and weekly challenge ranks and purchase records. Each kind lives
 * in an app bucket and is read with bucket queries; a record that belongs to a player names that
 * player in its UserId field. Challenge scores are packed as progress * 10000000 + score and level
 * scores as stars * 10000000 + score, so one descending sort ranks both parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public class CloudStore
{
    public const int CloudFriendMaxNum = 20;

    private const int RoomSize = 100;
    private const int PackBase = 10000000;
    private const float MessageRefreshInterval = 60f;

    public static CloudStore Instance;

    public static bool isInitFinished;

    private float m_lastMessageTime;

    public CloudStore()
    {
        Instance = this;
        isInitFinished = false;
        LocalNotice = new List<NoticeItem>();
        CurrLevelChallengeRankList = new List<CloudChallenge>();
        ChallengeWeekList = new List<CloudChallengeMonthData>();

        if (GameEnviroment.Instance.OffLineMode)
        {
            isInitFinished = true;
        }
        else
        {
            LoadGameInfo();
        }
    }

    public CloudGameUser CurrentUser
    {
        get { return CloudLoginManager.Instance.CurrentUser; }
    }

    /// <summary>
    /// The server's game info, or null while it is not loaded.
    /// </summary>
    public GameInfo ServerInfo { get; private set; }

    public List<NoticeItem> LocalNotice { get; private set; }

    public List<CloudChallenge> CurrLevelChallengeRankList { get; private set; }

    public List<CloudChallengeMonthData> ChallengeWeekList { get; private set; }

    public int ChallengeWeekRank { get; set; }

    private bool IsLogined
    {
        get { return CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess; }
    }

    private string Today
    {
        get { return GlobalVars.ServerTime.ToChallengeDay(); }
    }

    public void Update()
    {
        if (IsLogined && Timer.GetSysTimeSinceStartUp() - m_lastMessageTime > MessageRefreshInterval)
        {
            m_lastMessageTime = Timer.GetSysTimeSinceStartUp();
            RefreshMessages(null);
        }
    }

    #region helpers
    private static CloudQuery NewQuery(CloudClause clause, string sortDesc = null, int limit = 0)
    {
        var query = new CloudQuery(clause);
        if (sortDesc != null)
        {
            query.SortByDesc(sortDesc);
        }
        query.Limit = limit;
        return query;
    }

    /// <summary>
    /// Runs a query on an app bucket; onError runs instead of callback when the request fails.
    /// </summary>
    private static void Query(string bucket, CloudQuery query, Action<List<CloudObject>> callback, Action onError = null)
    {
        new CloudBucket(bucket).Query(query, (list, state) =>
        {
            if (list != null)
            {
                callback(list);
            }
            else if (onError != null)
            {
                onError();
            }
        });
    }

    /// <summary>
    /// Gives the first record that matches, or a new unsaved record of the bucket when none does.
    /// </summary>
    private static void FindOrCreate(string bucket, CloudClause clause, Action<CloudObject> callback, Action onError = null)
    {
        Query(bucket, NewQuery(clause, null, 1), list =>
        {
            callback(list.Count > 0 ? list[0] : new CloudBucket(bucket).CreateNewObj());
        }, onError);
    }

    private static T Bind<T>(CloudObject obj, bool isNew) where T : CloudObject, new()
    {
        T data = new T();
        data.LoadFromCloudObject(obj, isNew);
        return data;
    }

    private static Action<CloudObject, CloudRequestState> Result(Action onSuccess, Action onError)
    {
        return (obj, state) =>
        {
            if (state.ResponseSuccess)
            {
                if (onSuccess != null)
                    onSuccess();
            }
            else if (onError != null)
            {
                onError();
            }
        };
    }
    #endregion

    #region game info
    private void LoadGameInfo()
    {
        var query = new CloudQuery();
        query.SortByDesc("_created");
        query.Limit = 1;
        Query("GameInfo", query, list =>
        {
            if (list.Count > 0)
            {
                GameInfo info = new GameInfo(list[0]);
                ServerInfo = info;
                info.InitAsync();
                CheckVersion(info.Version);
                info.DownLoadBody(() =>
                {
                    CloudLoginManager.Instance.ApplyRollBack();
                    DateTime now = GlobalVars.ServerTime;
                    int version = GameEnviroment.Instance.clientVersionNumber;
                    LocalNotice = info.Notices.Where(p => p.StartDate <= now && now <= p.EndDate
                        && p.LowVersion <= version && (p.HighVersion == 0 || version <= p.HighVersion)).ToList();
                });
            }
            isInitFinished = true;
        }, () => isInitFinished = true);
    }

    /// <summary>
    /// Stores the newest version for this channel where MapPopManager and UINewVersion look for it.
    /// Clients older than its LowVersion must update, and are banned when the entry says so.
    /// </summary>
    private void CheckVersion(List<GameVersion> versions)
    {
        GameVersion version = versions.FirstOrDefault(p => string.IsNullOrEmpty(p.VersionChannel) || p.VersionChannel == GameEnviroment.Instance.ChannelName);
        if (version == null)
            return;

        bool tooOld = GameEnviroment.Instance.clientVersionNumber < version.LowVersion;
        DB.SetString("NewVersion", version.LatestVersion.ToString());
        DB.SetString("NewVersionUrl", version.DownLoadUrl);
        DB.SetString("NewVersionContents", version.UpdateContent);
        DB.SetInt("ForceUpdate", version.ForceUpdate > 0 || tooOld ? 1 : 0);
        DB.SetInt("BanClient", version.Ban > 0 && tooOld ? 1 : 0);
    }
    #endregion

    #region user data, friends and messages
    /// <summary>
    /// Loads the signed-in player's public data, friends and messages; callback gets whether all
    /// three arrived.
    /// </summary>
    public void LoadUserDatas(Action<bool> callback)
    {
        int waiting = 3;
        bool success = true;
        Action<bool> done = ok =>
        {
            success &= ok;
            if (--waiting == 0)
                callback(success);
        };

        LoadPublicData(CurrentUser, done);
        Query("Friends", NewQuery(CloudClause.Equals("UserId", CurrentUser.UserId)), list =>
        {
            CurrentUser.Friends = list.Select(p => Bind<CloudFriendData>(p, false)).ToList();
            done(true);
        }, () => done(false));
        RefreshMessages(done);
    }

    public void LoadPublicData(CloudGameUser user, Action<bool> callback)
    {
        var clause = CloudClause.And(CloudClause.Equals("UserId", user.UserId), CloudClause.Equals("DataType", (int)UserDataType.SpeechData));
        Query("UserShareData", NewQuery(clause, null, 1), list =>
        {
            user.SetShareDataBucket(new CloudBucket("UserShareData"));
            user.PublicData["UserId"] = user.UserId;
            if (list.Count > 0)
            {
                user.PublicData.LoadFromCloudObject(list[0], false);
            }
            callback(true);
        }, () => callback(false));
    }

    private void RefreshMessages(Action<bool> callback)
    {
        var clause = CloudClause.And(CloudClause.Equals("ToUserId", CurrentUser.UserId), CloudClause.Equals("IsRead", false));
        Query("GameMessage", NewQuery(clause, "_created"), list =>
        {
            CurrentUser.Messages = list.Select(p => new CloudMessageData(p)).ToList();
            if (callback != null)
                callback(true);
        }, () =>
        {
            if (callback != null)
                callback(false);
        });
    }

    /// <summary>
    /// Loads another player's profile and public data. Week ranks name players by account, so an
    /// id that matches no user is tried as an account name too.
    /// </summary>
    public void GetOtherUserInfo(string userId, bool synRankingToServer, Action<CloudGameUser> callback, Action onError = null)
    {
        var user = new CloudGameUser();
        user.UserId = userId;
        LoadOtherUser(user, callback, () =>
        {
            var byAccount = new CloudGameUser();
            byAccount.Account = userId;
            LoadOtherUser(byAccount, callback, onError);
        });
    }

    private void LoadOtherUser(CloudGameUser user, Action<CloudGameUser> callback, Action onError)
    {
        user.Refresh((u, state) =>
        {
            if (!state.ResponseSuccess)
            {
                if (onError != null)
                    onError();
                return;
            }
            LoadPublicData(user, ok =>
            {
                if (ok)
                    callback(user);
                else if (onError != null)
                    onError();
            });
        });
    }

    public CloudFriendData GetFriend(string userId)
    {
        return CurrentUser.Friends.FirstOrDefault(p => p.FriendUserId == userId);
    }

    private static void FillFriend(CloudFriendData data, CloudGameUser user)
    {
        data.FriendUserId = user.UserId;
        data.DisplayName = user.DisplayName;
        data.HeadUrl = user.HeadUrl;
        data.AvailabeStage = user.AvailabeStage;
        data.FinishedStage = user.FinishedStageCount;
        data.TotalStars = user.TotalStar;
        data.Stars = user.Stars;
        data.Scores = user.Scores;
        data.LastLoginTime = user.LoginTime;
    }

    private static CloudFriendData NewFriend(string ownerId, CloudGameUser friend)
    {
        var data = Bind<CloudFriendData>(new CloudBucket("Friends").CreateNewObj(), true);
        data["UserId"] = ownerId;
        FillFriend(data, friend);
        return data;
    }

    /// <summary>
    /// Makes two players friends of each other, as when a friend request is accepted.
    /// </summary>
    public void AddFriend(string friendUserId, Action onSuccess, Action onError)
    {
        if (GetFriend(friendUserId) != null)
        {
            if (onSuccess != null)
                onSuccess();
            return;
        }
        GetOtherUserInfo(friendUserId, false, friend =>
        {
            var mine = NewFriend(CurrentUser.UserId, friend);
            mine.Save(Result(() =>
            {
                CurrentUser.Friends.Add(mine);
                if (onSuccess != null)
                    onSuccess();
            }, onError));
            NewFriend(friend.UserId, CurrentUser).Save();
        }, onError);
    }

    public void DeleteFriend(string friendUserId, Action callback)
    {
        CurrentUser.Friends.RemoveAll(p => p.FriendUserId == friendUserId);
        // Value5 is where CloudFriendData keeps FriendUserId.
        var clause = CloudClause.Or(
            CloudClause.And(CloudClause.Equals("UserId", CurrentUser.UserId), CloudClause.Equals("Value5", friendUserId)),
            CloudClause.And(CloudClause.Equals("UserId", friendUserId), CloudClause.Equals("Value5", CurrentUser.UserId)));
        Query("Friends", NewQuery(clause), list =>
        {
            int waiting = list.Count;
            if (waiting == 0 && callback != null)
                callback();
            foreach (var obj in list)
            {
                obj.Delete((d, state) =>
                {
                    if (--waiting == 0 && callback != null)
                        callback();
                });
            }
        });
    }

    /// <summary>
    /// Copies each friend's current progress from their profile into the friend list.
    /// </summary>
    public void SyncFriendsDatas()
    {
        if (!IsLogined)
            return;
        foreach (var friend in CurrentUser.Friends.ToList())
        {
            GetOtherUserInfo(friend.FriendUserId, false, user =>
            {
                FillFriend(friend, user);
                friend.Save();
            });
        }
    }

    /// <summary>
    /// Players near this player's stage who are not friends yet, read from the records that
    /// CloudLoginManager.RefreshFriendsNomination keeps.
    /// </summary>
    public void GetNominationFriends(Action<List<CloudFriendNomination>> callback, Action onError)
    {
        int stage = LocalUser.Current.StageAvailableCount;
        var clause = CloudClause.And(CloudClause.GreaterThanOrEqual("AvailabeStage", stage - 20), CloudClause.LessThanOrEqual("AvailabeStage", stage + 20));
        new CloudBucket("FriendNomination").Query<CloudFriendNomination>(NewQuery(clause, "AvailabeStage", 50), (list, objs, state) =>
        {
            if (list == null)
            {
                if (onError != null)
                    onError();
                return;
            }
            callback(list.Where(p => p.UserId != CurrentUser.UserId && GetFriend(p.UserId) == null).Take(10).ToList());
        });
    }

    public void SendAddGameFriendRequest(int numberId, Action onSuccess, Action<string> onError)
    {
        var user = new CloudGameUser();
        user.NumberId = numberId;
        user.Refresh((u, state) =>
        {
            if (state.ResponseSuccess)
                UploadGameMessage(u.UserId, KiiMsgType.SendFriendRequest, onSuccess, () => onError("send failed"));
            else
                onError(state.Message);
        });
    }

    public void UploadGameMessage(string toUserId, KiiMsgType type, Action onSuccess = null, Action onError = null, string msgData = "")
    {
        SendMessage(CurrentUser, toUserId, type, msgData, onSuccess, onError);
    }

    /// <summary>
    /// Sends a message in another player's name, as the friend requests that a push notification
    /// promises.
    /// </summary>
    public void UploadGameMessage(CloudGameUser fromUser, string toUserId, KiiMsgType type)
    {
        SendMessage(fromUser, toUserId, type, string.Empty, null, null);
    }

    private void SendMessage(CloudGameUser fromUser, string toUserId, KiiMsgType type, string msgData, Action onSuccess, Action onError)
    {
        if (!IsLogined)
        {
            if (onError != null)
                onError();
            return;
        }
        var msg = new CloudBucket("GameMessage").CreateNewObj();
        msg["ToUserId"] = toUserId;
        msg["FromUserId"] = fromUser.UserId;
        msg["DisplayName"] = fromUser.DisplayName;
        msg["HeadUrl"] = fromUser.HeadUrl;
        msg["MsgType"] = (int)type;
        msg["MsgData"] = msgData ?? string.Empty;
        msg["IsRead"] = false;
        msg.Save(Result(onSuccess, onError));
    }
    #endregion

    #region level scores and comments
    public void UploadLevelData(int level, int score, int star, string tag, Action callback)
    {
        if (!IsLogined)
            return;
        var clause = CloudClause.And(CloudClause.Equals("UserId", CurrentUser.UserId), CloudClause.Equals("Level", level), CloudClause.Equals("Tag", tag));
        FindOrCreate("LevelData", clause, obj =>
        {
            var data = new CloudLevelData(obj);
            int packed = star * PackBase + score;
            if (obj.Has("Score") && data.Score >= packed)
            {
                if (callback != null)
                    callback();
                return;
            }
            data.Score = packed;
            data.Star = star;
            data.Head = CloudLoginManager.Instance.GetUserHeadStr();
            data.DisplayName = CurrentUser.DisplayName;
            data.UserId = CurrentUser.UserId;
            data.Level = level;
            data.Tag = tag;
            data.Save(callback);
        });
    }

    public void GetLevelScoreData(int level, string tag, Action<List<CloudLevelData>> callback, Action onError)
    {
        var clause = CloudClause.And(CloudClause.Equals("Level", level), CloudClause.Equals("Tag", tag));
        Query("LevelData", NewQuery(clause, "Score", 20), list =>
        {
            callback(list.Select(p => new CloudLevelData(p)).ToList());
        }, onError ?? (() => callback(new List<CloudLevelData>())));
    }

    public void GetStageCommentCount(int level, Action<int> callback, Action onError)
    {
        new CloudBucket("StageComment").Count(NewQuery(CloudClause.Equals("Level", level)), (count, state) =>
        {
            if (state.ResponseSuccess)
                callback(count);
            else if (onError != null)
                onError();
        });
    }

    public void GetStageComment(int level, int targetNum, Action<List<CloudCommentData>> callback, Action onError)
    {
        Query("StageComment", NewQuery(CloudClause.Equals("Level", level), "Sentiment", targetNum), list =>
        {
            callback(list.Select(p => new CloudCommentData(p)).ToList());
        }, onError);
    }

    public void GetAllStageComment(int level, Action<List<CloudCommentData>> callback, Action onError)
    {
        GetStageComment(level, 0, callback, onError);
    }

    public void SentimentComment(int level, string commentId)
    {
        Query("StageComment", NewQuery(CloudClause.Equals("_id", commentId), null, 1), list =>
        {
            if (list.Count > 0)
            {
                var comment = new CloudCommentData(list[0]);
                comment.Sentiment++;
                comment.Save();
            }
        });
    }

    private CloudObject NewComment(string bucket, string comment)
    {
        var obj = new CloudBucket(bucket).CreateNewObj();
        obj["UserId"] = CurrentUser.UserId;
        obj["DisplayName"] = CurrentUser.DisplayName;
        obj["HeadUrl"] = CloudLoginManager.Instance.GetUserHeadStr();
        obj["Comment"] = comment;
        obj["Sentiment"] = 0;
        obj["CommentState"] = 0;
        return obj;
    }

    /// <summary>
    /// Saves the comment, then hands back all comments of the level.
    /// </summary>
    public void UploadStageComment(string comment, int level, Action<List<CloudCommentData>> onSuccess, Action onError)
    {
        if (!IsLogined)
        {
            if (onError != null)
                onError();
            return;
        }
        var obj = NewComment("StageComment", comment);
        obj["Level"] = level;
        obj.Save(Result(() => GetAllStageComment(level, onSuccess, onError), onError));
    }

    /// <summary>
    /// Today's comments in the room, newest first; they also become ChallengeManager.Comments.
    /// </summary>
    public void GetChallangeComments(int roomId, Action<List<CloudCommentData>> callback)
    {
        var clause = CloudClause.And(CloudClause.Equals("RoomId", roomId), CloudClause.Equals("ChallengeDay", Today));
        Query("ChallengeComment", NewQuery(clause, "_created", 20), list =>
        {
            ChallengeManager.Comments = list.Select(p => new CloudCommentData(p)).ToList();
            callback(ChallengeManager.Comments);
        }, () => callback(new List<CloudCommentData>()));
    }

    public void UploadChallangeComment(string comment, int roomId, int rank, int score, Action onSuccess, Action onError)
    {
        if (!IsLogined)
        {
            if (onError != null)
                onError();
            return;
        }
        var obj = NewComment("ChallengeComment", comment);
        obj["RoomId"] = roomId;
        obj["ChallengeDay"] = Today;
        obj["Rank"] = rank;
        obj["Score"] = score;
        obj.Save(Result(() =>
        {
            ChallengeManager.Comments.Insert(0, new CloudCommentData(obj));
            if (onSuccess != null)
                onSuccess();
        }, onError));
    }
    #endregion

    #region challenge
    /// <summary>
    /// Keeps the player's best result of the day in the Challenge bucket; the first result of a
    /// day also counts one more challenge day in the profile.
    /// </summary>
    public void UploadChallengeData(int score, int progress, DateTime time, bool refreshRank)
    {
        if (!IsLogined)
            return;
        string day = time.ToChallengeDay();
        int packed = progress * PackBase + score;
        var clause = CloudClause.And(CloudClause.Equals("UserId", CurrentUser.UserId), CloudClause.Equals("ChallengeDay", day));
        FindOrCreate("Challenge", clause, obj =>
        {
            if (string.IsNullOrEmpty(obj.Id))
            {
                CurrentUser["ChallengeCount"] = CurrentUser.ChallengeCount + 1;
            }
            else if (obj.Get<int>("ChallengeScore") >= packed)
            {
                return;
            }
            obj["UserId"] = CurrentUser.UserId;
            obj["RoomId"] = CurrentUser.ChallengeRoomId;
            obj["ChallengeDay"] = day;
            obj["ChallengeScore"] = packed;
            obj["ChallengeLevel"] = progress;
            obj["ChallengeName"] = CurrentUser.DisplayName;
            obj["HeadUrl"] = CloudLoginManager.Instance.GetUserHeadStr();
            obj.Save();

            CurrentUser.ChallengeDay = day;
            CurrentUser.ChallengeLevel = progress;
            CurrentUser.ChallengeScore = score;
            CloudLoginManager.Instance.UploadUserData();
            if (refreshRank)
                GetChallengeLevelScoreRankList(progress, score, true);
        });
    }

    /// <summary>
    /// The rooms, and the ranked results in the player's room on the player's challenge day:
    /// callback gets the number of players, the player's rank (0 when absent), the ranks and the
    /// rooms. The rank of a finished day is the profile's ChallengeRank, which the daily reward
    /// is paid by.
    /// </summary>
    public void GetChallengeList(Action<int, int, List<CloudChallenge>, List<CloudRoom>> callback, Action onError)
    {
        string day = string.IsNullOrEmpty(CurrentUser.ChallengeDay) ? Today : CurrentUser.ChallengeDay;
        new CloudBucket("ChallengeRoom").Query<CloudRoom>(null, (rooms, objs, state) =>
        {
            if (rooms == null)
            {
                onError();
                return;
            }
            var clause = CloudClause.And(CloudClause.Equals("RoomId", CurrentUser.ChallengeRoomId), CloudClause.Equals("ChallengeDay", day));
            Query("Challenge", NewQuery(clause, "ChallengeScore"), list =>
            {
                var ranks = list.Select(p => new CloudChallenge(p)).ToList();
                int rank = ranks.FindIndex(p => p.UserId == CurrentUser.UserId) + 1;
                if (day != Today)
                    CurrentUser.ChallengeRank = rank;
                callback(ranks.Count, rank, ranks, rooms);
            }, onError);
        });
    }

    /// <summary>
    /// Fills CurrLevelChallengeRankList with today's results at or above the given progress and
    /// score, in the player's room or in all rooms.
    /// </summary>
    public void GetChallengeLevelScoreRankList(int progress, int score, bool inMyRoom)
    {
        var clause = CloudClause.And(CloudClause.Equals("ChallengeDay", Today), CloudClause.GreaterThanOrEqual("ChallengeScore", progress * PackBase + score));
        if (inMyRoom)
        {
            clause = CloudClause.And(clause, CloudClause.Equals("RoomId", CurrentUser.ChallengeRoomId));
        }
        Query("Challenge", NewQuery(clause, "ChallengeScore"), list =>
        {
            CurrLevelChallengeRankList = list.Select(p => new CloudChallenge(p)).ToList();
        });
    }

    public void ChangeChallengeRoom(int roomId, Action onSuccess, Action onError)
    {
        int oldRoomId = CurrentUser.ChallengeRoomId;
        var clause = CloudClause.InWithIntValue("RoomId", roomId, oldRoomId);
        Query("ChallengeRoom", NewQuery(clause), list =>
        {
            CloudObject room = list.FirstOrDefault(p => p.Get<int>("RoomId") == roomId);
            if (room == null)
            {
                onError();
                return;
            }
            CloudObject oldRoom = list.FirstOrDefault(p => p.Get<int>("RoomId") == oldRoomId);
            if (oldRoom != null && oldRoomId != roomId)
            {
                oldRoom["UserCount"] = oldRoom.Get<int>("UserCount") - 1;
                oldRoom["EmptyPosition"] = oldRoom.Get<int>("EmptyPosition") + 1;
                oldRoom.Save();
            }
            room["UserCount"] = room.Get<int>("UserCount") + 1;
            room["EmptyPosition"] = room.Get<int>("EmptyPosition") - 1;
            room.Save();

            CurrentUser.ChallengeRoomId = roomId;
            CloudLoginManager.Instance.UploadUserData(onSuccess, onError);
        }, onError);
    }

    /// <summary>
    /// Joins the open room with the most free places, opening a new room when none has more than
    /// ten.
    /// </summary>
    public void AutoJoinRoom(Action onSuccess, Action onError)
    {
        Query("ChallengeRoom", NewQuery(null, "RoomId"), list =>
        {
            CloudObject room = list.Where(p => p.Get<int>("State") == 1 && p.Get<int>("EmptyPosition") > 10)
                .OrderByDescending(p => p.Get<int>("EmptyPosition")).FirstOrDefault();
            if (room != null)
            {
                ChangeChallengeRoom(room.Get<int>("RoomId"), onSuccess, onError);
                return;
            }
            int roomId = list.Count > 0 ? list[0].Get<int>("RoomId") + 1 : 1;
            room = new CloudBucket("ChallengeRoom").CreateNewObj();
            room["RoomId"] = roomId;
            room["RoomName"] = roomId.ToString();
            room["State"] = 1;
            room["UserCount"] = 0;
            room["EmptyPosition"] = RoomSize;
            room["ChallengeDay"] = Today;
            room.Save(Result(() => ChangeChallengeRoom(roomId, onSuccess, onError), onError));
        }, onError);
    }

    /// <summary>
    /// Marks the finished challenge day's reward as taken, which also starts a new challenge day.
    /// </summary>
    public void GetChallengeReward(Action onSuccess, Action onError)
    {
        if (!IsLogined)
        {
            onError();
            return;
        }
        CurrentUser.ChallengeRank = RankManager.Singleton.MyRank;
        CurrentUser.ChallengeLevel = -1;
        CurrentUser.ChallengeScore = 0;
        CurrentUser.ChallengeDay = Today;
        CloudLoginManager.Instance.UploadUserData(onSuccess, onError);
    }

    /// <summary>
    /// Writes the player's reputation into this week's rank list, where players are named by
    /// account.
    /// </summary>
    public void UploadMonthChallengeData(bool forceUpload)
    {
        if (!IsLogined)
            return;
        DateTime now = GlobalVars.ServerTime;
        var clause = CloudClause.And(CloudClause.Equals("UserId", CurrentUser.Account), CloudClause.Equals("Year", now.Year), CloudClause.Equals("Week", now.WeekOfYear()));
        FindOrCreate("ChallengeWeek", clause, obj =>
        {
            if (!forceUpload && obj.Get<int>("Reputation") == LocalUser.Current.Reputation)
                return;
            obj["Year"] = now.Year;
            obj["Week"] = now.WeekOfYear();
            obj["Reputation"] = LocalUser.Current.Reputation;
            var data = new CloudChallengeMonthData(obj);
            data.UserName = CurrentUser.DisplayName;
            data.Head = CloudLoginManager.Instance.GetUserHeadStr();
            data.UserId = CurrentUser.Account;
            data.Save();
        });
    }

    public void GetChallengeWeekRank(int week, Action onSuccess, Action onError)
    {
        var clause = CloudClause.And(CloudClause.Equals("Year", GlobalVars.ServerTime.Year), CloudClause.Equals("Week", week));
        Query("ChallengeWeek", NewQuery(clause, "Reputation", 100), list =>
        {
            ChallengeWeekList = list.Select(p => new CloudChallengeMonthData(p)).ToList();
            onSuccess();
        }, onError);
    }
    #endregion

    public void SavePurchased(int verified, string receipt)
    {
        if (!IsLogined)
            return;
        var obj = new CloudBucket("Purchase").CreateNewObj();
        obj["UserId"] = CurrentUser.UserId;
        obj["Verified"] = verified;
        obj["Receipt"] = receipt;
        obj.Save();
    }

    /// <summary>
    /// Deletes the locally saved value of every synced LocalUser field, so the next local load
    /// starts from scratch.
    /// </summary>
    public void ClearLocalProgress()
    {
        foreach (FieldInfo field in typeof(LocalUser).GetFields())
        {
            if (field.GetCustomAttributes(typeof(CloudSyncFlag), false).Length > 0)
            {
                DB.DeleteKey(field.Name);
            }
        }
    }
}
