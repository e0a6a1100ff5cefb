// Launch and loading reach the map offline.
using Xunit;

public class LaunchTests
{
	[Fact]
	public void LaunchLoadsOfflineAndReachesTheMap()
	{
		GameSession.Boot();
		Assert.NotEqual(KiiLoginState.LoginSuccess, CloudLoginManager.Instance.CurrLoginState);
		Assert.True(CloudStore.isInitFinished);
		Assert.NotNull(CapsConfig.Instance);

		GameSession.EnterMap();
		Assert.Null(UnityEngine.GameObject.Find("LoadingPanel"));
		Assert.Equal(TAppFlow.Map, GlobalVars.CurAppFlow);
		Assert.NotNull(UnityEngine.GameObject.Find("Map3D/MapArea1(Clone)/StageButtons/Stage1"));
		Assert.True(HudManager.Instance.mUIObject.activeInHierarchy);
		Assert.True(LocalUser.Current.StageAvailableCount >= 1);
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
