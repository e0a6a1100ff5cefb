/// <summary>
/// Plain holder for the player's social profile: ID, name, email, gender, locale and head URL.
/// </summary>
public class SocialMe
{
	public SocialMe()
	{
	}
	
	public string Id
	{
		get;
		set;
	}
	
	public string Name
    {
        get;
        set;
    }
	
	public string Email
    {
        get;
        set;
    }
	
	public string Gender
    {
        get;
        set;
    }
	
	public string Locale
    {
        get;
        set;
    }
	
	public string HeadUrl{
		get;
		set;
	}
}
