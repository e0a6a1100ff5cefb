/*
 * Switches an avatar widget between three displays: a texture in Head, a loading sprite, and a
 * named sprite in BeforeLoadingImg shown when no texture is. TryDisplayHead turns its input into
 * either a URL or a sprite name. A URL is handed to CloudLoginManager.DownLoadHead together with
 * this component. A sprite name is shown at once. StartLoadingHead and EndLoadingHead switch to
 * the loading and finished states, and HideImg falls back to the named sprite.
 */
using System;
using UnityEngine;
//该脚本挂载在头像UITexture下，用于加载头像时替代显示的贴图
public class SocialHeadTexture : MonoBehaviour {
    public UITexture Head;
    public UISprite LoadingImg;
	public UISprite BeforeLoadingImg;
	public bool hasDestroyed;

	void OnStart(){
		hasDestroyed = false; 
	}

	void OnDestroy(){
		hasDestroyed = true;  
	}
    
    public void EndLoadingHead(Texture2D head)
    {
        if(Head != null)
        {
            Head.gameObject.SetActive(true);
            Head.mainTexture = head;
        }
        if(LoadingImg != null)
        {
            LoadingImg.gameObject.SetActive(false);
        }
		if(BeforeLoadingImg != null){
			BeforeLoadingImg.gameObject.SetActive(false);
		}
    }
    
    /// <summary>
    /// Unlike the other methods, this one assumes Head and LoadingImg are both assigned; the
    /// loading sprite takes the head's size so the layout does not shift.
    /// </summary>
    public void StartLoadingHead()
    {
        Head.gameObject.SetActive(false);
        LoadingImg.gameObject.SetActive(true);
        LoadingImg.width = Head.width;
        LoadingImg.height = Head.height;
    }
    
    public void HideImg()
    {
        LoadingImg.gameObject.SetActive(false);
        Head.mainTexture = null;
        Head.gameObject.SetActive(false);
		if(BeforeLoadingImg != null){
			BeforeLoadingImg.gameObject.SetActive(true);
		}
    }
    public void TryDisplayHead(string head)
    {
		UIButton uiButton = GetComponent<UIButton>();
        if(string.IsNullOrEmpty(head))
        {
            head = "Head" + LocalUser.Current.LocalHead;
        }
        //当传出来的参数是一个数字时，需要在前面加head，因为头像sprite的名字是head+数字
        int ind = 0;
        // Numeric input becomes a sprite name: 7 gives Head7, and 0 or -3 give Head1; a name such
        // as Head5 from the empty-input case does not parse and is kept.
        if(int.TryParse(head,out ind))
        {
            if(ind <= 0)
            {
                head = "Head1";
            }else
            {
                head = "Head" + head;
            }
        }
        //当头像是http类型时，从服务器下载
        if(head.Contains("http"))
        {
			CloudLoginManager.Instance.DownLoadHead(head.Replace("https","http"),this);
        }else
        {
            // Non-URL input is a sprite name: the texture is cleared and hidden, and the name goes
            // to BeforeLoadingImg and to the button's normal sprite where those exist.
            LoadingImg.gameObject.SetActive(false);
            Head.mainTexture = null;
            Head.gameObject.SetActive(false);
			if(BeforeLoadingImg != null){
				BeforeLoadingImg.gameObject.SetActive(true);
				BeforeLoadingImg.spriteName = head;
			}
			if(uiButton != null){
				uiButton.normalSprite = head;
			}
        }
    }
    
}
