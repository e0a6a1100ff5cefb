/// <summary>
/// Login adapter that does nothing: authorization calls are empty, the authorization always reports
/// invalid, and the login ID is an empty string.
/// </summary>
public class EmptyAdapter : SocialLoginAdapter
{
    public EmptyAdapter()
    {

    }

    public override void Authorize(int logintype)
    {
    }

    public override void CancelAuthorize()
    {
    }

    public override bool IsAuthorizedValid()
    {
        return false;
    }

    public override void RefreshHead()
    {
    }

    public override void SaveAuthorizeState()
    {
    }

    public override string GetSocialLoginID()
    {
        return string.Empty;
    }
}
