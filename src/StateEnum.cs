/*
 * Ids of the app states that BaseApplication creates and switches between (CurStateEnum). The map
 * is shown by the login state, so Map is the same id as Login.
 */
public enum StateEnum
{
	Login = 0,
	Game = 1,
	Map = Login,
}
