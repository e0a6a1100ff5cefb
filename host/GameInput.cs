// What a player sees and does, for the host's commands and the tests: the visible windows with their
// labels, inputs and buttons, the board of a level, a click on a named button, a tap on a map object,
// typing into an input, touches and swipes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public static class GameInput
{
	public static IEnumerable<UIWindow> VisibleWindows()
	{
		if (UIWindowManager.Singleton == null)
			return Enumerable.Empty<UIWindow>();
		return UIWindowManager.Singleton.AllWindows.Where(w => w.Visible && w.mUIObject != null && w.mUIObject.activeInHierarchy);
	}

	// The visible windows and the HUD, each with its shown labels and its active buttons.
	public static string Describe()
	{
		var sb = new StringBuilder();
		var roots = VisibleWindows().Select(w => w.mUIObject).ToList();
		if (HudManager.Instance != null && HudManager.Instance.mUIObject != null && HudManager.Instance.mUIObject.activeInHierarchy)
			roots.Add(HudManager.Instance.mUIObject);
		foreach (GameObject root in roots)
		{
			sb.Append(root.name).Append('\n');
			var labels = root.GetComponentsInChildren<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)).Select(l => l.name + "=\"" + l.text.Replace("\n", "\\n") + "\"");
			var buttons = Buttons(root).Select(b => b.name);
			var inputs = root.GetComponentsInChildren<UIInput>().Select(i => i.name + "=\"" + i.value + "\"");
			sb.Append("  labels: ").Append(string.Join(", ", labels)).Append('\n');
			if (inputs.Any())
				sb.Append("  inputs: ").Append(string.Join(", ", inputs)).Append('\n');
			sb.Append("  buttons: ").Append(string.Join(", ", buttons)).Append('\n');
		}
		return sb.ToString();
	}

	// Objects that take a click: an active collider with a button or a click handler.
	static IEnumerable<GameObject> Buttons(GameObject root)
	{
		return root.GetComponentsInChildren<Collider>().Where(c => c.enabled).Select(c => c.gameObject);
	}

	// The n-th (from 1) clickable object of that name (or a/b path end) in the visible windows and the HUD,
	// topmost first.
	public static GameObject FindButton(string name, int n = 1)
	{
		var roots = VisibleWindows().Select(w => w.mUIObject).Reverse().ToList();
		if (HudManager.Instance != null && HudManager.Instance.mUIObject != null && HudManager.Instance.mUIObject.activeInHierarchy)
			roots.Add(HudManager.Instance.mUIObject);
		return roots.SelectMany(Buttons).Where(b => b.name == name || PathOf(b).EndsWith("/" + name)).Skip(n - 1).FirstOrDefault();
	}

	static string PathOf(GameObject go)
	{
		string path = go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent)
			path = t.name + "/" + path;
		return path;
	}

	// A click on the n-th UI button of that name, or else a tap on the 3-D map object of that name. False if
	// neither is there.
	public static bool Click(string name, int n = 1)
	{
		GameObject button = FindButton(name, n);
		if (button != null)
			return UICamera.Click(button);
		return n == 1 && TapMapObject(name);
	}

	// Types the text into the shown input of that name, topmost window first, as a player types and submits
	// it: the input takes the value and raises its change delegates. False if there is no such input.
	public static bool Type(string field, string text)
	{
		UIInput input = VisibleWindows().Reverse().SelectMany(w => w.mUIObject.GetComponentsInChildren<UIInput>())
			.FirstOrDefault(i => i.name == field);
		if (input == null)
			return false;
		input.isSelected = true;
		input.value = text;
		return true;
	}

	// The level being played (a challenge round too) as it is shown: the head's moves, score and the targets
	// whose counts it shows, then the cells row by row from the top, each its block's colour (and special) and
	// the grid's elements, with the screen point of each column and row that touch and swipe take: where
	// their blocks stand in the board, whose origin is the screen's top left for the game's touches.
	public static string Board()
	{
		GameLogic game = GameLogic.Singleton;
		UIWindow head = VisibleWindows().FirstOrDefault(w => w is UIGameHead || w is UIGameChallengeHead);
		if (game == null || head == null)
			return "no level is shown\n";
		var sb = new StringBuilder();
		sb.Append("moves ").Append(Shown(head.GetChildComponent<NumberDrawer>("MoveStep")))
			.Append(", score ").Append(Shown(head.GetChildComponent<NumberDrawer>("ScoreNumber"))).Append(", targets:");
		for (int i = 0; i < 4; i++)
			if (head.GetChildComponent<NumberDrawer>("Collect" + i + "Num").gameObject.activeInHierarchy)
				sb.Append(' ').Append(GlobalVars.CurStageData.CollectColors[i]).Append(' ')
					.Append(head.GetChildComponent<UISprite>("Collect" + i + "State").gameObject.activeInHierarchy ? "done" : Shown(head.GetChildComponent<NumberDrawer>("Collect" + i + "Num")));
		float scale = Screen.height / (float)BaseApplication.BaseSingleton.Height;
		var cells = new string[GameLogic.BlockCountX, GameLogic.BlockCountY];
		var columns = new string[GameLogic.BlockCountX];
		var rows = new string[GameLogic.BlockCountY];
		for (int y = 0; y < GameLogic.BlockCountY; y++)
			for (int x = 0; x < GameLogic.BlockCountX; x++)
			{
				GameBlock block = game.m_blocks[x, y];
				long grid = game.PlayingStageData.GridData[x, y];
				var parts = new List<string>();
				if (block != null && block.color != TBlockColor.None)
					parts.Add(block.color.ToString());
				if (block != null && block.special != TSpecialBlock.Normal)
					parts.Add(block.special.ToString());
				parts.AddRange(Enum.GetValues(typeof(GridFlag)).Cast<GridFlag>().Where(f => f > GridFlag.GenerateCap && (grid & (long)f) != 0).Select(f => f.ToString()));
				cells[x, y] = grid == 0 ? "." : parts.Count == 0 ? "-" : string.Join("+", parts);
				if (block == null || block.m_blockTransform == null)
					continue;
				Vector3 p = block.m_blockTransform.localPosition;
				columns[x] = columns[x] ?? ((int)Math.Round(p.x * scale)).ToString();
				rows[y] = rows[y] ?? ((int)Math.Round(Screen.height + p.y * scale)).ToString();
			}
		int width = Math.Max(6, cells.Cast<string>().Max(c => c.Length) + 1);
		sb.Append("\n      ");
		foreach (string c in columns)
			sb.Append((c ?? "").PadRight(width));
		for (int y = 0; y < GameLogic.BlockCountY; y++)
		{
			sb.Append('\n').Append((rows[y] ?? "").PadRight(6));
			for (int x = 0; x < GameLogic.BlockCountX; x++)
				sb.Append(cells[x, y].PadRight(width));
		}
		return sb.Append('\n').ToString();
	}

	// The number a NumberDrawer shows: the digits of its shown sprites.
	static string Shown(NumberDrawer number)
	{
		return string.Concat(number.GetComponentsInChildren<UISprite>().Where(d => d.transform.parent == number.transform)
			.Select(d => d.spriteName.Substring(number.SurName.Length)));
	}

	// Taps the screen where the map camera shows the named object, so EasyTouch and the map see it.
	public static bool TapMapObject(string name)
	{
		GameObject map = GameObject.Find("Map3D");
		Camera cam = GlobalVars.cameraMap != null ? GlobalVars.cameraMap.GetComponent<Camera>() : null;
		if (map == null || cam == null || !map.activeInHierarchy)
			return false;
		Transform target = map.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == name && t.GetComponent<Collider>() != null);
		if (target == null)
			return false;
		Vector3 p = cam.WorldToScreenPoint(target.position);
		Touch(p.x, p.y);
		return true;
	}

	public static void Touch(float x, float y)
	{
		Player.PointerDown(new Vector2(x, y));
		Player.PointerUp(new Vector2(x, y));
	}

	public static void Swipe(float x1, float y1, float x2, float y2, int steps = 5)
	{
		Player.PointerDown(new Vector2(x1, y1));
		for (int i = 1; i <= steps; i++)
			Player.PointerMove(new Vector2(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps));
		Player.PointerUp(new Vector2(x2, y2));
	}
}
