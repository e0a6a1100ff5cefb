/*
 * Shows the level's backdrop on the game camera. On creation it caches the "BgDust" particle
 * object under the game camera and, for every skin except PirateCrush, scales the window to the
 * screen. Showing and hiding the window switches that particle on and off. ShowGameBackground and
 * ShowDark pick one of two background children by app flow. UIGameBottom undoes ShowDark by
 * reversing the same tween.
 */
using UnityEngine;

public class UIGameBackground : UIWindow {

	private GameObject m_gameAreaParticle;
	public UIGameBackground(){

	}

	public override WindowCamera GetDefaultCamera(){
		return WindowCamera.GameCamera;
	}

	public override void OnCreate(){
		base.OnCreate();

		// OnShow and OnHide toggle this object, so it must be found here.
		m_gameAreaParticle = UIToolkits.FindChild(GlobalVars.cameraGame.transform,"BgDust").gameObject;

	    GameObject loadingPanel = GameObject.Find("LoadingPanel");
		if (GameEnviroment.Instance.CurSkin != SkinName.PirateCrush) {
			// Wide mode fits width: width 1280 gives 1280/640 = 2.0. Otherwise it fits height:
			// height 568 gives 568/1136 = 0.5. The z scale stays 1.
			if (Match3Application.Singleton.IsWideMode) {
				var scale = BaseApplication.BaseSingleton.Width / 640.0f;
				mUIObject.transform.localScale = new Vector3(scale, scale, 1f);
			} else {
				var scale = BaseApplication.BaseSingleton.Height / 1136.0f;
				mUIObject.transform.localScale = new Vector3(scale, scale, 1f);
			}
		}
	}
	
	public override void OnShow(){
		base.OnShow();
		m_gameAreaParticle.SetActive(true);
	}
	
	public override void OnHide(){
		base.OnHide();
		m_gameAreaParticle.SetActive(false);
	}

	public void ShowGameBackground(){
		// Normal and Riddle flows use Background1 and every other flow uses Background2, so only
		// one is active at a time.
		if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle){
			GetChildComponent<UISprite>("Background1").gameObject.SetActive(true);
			GetChildComponent<UISprite>("Background2").gameObject.SetActive(false);
		}else{
			GetChildComponent<UISprite>("Background2").gameObject.SetActive(true);
			GetChildComponent<UISprite>("Background1").gameObject.SetActive(false);
		};
		ShowWindow();
		
	}
	/// <summary>
	/// Uses the same flow rule as ShowGameBackground, so the tween darkens the background that is
	/// visible.
	/// </summary>
	public void ShowDark(){
		if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle){
			var backgroundTween = GetChildComponent<UITweener>("Background1");
			backgroundTween.PlayForward();
		}else{
			var backgroundTween = GetChildComponent<UITweener>("Background2");
			backgroundTween.PlayForward();
		}
	}
}
