/*
 * Fetches, selects, rates and posts player comments on levels and challenges through CloudStore,
 * and keeps per-device state in DB. One instance lives in Singleton, and the constructor refuses a
 * second one. Level comments are picked best-rated first, and each is shown once per device.
 * Challenge comments are indexed by progress: they are fetched fresh at progress 0 and otherwise
 * read from ChallengeManager.Comments. Comment reads and posts report their results through
 * callbacks.
 */
using System.Collections.Generic;
using System.Linq;

public class LevelCommentManager : BaseManager
{
    public static LevelCommentManager Singleton { get; private set; }

    public override void Reload()
    {
        // Singleton must be cleared before constructing, or the constructor throws.
        Singleton = null;
        new LevelCommentManager();
    }

    /// <summary>
    /// Ids of comments this device has rated. Each Sentiment call writes the whole set to DB.
    /// </summary>
    HashSet<string> m_sentimentedComments = new HashSet<string>();
    HashSet<string> m_defaultChallengeComments = new HashSet<string>();

    int[] m_levelCommentScores;
    readonly int DEFAULT_CHALLENGE_COMMENT_COUNT = 5;
    /// <summary>
    /// Set by CommentChallenge. It makes the next progress-0 GetChallengeComment use the cached
    /// ChallengeManager.Comments once instead of fetching.
    /// </summary>
    bool m_isSkipRefreshChallengeComment;

    public LevelCommentManager()
    {
        if (Singleton != null)
            throw new System.Exception();

        Singleton = this;
        OnCreate();
    }

    public void OnCreate()
    {
        m_levelCommentScores = new int[CapsConfig.TotalStageCount];
    }

    static System.Action apk;

    public void GetCommentNum(int level, System.Action<int> callback)
    {
        // A failed count request calls an empty handler, so callback is never invoked in that
        // case.
        CloudStore.Instance.GetStageCommentCount(level, callback,()=>{});
    }

    public void GetCommentList(int level, int targetNum, System.Action<List<CloudCommentData>> callback)
    {
        CloudStore.Instance.GetStageComment(level, targetNum, (data) => callback(data), null);
    }

    /// <summary>
    /// The ids already shown are kept in DB under a per-level key. The cloud list is sorted by
    /// Sentiment, highest first, and the first unseen comment is returned and its id saved. For
    /// example, with a already seen and sentiments a 5, b 3 and c 9, successive calls return c,
    /// then b, then the empty placeholder. onError runs only when the cloud request fails.
    /// </summary>
    public void GetLevelComment(int level, System.Action<CloudCommentData> callback, System.Action onError = null)
    {
        var commentedStr = DB.GetStringArray("LevelCommentShowdComments" + level);
        HashSet<string> showedComments = new HashSet<string>();
        for (int i = 0; i < commentedStr.Length; i++)
        {
            showedComments.Add(commentedStr[i]);
        }

        CloudStore.Instance.GetAllStageComment(level, (System.Collections.Generic.List<CloudCommentData> data) =>
        {
            if (data == null || data.Count == 0)
            {
                _ReturnEmptyComment(callback);
                return;
            }

            string[] saveArray = null;
            int index = 0;
            List<CloudCommentData> dataOrder = null;
            // Sorting and selection run in the first delegate, and the result is delivered in the
            // second. saveArray stays null when every comment has already been shown.
            Match3Application.Singleton.RunAsync(() =>
            {
                dataOrder = data.OrderByDescending(p => p.Sentiment).ToList();
                for (int i = 0; i < dataOrder.Count; i++)
                {
                    if (!showedComments.Contains(dataOrder[i].Id))
                    {
                        showedComments.Add(dataOrder[i].Id);
                        saveArray = showedComments.ToArray();
                        index = i;
                        break;
                    }
                }
            }, () =>
            {
                if (saveArray != null)
                {
                    callback(dataOrder[index]);
                    DB.SetStringArray("LevelCommentShowdComments" + level, saveArray);
                }
                else
                {
                    _ReturnEmptyComment(callback);
                }
            });

        }, () =>
        {
            if (onError != null)
                onError();
        });
    }

