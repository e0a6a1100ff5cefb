/// <summary>
/// 社交登录适配器基类
/// </summary>
public abstract class SocialLoginAdapter
{
	///授权
	public abstract void Authorize(int loginType = 0);

	///取消授权
	public abstract void CancelAuthorize();

	///是否已授权
	public abstract bool IsAuthorizedValid();

	///获取身份信息
	public abstract void RefreshHead();
	
	//获取社交网站用户名
	public abstract string GetSocialLoginID();
    
    public abstract void SaveAuthorizeState();
}
