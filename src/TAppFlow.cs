/*
 * Where the player is in the app (GlobalVars.CurAppFlow): the login screen, the map and its
 * screens, or one of the game modes. Null (0) is the flow before the login screen.
 */
public enum TAppFlow
{
	Null = 0,
	Idle,
	Login,
	LoginScreen,
	Map,
	ChallengeScreen,
	RiddleScreen,
	TreeScreen,
	GameMode_Normal,
	GameMode_Challenge,
	GameMode_Riddle,
}
