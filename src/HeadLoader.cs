/*
 * Hands each Set*Head call to the IServerHead of the server kind named in the head parameters.
 * Both kinds speak the same Kii-style protocol, so both use KiiHead.
 */
using System.Collections.Generic;
using BestHTTP;

public class HeadLoader
{
    private static HeadLoader m_instance;

    private Dictionary<CloudServerType, IServerHead> m_heads = new Dictionary<CloudServerType, IServerHead>();

    private HeadLoader()
    {
        m_heads[CloudServerType.Kii] = new KiiHead();
        m_heads[CloudServerType.LandeTro] = new KiiHead();
    }

    public static HeadLoader Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new HeadLoader();
            }
            return m_instance;
        }
    }

    private IServerHead For(HeadParameters head)
    {
        return m_heads[head.ServerType];
    }

    public void SetDeleteHead(HTTPRequest request, HeadParameters head)
    {
        For(head).SetDeleteHead(request, head);
    }

    public void SetDownLoadHead(HTTPRequest request, HeadParameters head)
    {
        For(head).SetDownLoadHead(request, head);
    }

    public void SetLoginHead(HTTPRequest request, HeadParameters head)
    {
        For(head).SetLoginHead(request, head);
    }

    public void SetLoginTokenHead(HTTPRequest request, HeadParameters head)
    {
        For(head).SetLoginTokenHead(request, head);
    }

    public void SetPublishHead(HTTPRequest request, HeadParameters head)
    {
        For(head).SetPublishHead(request, head);
    }

    public void SetQueryHead(HTTPRequest request, HeadParameters head)
    {
        For(head).SetQueryHead(request, head);
    }

    public void SetRefreshHead(HTTPRequest request, HeadParameters head)
    {
        For(head).SetRefreshHead(request, head);
    }

    public void SetRegisterHead(HTTPRequest request, HeadParameters head)
    {
        For(head).SetRegisterHead(request, head);
    }

    public void SetServerEndPointHead(HTTPRequest request, HeadParameters head)
    {
        For(head).SetServerEndPointHead(request, head);
    }

    public void SetUpdateObjectHead(HTTPRequest request, HeadParameters head)
    {
        For(head).SetUpdateObjectHead(request, head);
    }

    public void SetUpdateUserHead(HTTPRequest request, HeadParameters head)
    {
        For(head).SetUpdateUserHead(request, head);
    }

    public void SetUploadLoadImgHead(HTTPRequest request, HeadParameters head)
    {
        For(head).SetUploadLoadImgHead(request, head);
    }
}
