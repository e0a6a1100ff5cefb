// The start: boots the game as the Unity player would and runs its frames as typed commands ask.
// Arguments of the form Component.field=value override lines of Resources/Settings/Scene.txt.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
	const string Help = "commands: step [n] | wait <seconds> | windows | board | click <name> [n] | type <field> [text] | touch <x> <y> | swipe <x1> <y1> <x2> <y2> | back | pause | resume | quit";

	public static int Main(string[] args)
	{
		GameScene.Boot(args);
		Player.Run(1);
		Console.WriteLine(Help);
		string line;
		while (!Player.QuitRequested && (line = Console.ReadLine()) != null)
		{
			string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0)
				continue;
			try
			{
				if (!Run(w))
					break;
			}
			catch (FormatException)
			{
				Console.WriteLine(Help);
			}
			catch (IndexOutOfRangeException)
			{
				Console.WriteLine(Help);
			}
		}
		Application.Quit();
		return 0;
	}

	static float Num(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	// One command; false to quit.
	static bool Run(string[] w)
	{
		switch (w[0])
		{
			case "step":
				Player.Run(w.Length > 1 ? int.Parse(w[1]) : 1);
				break;
			case "wait":
				Player.Run((int)Math.Ceiling(Num(w[1]) / Player.TimeStep));
				break;
			case "windows":
				Console.Write(GameInput.Describe());
				break;
			case "board":
				Console.Write(GameInput.Board());
				break;
			case "click":
				if (!GameInput.Click(w[1], w.Length > 2 ? int.Parse(w[2]) : 1))
					Console.WriteLine("no button or map object named " + w[1]);
				Player.Run(3);
				break;
			case "type":
				if (!GameInput.Type(w[1], string.Join(" ", w.Skip(2))))
					Console.WriteLine("no input named " + w[1]);
				Player.Run(3);
				break;
			case "back":
				Player.PressKey(KeyCode.Escape);
				Player.Run(3);
				break;
			case "pause":
			case "resume":
				Player.Pause(w[0] == "pause");
				Player.Run(3);
				break;
			case "touch":
				GameInput.Touch(Num(w[1]), Num(w[2]));
				Player.Run(3);
				break;
			case "swipe":
				GameInput.Swipe(Num(w[1]), Num(w[2]), Num(w[3]), Num(w[4]));
				Player.Run(8);
				break;
			case "quit":
				return false;
			default:
				Console.WriteLine(Help);
				break;
		}
		return true;
	}
}