    /// <summary>
    /// Placeholder with localized text and a default author name, used when nothing is left to
    /// show.
    /// </summary>
    void _ReturnEmptyComment(System.Action<CloudCommentData> callback)
    {
        CloudCommentData data = new CloudCommentData();
        data.Comment = Localization.Get("LevelCommentEmpty");
        data.DisplayName = Localization.Get("LevelCommentDefaultName");
        callback(data);
    }

    /// <summary>
    /// progress indexes the room's comment list, and an index past the end yields a localized
    /// placeholder.
    /// </summary>
    public void GetChallengeComment(int progress, System.Action<CloudCommentData> callback)
    {
        if (progress == 0 && !m_isSkipRefreshChallengeComment)
        {
            CloudStore.Instance.GetChallangeComments(CloudLoginManager.Instance.CurrentUser.ChallengeRoomId, (data) =>
            {
                if (progress >= data.Count)
                    _ReturnEmptyChallegeComment(callback);
                else
                    callback(data[progress]);
            });
            return;
        }
        else
        {
            // The skip flag lasts for a single progress-0 call.
            if (progress == 0)
                m_isSkipRefreshChallengeComment = false;

            if (ChallengeManager.Comments == null || progress >= ChallengeManager.Comments.Count)
                _ReturnEmptyChallegeComment(callback);
            else
                callback(ChallengeManager.Comments[progress]);
            return;
        }
    }

    void _ReturnEmptyChallegeComment(System.Action<CloudCommentData> callback)
    {
        CloudCommentData data = new CloudCommentData();
        data.Comment = Localization.Get("LevelCommentChallengeEmpty");

        callback(data);
    }

    public void Sentiment(int level, string commentId)
    {
        CloudStore.Instance.SentimentComment(level, commentId);
        m_sentimentedComments.Add(commentId);
        DB.SetStringArray("LevelCommentSentimentedComments", m_sentimentedComments.ToArray());
    }

    public bool IsSentimented(string id)
    {
        return m_sentimentedComments.Contains(id);
    }

    public void Comment(int level, string commentStr, System.Action<System.Collections.Generic.List<CloudCommentData>> successCallback, System.Action errorCallback)
    {
        CloudStore.Instance.UploadStageComment(commentStr, level, successCallback, errorCallback);
    }

    public void CommentChallenge(string commentStr, int rank, int score, System.Action successCallback, System.Action errorCallback)
    {
        if (!m_defaultChallengeComments.Contains(commentStr))
            m_isSkipRefreshChallengeComment = true;

        CloudStore.Instance.UploadChallangeComment(commentStr, CloudLoginManager.Instance.CurrentUser.ChallengeRoomId,rank,score, successCallback, errorCallback);
    }

    /// <summary>
    /// Returns true only when stage lies within 1 to CapsConfig.TotalStageCount and score reaches
    /// the stage's entry in m_levelCommentScores, which is indexed from zero. Prompts are then
    /// spaced by stage. With a stored last stage of 5, stage 8 or above returns true and is stored,
    /// a stage below 5 returns true without being stored, and stages 5 to 7 return false.
    /// </summary>
    public bool CheckPositiveComment(int stage,int score)
    {
        if (stage < 1 || stage > CapsConfig.TotalStageCount)
            return false;

        if (m_levelCommentScores[stage - 1] > score)
            return false;

        var lastPositiveCommentStage = DB.GetInt("LastLevelCommentStage");

        if (stage > lastPositiveCommentStage + 2)
        {
            DB.SetInt("LastLevelCommentStage", stage);
            return true;
        }
        else if (stage < lastPositiveCommentStage)
        {
            return true;
        }
        else
            return false;
    }

    public bool CheckCommentOpen()
    {
        return false;
    }
}
