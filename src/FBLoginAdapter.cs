/*
 * Implements social login through the Facebook Unity SDK, keeping the access token in a static
 * field shared by all instances. Authorize logs in with email permission, holds the token in
 * memory, then requests the user's id, name and picture. The reply is parsed, the id is stored
 * under "FBID", and the login manager receives the profile and moves on, or moves to Failed on any
 * error. The token is persisted with an expiry 45 days ahead only when SaveAuthorizeState is
 * called.
 */
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Facebook.Unity;
using UnityEngine;

public class FBLoginAdapter : SocialLoginAdapter
{
    const string APIUrl = "https://graph.facebook.com/v3.2/";
    /// <summary>
    /// Static, so every instance shares it; the constructor loads it from "FBToken".
    /// </summary>
    private static string Token;


    public FBLoginAdapter()
    {
        Token = DB.GetString("FBToken");
        // The SDK reports completion through OnInitComplete and focus changes through OnHideUnity.
        FB.Init(OnInitComplete, OnHideUnity);
    }

	public void SetToken(String token)
	{
		Token = token;
	}

    void OnError()
    {
        SocialLoginManager.Instance.ChangeSDKState(SocialLoginState.Failed);
    }


    /// <summary>
    /// loginType is unused; cancellation, or an error from either the login or the profile request,
    /// ends in the Failed state.
    /// </summary>
    public override void Authorize(int loginType = 0)
    {
        List<string> permissions = new List<string>();
        permissions.Add("email");
        FB.LogInWithReadPermissions(permissions, result =>
        {
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
            {
                OnError();
                return;
            }
            // Kept in memory only until SaveAuthorizeState writes it.
            SetToken(result.AccessToken.TokenString);
            FB.API("/me?fields=id,name,picture", HttpMethod.GET, me =>
            {
                if (string.IsNullOrEmpty(me.Error))
                    GetMyInfoCallback(me.RawResult);
                else
                    OnError();
            });
        });
    }

    /// <summary>
    /// Clears the stored id and token and the in-memory token, logging any exception instead of
    /// throwing.
    /// </summary>
    public override void CancelAuthorize()
    {
        try
        {
            Debug.Log("-------------------Cancel Login FB-----------------------");
            DB.DeleteKey("FBID");
            DB.DeleteKey("FBToken");
            Token = string.Empty;
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
        }
    }

    public override bool IsAuthorizedValid()
    {
        // A token alone is not enough; the id written by GetMyInfoCallback must also be stored.
        return HasSocialToken() && !string.IsNullOrEmpty(GetSocialLoginID());
    }

    public override void RefreshHead()
    {
        if (IsAuthorizedValid())
        {
        }
    }

    public override void SaveAuthorizeState()
    {
        DB.SetString("FBToken", Token);
        // The expiry is stored as DateTime ticks in text, 45 days after the local time of saving,
        // for IsTokenTimeOut to parse.
        DB.SetString("FBTokenTimeOutDate", DateTime.Now.AddDays(45).Ticks.ToString());
    }

    public override string GetSocialLoginID()
    {
        return DB.GetString("FBID", string.Empty);
    }

    public static void RequestFriendsInsideGame(Action<List<SocialUser>> callback = null)
    {



    }

    void GetMyInfoCallback(string jsondata)
    {
        // Expects id, name and picture.data.url in the reply; a missing field or a different shape
        // throws from the casts or indexers.
        Dictionary<string, object> me = (Dictionary<string, object>)Json.Deserialize(jsondata);
        string id = me["id"].ToString();
        string headUrl = ((Dictionary<string, object>)((Dictionary<string, object>)me["picture"])["data"])["url"].ToString();
        DB.SetString("FBID", id);
        SocialLoginManager.Instance.FillUserData(me["name"].ToString(), id, headUrl, null);
        SocialLoginManager.Instance.ChangeSDKState(SocialLoginState.LoginingToKii);
    }

    // 是否有归属FaceBook的Token
    public bool HasSocialToken()
    {
        // A token that has expired or is close to expiring counts as absent, even when the string
        // is set.
        if (IsTokenTimeOut())
        {
            return false;
        }

        return !string.IsNullOrEmpty(Token);
    }

    /// <summary>
    /// Counts as timed out when less than one whole day remains: TimeSpan.Days truncates toward
    /// zero, so 23 hours left or 5 hours past both give 0. No record, or an empty one, counts as
    /// not timed out.
    /// </summary>
    public bool IsTokenTimeOut()
    {
        long tick = 0;
        if (DB.HasKey("FBTokenTimeOutDate"))
        {
            string temp = DB.GetString("FBTokenTimeOutDate");
            if (string.IsNullOrEmpty(temp))
            {
                return false;
            }

            // Text that is not a number makes Convert.ToInt64 throw.
            tick = Convert.ToInt64(DB.GetString("FBTokenTimeOutDate"));
            DateTime endDate = new DateTime(tick);
            TimeSpan span = endDate - DateTime.Now;
            if (span.Days < 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    void OnInitComplete()
    {
        Debug.Log("[facebook]  Inited");


        if (string.IsNullOrEmpty(Token))
        {

        }

    }

    void OnHideUnity(bool isUnityShown)
    {
        Debug.Log("[facebook]  changto another activity");
    }

    /// <summary>
    /// Parses a reply whose "data" list holds objects with id, name and an optional
    /// picture.data.url, and starts a head download for each picture. Any other shape yields an
    /// empty list, while an entry lacking id or name throws.
    /// </summary>
    private static List<SocialUser> GetFriends(string dataTxt)
    {

        List<SocialUser> friends = new List<SocialUser>();

        Dictionary<string, object> data = Json.Deserialize(dataTxt) as Dictionary<string, object>;
        if (data != null && data.ContainsKey("data"))
        {
            List<object> list = data["data"] as List<object>;
            if (list != null)
            {
                foreach (object item in list)
                {
                    Dictionary<string, object> friend = item as Dictionary<string, object>;
                    if (friend != null)
                    {
                        SocialUser user = new SocialUser() { Id = friend["id"].ToString(), Name = friend["name"].ToString() };
                        friends.Add(user);
                        if (friend.ContainsKey("picture"))
                        {
                            user.ImgUrl = ((Dictionary<string, object>)((Dictionary<string, object>)friend["picture"])["data"])["url"].ToString();
                            CloudLoginManager.Instance.DownLoadHead(user.ImgUrl);
                        }
                    }
                }
                return friends;
            }
        }
        return friends;
    }
}
