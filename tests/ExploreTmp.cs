using System;
using Xunit;

public class ExploreTmp
{
	[Fact]
	public void Explore()
	{
		CloudTests.LogIn();
		GameSession.TakeErrors();
		foreach (string b in new[] { "MyInfoBtn", "SocialBtn", "ChallengeBtn" })
		{
			Console.Out.WriteLine("=== " + b + " " + GameInput.Click(b));
			CloudTests.WaitUntil(() => false);
			Console.Out.WriteLine(GameInput.Describe());
			Console.Out.WriteLine(GameSession.TakeErrors());
			LoginState.Instance.CloseAllPopUpWindow();
			GameSession.Step(60);
		}
		CloudTests.LogOut();
	}
}
