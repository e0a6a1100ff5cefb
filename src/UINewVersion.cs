/*
 * Shows the update prompt from values stored in DB. SetNewVersion picks forced or optional mode
 * from the "ForceUpdate" key and fills the message and version labels. It then binds both buttons:
 * a forced update quits the app after optionally opening the stored download URL, and an optional
 * one closes the popup.
 */
using System;
using UnityEngine;

public class UINewVersion : UIWindow {

	public UINewVersion():base()
	{
	}

	public override void OnCreate ()
	{
		base.OnCreate ();
	}
    
  public override void OnShow()
  {
    base.OnShow();
  }

    public override void OnUpdate ()
	{
		base.OnUpdate ();
	}

	public override void OnCloseWindow ()
	{
		base.OnCloseWindow ();
    }

    public void SetNewVersion(int newVersion, int curVersion)
    {
        // Any stored value above zero means a forced update.
        bool forceUpdate = DB.GetInt("ForceUpdate") > 0;
        if (forceUpdate)
        {
            GetChildComponent<UILabel>("MessageLabel").text = Localization.Get("VersionTooLow");
            // A forced update hides the cancel button, leaving OK as the only way out.
            GetChildComponent<UIButton>("CancelBtn").gameObject.SetActive(false);
        }
        else
        {
            // The optional message is the release text stored GZip-compressed under
            // "NewVersionContents".
            GetChildComponent<UILabel>("MessageLabel").text = ZipHelper.GZipDecompressString(DB.GetString("NewVersionContents"));
            GetChildComponent<UIButton>("CancelBtn").gameObject.SetActive(true);
        }

        // Fills the localized "VersionCompare" format with the current version first and the new
        // version second.
        GetChildComponent<UILabel>("VersionLabel").text = string.Format(Localization.Get("VersionCompare"), CapsConfig.GetVersionString(curVersion), CapsConfig.GetVersionString(newVersion));

        //遮罩点击事件
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            // This branch runs only if the cancel button is reachable, and it quits when the
            // update is forced.
            if (forceUpdate)
            {
                Application.Quit();
            }
            else
            {
                LoginState.Instance.ClosePopUpWindow();
            }
        });

        //暂不更新，当天不再显示
        if (!forceUpdate)
        {
            // Records today's day of the year only for an optional update.
            DB.SetInt("LastShowNewVersionDay", DateTime.Today.DayOfYear);
        }

        //按钮点击事件
        AddChildComponentMouseClick("OKBtn", () => {
            // Closes the popup before opening the URL. No URL is opened if "NewVersionUrl" is
            // absent.
            if (!forceUpdate)
            {
                LoginState.Instance.ClosePopUpWindow();
                // 跳转到新版本下载链接(网页形式)
                if (DB.HasKey("NewVersionUrl"))
                {
                    Application.OpenURL(DB.GetString("NewVersionUrl"));
                }
            }
            else //如果是强制更新的话，应用程序会强制退出
            {
                // 跳转到新版本下载链接(网页形式)
                if (DB.HasKey("NewVersionUrl"))
                {
                    Application.OpenURL(DB.GetString("NewVersionUrl"));
                }
                // A forced update quits even when no URL is stored.
                Application.Quit();
            }
        });
    }

}
