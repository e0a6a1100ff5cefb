// J33 settings, back key and quit.
using System;
using UnityEngine;
using Xunit;

public class SettingsTests
{
	static void Back()
	{
		Player.PressKey(KeyCode.Escape);
		GameSession.Step(3);
	}

	[Fact]
	public void Explore()
	{
		GameSession.EnterMap();
		Assert.True(GameInput.Click("MainBtn"));
		GameSession.Step(20);
		Console.WriteLine(GameInput.Describe());
		Assert.True(GameInput.Click("SettingBtn"));
		GameSession.Step(20);
		Console.WriteLine(GameInput.Describe());
		Assert.True(GameInput.Click("MusicBtn"));
		GameSession.Step(20);
		Console.WriteLine(GlobalVars.UseMusic + " " + DB.GetInt("Music") + " " + SingletonMonoBehaviour<AudioController>.Instance.musicEnabled);
		Back();
		GameSession.Step(20);
		Console.WriteLine(GameInput.Describe());
		Back();
		GameSession.Step(20);
		Console.WriteLine(GameInput.Describe());
		Back();
		GameSession.Step(20);
		Console.WriteLine(GameInput.Describe());
		Assert.True(GameInput.Click("ConfirmBtn"));
		GameSession.Step(20);
		Console.WriteLine(GameInput.Describe());
		Console.WriteLine(GameSession.TakeErrors());
	}
}
