/*
 * Sets HTTP headers on BestHTTP requests, one IServerHead method per kind of server call. Every
 * method sets x-kii-appid and x-kii-appkey from HeadParameters, and every method except login and
 * register also sends head.Token as a Bearer Authorization header. The methods differ mainly in
 * Content-Type, which names the body format of each call, and download and publish also set
 * Accept. The methods are explicit interface implementations, so callers reach them only through
 * an IServerHead reference.
 */
using System;
using BestHTTP;

public class KiiHead : IServerHead
{
    /// <summary>
    /// No Content-Type is set here, as for token login and refresh, so only the token and app
    /// credentials are sent.
    /// </summary>
    void IServerHead.SetDeleteHead(HTTPRequest request, HeadParameters head)
    {
        request.SetHeader("Authorization", "Bearer " + head.Token);
        request.SetHeader("x-kii-appid", head.AppId);
        request.SetHeader("x-kii-appkey", head.Appkey);
    }

    /// <summary>
    /// No Authorization header is set, so head.Token is not read for login; the body is declared as
    /// plain JSON.
    /// </summary>
    void IServerHead.SetLoginHead(HTTPRequest request, HeadParameters head)
    {
        request.SetHeader("Content-Type", "application/json");
        request.SetHeader("x-kii-appid", head.AppId);
        request.SetHeader("x-kii-appkey", head.Appkey);
    }

    void IServerHead.SetLoginTokenHead(HTTPRequest request, HeadParameters head)
    {
        request.SetHeader("Authorization", "Bearer " + head.Token);
        request.SetHeader("x-kii-appid", head.AppId);
        request.SetHeader("x-kii-appkey", head.Appkey);
    }

    void IServerHead.SetQueryHead(HTTPRequest request, HeadParameters head)
    {
        // The query body is declared with its own vendor media type rather than plain JSON.
        request.SetHeader("Content-Type", "application/vnd.kii.QueryRequest+json");
        request.SetHeader("Authorization", "Bearer " + head.Token);
        request.SetHeader("x-kii-appid", head.AppId);
        request.SetHeader("x-kii-appkey", head.Appkey);
    }

    void IServerHead.SetRefreshHead(HTTPRequest request, HeadParameters head)
    {
        request.SetHeader("Authorization", "Bearer " + head.Token);
        request.SetHeader("x-kii-appid", head.AppId);
        request.SetHeader("x-kii-appkey", head.Appkey);
    }

    void IServerHead.SetRegisterHead(HTTPRequest request, HeadParameters head)
    {
        // Like login, registration sends no token, only the app credentials and its own
        // registration media type.
        request.SetHeader("Content-Type", "application/vnd.kii.RegistrationRequest+json");
        request.SetHeader("x-kii-appid", head.AppId);
        request.SetHeader("x-kii-appkey", head.Appkey);
    }

    void IServerHead.SetUpdateObjectHead(HTTPRequest request, HeadParameters head)
    {
        request.SetHeader("Content-Type", "application/json");
        request.SetHeader("Authorization", "Bearer " + head.Token);
        request.SetHeader("x-kii-appid", head.AppId);
        request.SetHeader("x-kii-appkey", head.Appkey);
    }

    /// <summary>
    /// Sets the same headers as the object update call.
    /// </summary>
    void IServerHead.SetServerEndPointHead(HTTPRequest request, HeadParameters head)
    {
        request.SetHeader("Content-Type", "application/json");
        request.SetHeader("Authorization", "Bearer " + head.Token);
        request.SetHeader("x-kii-appid", head.AppId);
        request.SetHeader("x-kii-appkey", head.Appkey);
    }

    void IServerHead.SetUpdateUserHead(HTTPRequest request, HeadParameters head)
    {
        // User updates use their own vendor media type.
        request.SetHeader("Content-Type", "application/vnd.kii.UserUpdateRequest+json");
        request.SetHeader("Authorization", "Bearer " + head.Token);
        request.SetHeader("x-kii-appid", head.AppId);
        request.SetHeader("x-kii-appkey", head.Appkey);
    }

    void IServerHead.SetDownLoadHead(HTTPRequest request, HeadParameters head)
    {
        request.SetHeader("Authorization", "Bearer " + head.Token);
        request.SetHeader("x-kii-appid", head.AppId);
        request.SetHeader("x-kii-appkey", head.Appkey);
        request.SetHeader("Accept", "*/*");
    }

    void IServerHead.SetUploadLoadImgHead(HTTPRequest request, HeadParameters head)
    {
        request.SetHeader("Authorization", "Bearer " + head.Token);
        request.SetHeader("x-kii-appid", head.AppId);
        request.SetHeader("x-kii-appkey", head.Appkey);
        // The body is declared as JPEG, so the uploaded bytes must be JPEG data.
        request.SetHeader("Content-Type", "image/jpeg");

    }

    void IServerHead.SetUploadLoadTextHead(HTTPRequest request, HeadParameters head)
    {
        request.SetHeader("Authorization", "Bearer " + head.Token);
        request.SetHeader("x-kii-appid", head.AppId);
        request.SetHeader("x-kii-appkey", head.Appkey);
        // The body is declared as plain text.
        request.SetHeader("Content-Type", "text/plain");
    }

    void IServerHead.SetPublishHead(HTTPRequest request, HeadParameters head)
    {
        request.SetHeader("Authorization", "Bearer " + head.Token);
        request.SetHeader("x-kii-appid", head.AppId);
        request.SetHeader("x-kii-appkey", head.Appkey);
        // Both the request body type and the expected response type are set.
        request.SetHeader("Content-Type", "application/vnd.kii.ObjectBodyPublicationRequest+json");
        request.SetHeader("Accept", "application/vnd.kii.ObjectBodyPublicationResponse+json");
    }
}
