/*
 * Kind of a message one player sends another (CloudMessageData.MsgType).
 */
public enum KiiMsgType
{
    AskHeart,
    SendAskHeart,
    SendGiftHeart,
    SendFriendRequest,
    AskUnLockHelp,
    AgreeUnLockHelp,
    AskReduceRiddleTime,
    SendReduceRiddleTime
}
