/*
 * A message from one player to another, kept in the GameMessage bucket until it is read. Reading
 * one does what it asks: a friend request adds the sender as a friend, a heart gift gives a heart,
 * a request for a heart or for help is answered with a heart or the help.
 */
using System;

public class CloudMessageData
{
    private CloudObject m_data;

    public CloudMessageData(CloudObject data)
    {
        m_data = data;
    }

    public KiiMsgType MsgType
    {
        get { return (KiiMsgType)m_data.Get<int>("MsgType"); }
    }

    public string FromUserId
    {
        get { return m_data.Get<string>("FromUserId"); }
    }

    public string DisplayName
    {
        get { return m_data.Get<string>("DisplayName"); }
    }

    public string HeadUrl
    {
        get { return m_data.Get<string>("HeadUrl"); }
    }

    public string MsgData
    {
        get { return m_data.Get<string>("MsgData"); }
    }

    public bool IsRead
    {
        get { return m_data.Get<bool>("IsRead"); }
    }

    public void Read(Action onSuccess, Action onError)
    {
        switch (MsgType)
        {
            case KiiMsgType.SendFriendRequest:
                CloudStore.Instance.AddFriend(FromUserId, onSuccess, onError);
                break;
            case KiiMsgType.SendGiftHeart:
            case KiiMsgType.SendAskHeart:
                HeartManager.AddHeart(1);
                break;
            case KiiMsgType.AskHeart:
                CloudStore.Instance.UploadGameMessage(FromUserId, KiiMsgType.SendAskHeart);
                break;
            case KiiMsgType.AskUnLockHelp:
                CloudStore.Instance.UploadGameMessage(FromUserId, KiiMsgType.AgreeUnLockHelp, null, null, MsgData);
                break;
            case KiiMsgType.AskReduceRiddleTime:
                CloudStore.Instance.UploadGameMessage(FromUserId, KiiMsgType.SendReduceRiddleTime, null, null, MsgData);
                break;
        }

        m_data["IsRead"] = true;
        m_data.Save((d, state) =>
        {
            if (MsgType == KiiMsgType.SendFriendRequest)
            {
                return;
            }
            if (state.ResponseSuccess)
            {
                if (onSuccess != null)
                    onSuccess();
            }
            else if (onError != null)
            {
                onError();
            }
        });
    }

    public void Delete(Action callback)
    {
        m_data.Delete((d, state) =>
        {
            if (state.ResponseSuccess && callback != null)
            {
                callback();
            }
        });
    }
}
