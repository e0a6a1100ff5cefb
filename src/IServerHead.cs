/*
 * Writes the request headers one kind of cloud server expects for each kind of request.
 * KiiHead implements it.
 */
using BestHTTP;

public interface IServerHead
{
    void SetDeleteHead(HTTPRequest request, HeadParameters head);
    void SetDownLoadHead(HTTPRequest request, HeadParameters head);
    void SetLoginHead(HTTPRequest request, HeadParameters head);
    void SetLoginTokenHead(HTTPRequest request, HeadParameters head);
    void SetPublishHead(HTTPRequest request, HeadParameters head);
    void SetQueryHead(HTTPRequest request, HeadParameters head);
    void SetRefreshHead(HTTPRequest request, HeadParameters head);
    void SetRegisterHead(HTTPRequest request, HeadParameters head);
    void SetServerEndPointHead(HTTPRequest request, HeadParameters head);
    void SetUpdateObjectHead(HTTPRequest request, HeadParameters head);
    void SetUpdateUserHead(HTTPRequest request, HeadParameters head);
    void SetUploadLoadImgHead(HTTPRequest request, HeadParameters head);
    void SetUploadLoadTextHead(HTTPRequest request, HeadParameters head);
}
