/// <summary>
/// Plain record of a friend: name, ID and image URL.
/// </summary>
public class SocialUser
{
	public SocialUser()
	{
	}
	
	public string Name
	{
		get;
		set;
	}
	
	public string Id
	{
		get;
		set;
	}
	
	public string ImgUrl
	{
		get;
		set;
	}
}
