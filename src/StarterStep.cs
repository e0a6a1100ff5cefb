/*
 * Steps of the new-player funnel, in the order a new player reaches them; reported once each by
 * GlobalVars.InvokeStarterStep. Values 4 to 7 are the first moves of stage 1, which
 * GameLogic.CheckFTUE reports as (StarterStep)(4 + step).
 */
public enum StarterStep
{
	GameInited = 0,
	ShowLogin = 1,
	Stage1Started = 3,
	Stage1Win = 8,
	SawMap,
	Stage2Clicked,
	Stage2Started,
	ShowChallengeNotice,
	ClickNoticeBtn,
	ShowChallengeUI,
	ClickStartBtn,
	StartChallenge,
}
