using System;
using System.IO;
using Xunit;

public class TpayExplore
{
	static void Log(string s) { File.AppendAllText("/tmp/tpay/explore.txt", s + "\n"); }

	static void Do(string name)
	{
		bool ok = GameInput.Click(name);
		GameSession.Step(30);
		Log("== click " + name + " -> " + ok);
		Log(GameInput.Describe());
		Log("ERR: " + GameSession.TakeErrors());
	}

	[Fact]
	public void Explore()
	{
		File.WriteAllText("/tmp/tpay/explore.txt", "");
		GameSession.EnterMap();
		GameEnviroment.Instance.OpenSubscribe = true;
		DB.DeleteKey("SubscribePushDay_store");
		Log("start ERR: " + GameSession.TakeErrors());
		foreach (string s in Environment.GetEnvironmentVariable("TPAY_CLICKS").Split(','))
			Do(s);
		Log("flag " + SubscribeManager.Instance.ServerOpenFlag + " had " + SubscribeManager.Instance.HadSubscribe + " pops " + MapPopManager.GetPopWindowCount() + " ftue " + (FtueManager.Instance == null ? "null" : FtueManager.Instance.HasFtue().ToString()) + " popup " + LoginState.Instance.GetPopUpWindow());
	}
}
