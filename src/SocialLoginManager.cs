/*
 * Runs social-platform login as a state machine over SocialLoginState. LoginingToSDK asks the
 * adapter to authorize, and FillUserData takes the platform identity. LoginingToKii then waits for
 * CloudLoginManager and binds that identity to the cloud account, ending in Success or Failed. The
 * single instance holds the adapter, the state, the callbacks stored by Login and a wait clock
 * that Update polls. Identity is cached under keys built from the adapter type name, and the
 * chosen platform under the SDK name plus LoginType.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// 登录管理类
/// </summary>
public class SocialLoginManager
{
    private SocialLoginAdapter m_curLoginAdapter;

    /// <summary>
    /// Platform code passed to Authorize: -1 until Login or SetLoginPlatform sets it, and saved
    /// when LoginingToKii is first entered.
    /// </summary>
    private int m_loginPlatform = -1;
    
    private SocialLoginState m_state;

    /// <summary>
    /// True while LoginingToKii waits for the cloud login to leave Logining. Update re-enters
    /// LoginingToKii on every call while it is set. It also limits the saved-platform writes and
    /// the clock start to the first entry.
    /// </summary>
    private bool m_needWaittingKii;

    private Action m_loginSucFunc;

    private Action m_loginFailedFunc;

    /// <summary>
    /// realtimeSinceStartup when the Kii wait began; Update fails the login 40 seconds after it,
    /// and a value of 0 keeps that check off.
    /// </summary>
    private float m_curLoginStateStartTime;

    private float m_pauseTime;

    private bool m_needSyncSocialFriends = true;

    public event Action OnLoginSuccess;

    /// <summary>
    /// The first instance registers itself and runs OnCreate; building a second one throws, so
    /// callers go through Init.
    /// </summary>
    public SocialLoginManager()
    {
        if (Instance == null)
        {
            Instance = this;
            OnCreate();
        }
        else
        {
            throw new Exception();
        }
    }

    public static SocialLoginManager Instance { get; set; }

    /// <summary>
    /// 初始化
    /// </summary>
    public static void Init()
    {
		if (Instance == null)
		{
			new SocialLoginManager();
		}
    }

    /// <summary>
    /// 获取身份信息
    /// </summary>
    public SocialLoginManager.SDKUser MyInfo { get; private set; }
	
	//获取社交账号登录ID
	public string GetSocialLoginID(){
		return m_curLoginAdapter.GetSocialLoginID();
	}
    
	/// <summary>
	/// False both with no adapter and with the placeholder EmptyAdapter; Login does nothing in
	/// either case.
	/// </summary>
	public bool HasCreatedSocialLoginAdapter()
	{
		return m_curLoginAdapter != null && !(m_curLoginAdapter is EmptyAdapter);
    }

    /// <summary>
    /// 登录状态
    /// </summary>
    public SocialLoginState CurrentLoginState
    {
        get
        {
            return m_state;
        }
        set { m_state = value; }
    }

    /// <summary>
    /// Deletes the three identity keys FillUserData writes for this adapter type, then revokes
    /// authorization; MyInfo itself is left unchanged.
    /// </summary>
    public void CancelSDKLogin()
    {
        var key = m_curLoginAdapter.GetType().ToString();
        DB.DeleteKey(key + "_Id");
        DB.DeleteKey(key + "_NickName");
        DB.DeleteKey(key + "_HeadUrl");

        m_curLoginAdapter.CancelAuthorize();
    }

    /// <summary>
    /// 根据上次登录的状态判断应该登录哪个平台,
    /// </summary>
    public int AdapterLoginType { 
		get{
			// -1 is the fallback passed to DB.GetInt, and Login reads it as no remembered
			// platform.
			return DB.GetInt(GameEnviroment.Instance.GetSDKName() + "LoginType" , -1);
		} 
	}
	
	public int AdapterLoginingType{
		get{
			return m_loginPlatform;
		}
	}
	
	public bool AdapterLoginResult{ get;set;}

    public bool HasLogined()
    {
        return HasCreatedSocialLoginAdapter() && m_curLoginAdapter.IsAuthorizedValid();
    }
    
    /// <summary>
    /// 初始化时创建FB平台SDK，如果已授权则状态为登录成功
    /// </summary>
    private void OnCreate()
    {
        MyInfo = new SDKUser();
		m_curLoginAdapter = new EmptyAdapter();
        m_curLoginAdapter = new FBLoginAdapter();
		
		// An authorization still valid from an earlier run starts the manager in Success, so Login
		// returns early.
		if(m_curLoginAdapter.IsAuthorizedValid()){
			CurrentLoginState = SocialLoginState.Success;
		}
		
        // MyInfo is refilled from cached keys so the last known identity is there before any new
        // login; for an adapter type named FBLoginAdapter in no namespace the ID key is
        // FBLoginAdapter_Id.
        var key = m_curLoginAdapter.GetType().ToString();
        MyInfo.Id = DB.GetString(key + "_Id");
        MyInfo.NickName = DB.GetString(key + "_NickName");
		MyInfo.PlatformHeadUrl = DB.GetString(key + "_HeadUrl");
    }

    /// <summary>
    /// 一般是社交账号登录成功后，由其适配对象进行赋值
    /// </summary>
    public void FillUserData(string nickName, string ID, string headUrl, Hashtable data)
    {
		Debug.Log("[Social] id:" + ID + "  nickName:" + nickName + "  headUrl:" + headUrl);
        // This must run before LoginingToKii is entered, because that branch fails on an empty
        // MyInfo.Id. OnCreate reads these keys back and CancelSDKLogin deletes them.
        MyInfo.Id = ID;
        MyInfo.NickName = nickName;
        MyInfo.PlatformHeadUrl = headUrl;
        MyInfo.Data = data;
		LocalUser.Current.DisplayName = nickName;
        var key = m_curLoginAdapter.GetType().ToString();
        DB.SetString(key + "_Id", ID);
        DB.SetString(key + "_NickName", nickName);
        DB.SetString(key + "_HeadUrl", headUrl);
    }
    
    /// <summary>
    /// 刷新玩家自己的FB头像,在FB登录成功后被适配对象回调
    /// </summary>
    public void RefreshMyInfo()
    {
        m_curLoginAdapter.RefreshHead();
    }

    /// <summary>
    /// 当登录Kii时失败，把状态切换到Failed
    /// </summary>
    /// <param name="loginState"></param>
    public void OnLoginStageChanged(KiiLoginState loginState)
    {
        // Only a cloud LoginFailed matters here. The social login fails, the cloud session ends
        // and authorization is dropped, so the next Login starts from the SDK.
        if (loginState == KiiLoginState.LoginFailed)
        {
            ChangeSDKState(SocialLoginState.Failed);
            CloudLoginManager.Instance.LogOut();
            m_curLoginAdapter.CancelAuthorize();//授权无效，清除授权信息
        }
    }

    /// <summary>
    /// 改变平台给我提供回调的状态
    /// </summary>
    public void ChangeSDKState(SocialLoginState state)
    {
		Debug.Log("Change to " + state+" "+System.DateTime.Now);
		// Entering Success from any other state sets AdapterLoginResult and raises OnLoginSuccess.
		// Account reporting runs only when a handler is attached, and its exceptions are logged,
		// not rethrown.
		if(m_state != SocialLoginState.Success && state == SocialLoginState.Success){
			AdapterLoginResult = true;
			if(OnLoginSuccess != null){
                OnLoginSuccess();
				if (GlobalVars.TDAccount != null)
				{
					try{
        			GlobalVars.TDAccount.SetAccountName(MyInfo.NickName);
        			GlobalVars.TDAccount.SetAccountType(AccountType.REGISTERED);
					}catch(Exception ex){
						Debug.LogError("Login Suc Ex:" + ex);
					}
				}
			}
		}
		
        // A late LoginingToKii request, such as one from Update, cannot pull a finished login back
        // into the Kii wait.
        if (m_state == SocialLoginState.Success
            && state == SocialLoginState.LoginingToKii)
        {
            return;
        }

        // Any request made while Failed clears the Kii wait flag, so Update stops re-entering;
        // only LoginingToSDK goes on from there.
        if (m_state == SocialLoginState.Failed)
        {
			m_needWaittingKii = false;
            if (state != SocialLoginState.LoginingToSDK) //禁止直接failed到loginingtokii
            {
                Debug.Log("[socialLogin]Can only change to LoginingToSDK from failed state" + state);
                return;
            }
			AdapterLoginResult = false;
        }

        // The state is stored before the branch actions so that nested calls below, such as a
        // switch to Failed, see the state being handled as current.
        m_state = state;
        if (state == SocialLoginState.LoginingToSDK)//请求FB登录
        {   
            Debug.Log("[socialLogin]Request Authroize");
            if (GameEnviroment.Instance.EnableGA)
            {
                AnalyticsEvent.Custom("SocialLogin:Request Login");
            }
            // Removing before adding keeps at most one OnLoginStageChanged subscription, however
            // many logins are requested.
            CloudLoginManager.Instance.OnLoginStateChange -= OnLoginStageChanged;
            CloudLoginManager.Instance.OnLoginStateChange += OnLoginStageChanged;
            m_curLoginAdapter.Authorize(m_loginPlatform);
        }
        else if (state == SocialLoginState.LoginingToKii)//FB登录成功了，根据ID匹配kii账号
        {
            // Without a platform ID there is nothing to bind to a cloud account, so the attempt
            // fails at once.
            if (string.IsNullOrEmpty(MyInfo.Id))
            {
                AnalyticsEvent.Custom("SocialLogin:User Data Error");

                ChangeSDKState(SocialLoginState.Failed);
                return;
            }
            if(m_needWaittingKii == false)
            {
                DB.SetInt(GameEnviroment.Instance.GetSDKName() + "LoginType", m_loginPlatform);
                DB.SetInt(GameEnviroment.Instance.GetSDKName() + "LoginState", 1);
            }

            // While the cloud login is still running, the timeout clock starts once and the method
            // returns; Update calls back here until the cloud state settles or 40 seconds pass.
            if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.Logining)
            {
                //如果不是从等Kii登录状态进来的，就刷新开始等待的时间
                if(m_needWaittingKii == false)
                {
                    m_needWaittingKii = true;
                    m_curLoginStateStartTime = Time.realtimeSinceStartup;
                }
            
                return;
            }
            else
            {
                m_needWaittingKii = false;
            
                // Any settled cloud state other than LoginSuccess fails the social login.
                if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
                {
                    AnalyticsEvent.Custom("SocialLogin:Cloud Login Faile");

                    ChangeSDKState(SocialLoginState.Failed);
                    return;
                }

                BindToCloudServer();
            }
        }
        else if (state == SocialLoginState.Failed)
        {
            Debug.Log("[socialLogin]failed!");
            // A failure always revokes authorization so a retry goes through the SDK again, then
            // runs the failure callback stored by Login.
            m_curLoginAdapter.CancelAuthorize();
            if (m_loginFailedFunc != null)
            {
                m_loginFailedFunc();
            }
        }
        else if (state == SocialLoginState.Success)
        {
            Debug.Log("[socialLogin]Login Suc");

            // On success the adapter keeps its authorization. Map stages and the player head
            // refresh if a map exists, the rank cache is cleared and the success callback runs.
            m_curLoginAdapter.SaveAuthorizeState();

            if(MapController.Instance != null)
            {
                MapController.Instance.RefreshMapStages();
                MapController.Instance.RefreshMyHead();
            }

            RankManager.Singleton.ClearCache();
            if (m_loginSucFunc != null)
            {
                m_loginSucFunc();
            }
        }
        // After each accepted change the connect window refreshes unless the state is UnLogin, and
        // a visible login window gets the requested state.
        if (m_state != SocialLoginState.UnLogin)
        {
            UISocialLoginConnect.RefreshLoginingState();
        }
        if(UIWindowManager.Singleton.GetUIWindow<UILogin>().Visible)
        {
            UIWindowManager.Singleton.GetUIWindow<UILogin>().RefreshLoginUI(state);
        }
    }


    /// <summary>
    /// 当FB登陆后，需要跟后台数据绑定。
    /// 1,如果当前账号跟本地账号一致则直接登录成功
    /// 2,当前账号跟本地账号不一致，则提示登录
    /// </summary>
    private void BindToCloudServer()
    {
        // A cloud user without a UserId cannot be bound, so the login fails.
        if (string.IsNullOrEmpty(CloudLoginManager.Instance.CurrentUser.UserId))
        {
            Debug.LogError("fb 登录发生意外!userid is null");
            ChangeSDKState(SocialLoginState.Failed);
            return;
        }

        // When the cloud account differs from the platform ID, the identity is registered with the
        // cloud server and the two callbacks report the outcome; an equal account succeeds
        // directly.
        if (CloudLoginManager.Instance.CurrentUser.Account != MyInfo.Id)
        {
            // A zero start time keeps the 40-second check in Update from firing while registration
            // runs.
            m_curLoginStateStartTime = 0;

            if (GameEnviroment.Instance.EnableGA)
            {
                AnalyticsEvent.Custom("SocialLogin:StartBind");
            }

            CloudLoginManager.Instance.RegeisterToLoginWithSocial(MyInfo.Id, MyInfo.NickName,MyInfo.PlatformHeadUrl,
				()=>
                {
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        AnalyticsEvent.Custom("SocialLogin:Authorized");
                    }
					// When a platform head URL exists and the cloud user's head URL lacks kii,
					// that URL is saved as SocialHeadUrl and a coroutine saves the image.
					// Otherwise the platform image is downloaded into MyHeadImg.
					if(string.IsNullOrEmpty(MyInfo.PlatformHeadUrl) == false){
						//服务器有头像优先用kii服务器的头像
						if(CloudLoginManager.Instance.CurrentUser.HeadUrl.Contains("kii") == false){
							DB.SetString("SocialHeadUrl",MyInfo.PlatformHeadUrl);
							BaseApplication.BaseSingleton.StartCoroutine(CloudLoginManager.Instance.SaveHeadImg(MyInfo.PlatformHeadUrl));
						}else{
							CloudLoginManager.Instance.DownLoadHead(MyInfo.PlatformHeadUrl,delegate(Texture2D img) {
								CloudLoginManager.Instance.MyHeadImg = img;
							});
						}
					}
					
					CloudLoginManager.Instance.CurrentUser.DisplayName = MyInfo.NickName;
					LocalUser.Current.DisplayName = MyInfo.NickName;
                    ChangeSDKState(SocialLoginState.Success);
                },
                () =>
                {
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        AnalyticsEvent.Custom("SocialLogin:RegisterToKiiFailed");
                    }

                    ChangeSDKState(SocialLoginState.Failed);
                });
        }
        else//登录的账号一致则直接登录成功.
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                AnalyticsEvent.Custom("SocialLogin:DirectLogin");
            }
            GlobalVars.GiveFacebookGold = 0;
            LocalUser.Current.DisplayName = MyInfo.NickName;
			CloudLoginManager.Instance.CurrentUser.DisplayName = MyInfo.NickName;
			
			if(string.IsNullOrEmpty(MyInfo.PlatformHeadUrl) == false){
				//服务器有头像优先用kii服务器的头像
				if(CloudLoginManager.Instance.CurrentUser.HeadUrl.Contains("kii") == false){
					DB.SetString("SocialHeadUrl",MyInfo.PlatformHeadUrl);
					BaseApplication.BaseSingleton.StartCoroutine(CloudLoginManager.Instance.SaveHeadImg(MyInfo.PlatformHeadUrl));
				}else{
					CloudLoginManager.Instance.DownLoadHead(MyInfo.PlatformHeadUrl,new Action<Texture2D>(img=>{
						CloudLoginManager.Instance.MyHeadImg = img;
					}));
				}
			}
            ChangeSDKState(SocialLoginState.Success);
        }
    }

    public void OnPause()
    {
        Debug.Log("Social Login Pause");
        m_pauseTime = Time.realtimeSinceStartup;
	}

    public void OnResume()
    {
        Debug.Log("[socialLogin]resume time delay " + (Time.realtimeSinceStartup - m_pauseTime));
        // Only foreground time counts toward the limit: with the wait started at 90, a pause at
        // 100 and a resume at 130, the start moves to 120.
        m_curLoginStateStartTime += (Time.realtimeSinceStartup - m_pauseTime);
	}
	
	public void SetLoginPlatform(int platform){
		m_loginPlatform = platform;
	}

    /// <summary>
    /// 登录
    /// </summary>
    /// <param name="sucFunc">登录成功回调</param>
    /// <param name="failedFunc">登录失败回调</param>
    /// <param name="loginPlatform">指定登录平台，为空则选上次的(-1表示上次登录的平台)</param>
	public void Login(Action sucFunc = null, Action failedFunc = null,int loginPlatform = -1)
	{
        // Nothing happens without a real adapter, and a failed cloud login is restarted before
        // anything else.
        if (HasCreatedSocialLoginAdapter() == false)
        {
            return;
        }

        if(CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginFailed)
        {
            CloudLoginManager.Instance.AutoLogin();
        }

        // A platform of -1 falls back to the remembered AdapterLoginType, which is itself -1 when
        // none is remembered.
        if(loginPlatform > -1)
        {
            m_loginPlatform = loginPlatform;
        }else
        {
            m_loginPlatform = AdapterLoginType;
        }

        // Only UnLogin and Failed allow a new attempt; otherwise this returns and the earlier
        // callbacks stay in place.
        if (CurrentLoginState != SocialLoginState.UnLogin && CurrentLoginState != SocialLoginState.Failed)
            return; //已经登录过；
		// When already authorized and the cloud is logged in, m_state is set to Success without
		// ChangeSDKState, so OnLoginSuccess is not raised and only sucFunc runs. Otherwise the
		// login goes straight to the Kii step.
		if(HasLogined())
		{
            m_loginSucFunc = sucFunc;
            m_loginFailedFunc = failedFunc;
            //fb和kii都登录了，登录成功
            if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
            {
                m_state = SocialLoginState.Success;
                Debug.Log("[socialLogin] login success!");
                if (m_loginSucFunc != null)
                {
                    m_loginSucFunc();
                }
                return;
            }

			ChangeSDKState(SocialLoginState.LoginingToKii);
		}
		else
		{
			m_needWaittingKii = false;

            Debug.Log("[socialLogin] login state = " + CurrentLoginState);

            UIWindowManager.Singleton.CreateWindow<UISocialLoginConnect>();

            // Callbacks are stored before the SDK request so that any outcome reported during it
            // finds them.
            m_loginSucFunc = sucFunc;
            m_loginFailedFunc = failedFunc;

            ChangeSDKState(SocialLoginState.LoginingToSDK);

            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UISocialLoginConnect>());
			
		}
	}
	
    /// <summary>
    /// 退回登录界面
    /// </summary>
	public void LogOutToLoginUI(Action callback = null)
	{
        // Shows the loading overlay; if the login window is already visible, only the callback
        // runs.
        UILoading.ShowLoading(null, 0);
        if(GameEnviroment.Instance.CheckIsSDK("wechat"))
        {
            DB.DeleteAll();
        }
        if (UIWindowManager.Singleton.IsVisible<UILogin>())
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }
        LoginState.Instance.ClosePopUpWindow();
		HudManager.Instance.HideAllItem();
        // The return to the login screen goes to Timer.AddDelayFunc with the
        // FtueManager.IsLoadingFinished check. Its delegate resets the app flow, shows UILogin,
        // plays map music if enabled, hides the overlay and then runs the callback.
        Timer.AddDelayFunc(() => FtueManager.IsLoadingFinished(), delegate
        {
            if (FtueManager.Instance != null)
                FtueManager.Instance.LoadStageFtue(FtueType.Map);
            GlobalVars.CurAppFlow = TAppFlow.LoginScreen;
            GlobalVars.BackToLoginUIStep1();
            GlobalVars.BackToLoginUIStep2();
            
            UIWindowManager.Singleton.GetUIWindow<UILogin>().ShowWindow();
			if(GlobalVars.UseMusic == true)
			{
				AudioController.PlayMusic("MapMusic");
			}
			UILoading.HideLoading();
            if (callback != null)
            {
                callback();
            }
        });
	}

    /// <summary>
    /// 回到首次游戏状态
    /// </summary>
    public void ResetAccountToNewUser()
    {

        // Resets to a first-run player: both logins and local progress are cleared, and data,
        // statistics and managers reload. The map returns to area 0, a cloud auto-login starts and
        // m_state is set to UnLogin last, without ChangeSDKState.
        DB.DeleteKey(GameEnviroment.Instance.GetSDKName() + "LoginType");
        DB.DeleteKey(GameEnviroment.Instance.GetSDKName() + "LoginState");

        m_curLoginAdapter.CancelAuthorize();

        CloudLoginManager.Instance.LogOut();
        CloudStore.Instance.ClearLocalProgress();

        LocalUser.Current.StageAvailableCount = 1;
        Match3Application.Singleton.LoadLocalData();

        string statistics = DB.GetString("GameStatistics");
        LocalUser.Current.InitStatisticsData(statistics);
        LocalUser.Current.GameStatistics.Init();


        BaseManager.ReloadAll();

        if (MapController.Instance != null)
        {
            MapController.Instance.ChangeMapArea(0, true);
        }
        CloudLoginManager.Instance.AutoLogin();
        m_state = SocialLoginState.UnLogin;
    }

    /// <summary>
    /// 退出登录，远程数据删除
    /// </summary>
    public void LogOut()
    {
        // Clears the same as ResetAccountToNewUser, then drops statistics, calls DB.Save and quits
        // the application instead of reloading.
        DB.DeleteKey(GameEnviroment.Instance.GetSDKName() + "LoginType");
        DB.DeleteKey(GameEnviroment.Instance.GetSDKName() + "LoginState");

        m_curLoginAdapter.CancelAuthorize();

        CloudLoginManager.Instance.LogOut();
        CloudStore.Instance.ClearLocalProgress();

        LocalUser.Current.GameStatistics = null;
        DB.Save();
        Application.Quit();
    }

    /// <summary>
    /// 更新
    /// </summary>
    public void Update()
    {
        if (m_needWaittingKii)
        {
            ChangeSDKState(SocialLoginState.LoginingToKii);
        }

        // A running wait fails after more than 40 seconds: started at 12.0 and now at 52.5, the
        // login fails.
        if (m_state == SocialLoginState.LoginingToKii
            && m_needWaittingKii == true
            && m_curLoginStateStartTime > 0
            && (Time.realtimeSinceStartup - m_curLoginStateStartTime) > 40)
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                AnalyticsEvent.Custom("SocialLogin:Time out");
            }
            Debug.Log("[socialLogin]time out!");
            ChangeSDKState(SocialLoginState.Failed);
        }
	}

    public void RefreshLoginBtn(GameObject obj)
    {
        // Expects children named Background, SocialText and Icon; the label reads Logout while
        // authorization is valid and Login otherwise.
        UISprite bg = UIToolkits.FindComponent<UISprite>(obj.transform, "Background");
        UILabel text = UIToolkits.FindComponent<UILabel>(obj.transform, "SocialText");
        UISprite icon = UIToolkits.FindComponent<UISprite>(obj.transform, "Icon");
        bg.spriteName = "BtnFacebook";
        if (m_curLoginAdapter.IsAuthorizedValid())
        {
            text.text = "Logout";
        }
        else
        {
            text.text = "Login";
        }
        icon.gameObject.SetActive(false);
    }

    /// <summary>
    /// OnCreate fills this from cached keys and FillUserData fills it from the adapter; only
    /// FillUserData sets Data.
    /// </summary>
    public class SDKUser
    {
        public string NickName { get; set; }
        public string Id { get; set; }
		public string PlatformHeadUrl{get;set;}
        public Hashtable Data { get; set; }
    }
}
