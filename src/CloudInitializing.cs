/*
 * Unity component that holds the cloud connection settings and resolves the server address. Awake
 * fills Url from ServerType and Site when no Url was given, then loads the saved token.
 * GetUrlByServerType maps a site code to a fixed endpoint. Log writes one line per request,
 * choosing the message and log level from the request state.
 */
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Ionic.Zlib;

public class CloudInitializing : MonoBehaviour {

    /// <summary>
    /// Set in the constructor, so it points at the most recently constructed instance.
    /// </summary>
    public static CloudInitializing Instance;

    public string AppID;
    public string AppKey;
    public string Site;
    public string Url;

    public string Token;

    public bool IsDebug;

    public CloudServerType ServerType;
    
    public CloudInitializing()
    {
        Instance = this;
    }

    private static Dictionary<string, int> afk;

    void Awake () {
        // A Url set in the Inspector (or by the host's settings) points the game at that server.
        if (string.IsNullOrEmpty(Url))
            Url = GetUrlByServerType(ServerType);
        // Reads the token saved under the kiitoken key, which replaces any Token value set in the
        // Inspector.
        Token = DB.GetString("kiitoken");
    }

    public string GetUrlByServerType(CloudServerType type)
    {
        // Site is lower-cased first, so "JP" and "jp" select the same endpoint. An unknown site
        // code falls through to string.Empty, which leaves Url empty after Awake.
        if (type == CloudServerType.Kii)
        {
            switch (Site.ToLower())
            {
                case "cn":
                    return "https://api-cn2.kii.com";
                case "cn3":
                    return "https://api-cn3.kii.com";
                case "us":
                    return "https://api.kii.com";
                case "jp":
                    return "https://api-jp.kii.com";
                case "sg":
                    return "https://api-sg.kii.com";
            }
        }
        else {
            // In this branch cn and cn3 share one address, and us, jp and sg share another. The
            // CloudServerType.Kii branch gives each of them its own address.
            switch (Site.ToLower())
            {
                case "cn":
                case "cn3":
                    return "http://203.0.113.10:88";
                case "bj":
                    return "http://game-bj.example";
                case "us":
                case "jp":
                case "sg":
                    return "http://us-server.example";
                case "us_prironor":
                    return "http://channel-server.example";
            }
        }

        
        return string.Empty;
    }

    public void Log(CloudRequestState cloudState)
    {
        // A ResponseCode of -1 is treated as no connection at all and logged with a single fixed
        // warning.
        if (cloudState.ResponseCode != -1)
        {
            // States not listed in this switch produce no log line.
            switch (cloudState.State)
            {
                case HTTPRequestStates.Aborted:
                    CloudLog.LogWarning("[Cloud] " + DateTime.UtcNow.ToString() + "  " + cloudState.Message + "  " + cloudState.Method + " code:" + cloudState.ResponseCode + "  " + cloudState.Url + "\r\n request cancel!");
                    break;
                case HTTPRequestStates.ConnectionTimedOut:
                    CloudLog.LogWarning("[Cloud] " + DateTime.UtcNow.ToString() + "  " + cloudState.Message + "  " + cloudState.Method + " code:" + cloudState.ResponseCode + "  " + cloudState.Url + "\r\n connect to server timeout!");
                    break;
                case HTTPRequestStates.Error:
                    CloudLog.LogWarning("[Cloud] " + DateTime.UtcNow.ToString() + "  " + cloudState.Message + "  " + cloudState.Method + " code:" + cloudState.ResponseCode + "  " + cloudState.Url + "\r\n request error!");
                    break;
                case HTTPRequestStates.Finished:
                    if (cloudState.ResponseSuccess)
                    {
                        // Successful requests are logged at info level with both the request body
                        // and the response text.
                        CloudLog.Log("[Cloud] " + DateTime.UtcNow.ToString() + "  " + cloudState.Method + " code:" + cloudState.ResponseCode + "  " + cloudState.Url + "\r\n" + cloudState.RequestData + "\r\nResponse\r\n" + cloudState.DataText);
                    }
                    else
                    {
                        // 409 and 404 failures are not logged at all. Every other unsuccessful
                        // finished response is logged with its server code, body and request.
                        if (cloudState.ResponseCode != 409 && 
                            cloudState.ResponseCode != 404)
                        {
                            CloudLog.Log("[Cloud] " + DateTime.UtcNow.ToString() + "  " + cloudState.Message + " code:" + cloudState.ResponseCode + "  " + cloudState.Method + " " + cloudState.Url + "\r\n server response faile! server code:" + cloudState.ResponseCode + "\r\n" + cloudState.DataText + "\r\n" + cloudState.RequestData);
                        }
                    }
                    break;
                case HTTPRequestStates.TimedOut:
                    CloudLog.LogWarning("[Cloud] " + DateTime.UtcNow.ToString() + "  " + cloudState.Message + " code:" + cloudState.ResponseCode + "  " + cloudState.Method + " " + cloudState.Url + "\r\n request timeout!");
                    break;
               
            }
        }
        else {
            CloudLog.LogWarning("[Cloud] can't connect server!");
        }
    }


    

}
