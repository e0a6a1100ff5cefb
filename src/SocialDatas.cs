/// <summary>
/// Holds one shared set of social data in Instance: the player's own SocialMe and two friend lists,
/// created empty, split by whether the friend is inside the game or outside it.
/// </summary>
public class SocialDatas
{
	public static SocialDatas Instance = new SocialDatas();
	
	public SocialDatas()
	{
		Me = new SocialMe();
		FriendsInsideGameList = new System.Collections.Generic.List<SocialUser>();
		FriendsOutsideGameList = new System.Collections.Generic.List<SocialUser>();
	}

	public SocialMe Me { get; set; }
	
	public System.Collections.Generic.List<SocialUser> FriendsOutsideGameList { get; set; }
	
	public System.Collections.Generic.List<SocialUser> FriendsInsideGameList { get; set; }
	
}
