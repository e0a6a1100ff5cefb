// What a player sees and does, for the host's commands and the tests: the visible windows with their
// labels and buttons, a click on a named button, a tap on a map object, touches and swipes.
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
			sb.Append("  labels: ").Append(string.Join(", ", labels)).Append('\n');
			sb.Append("  buttons: ").Append(string.Join(", ", buttons)).Append('\n');
		}
		return sb.ToString();
	}

	// Objects that take a click: an active collider with a button or a click handler.
	static IEnumerable<GameObject> Buttons(GameObject root)
	{
		return root.GetComponentsInChildren<Collider>().Where(c => c.enabled).Select(c => c.gameObject);
	}

	// The clickable object of that name (or a/b path end) in the visible windows and the HUD, topmost first.
	public static GameObject FindButton(string name)
	{
		var roots = VisibleWindows().Select(w => w.mUIObject).Reverse().ToList();
		if (HudManager.Instance != null && HudManager.Instance.mUIObject != null && HudManager.Instance.mUIObject.activeInHierarchy)
			roots.Add(HudManager.Instance.mUIObject);
		foreach (GameObject root in roots)
		{
			GameObject found = Buttons(root).FirstOrDefault(b => b.name == name || PathOf(b).EndsWith("/" + name));
			if (found != null)
				return found;
		}
		return null;
	}

	static string PathOf(GameObject go)
	{
		string path = go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent)
			path = t.name + "/" + path;
		return path;
	}

	// A click on a UI button, or else a tap on the 3-D map object of that name. False if neither is there.
	public static bool Click(string name)
	{
		GameObject button = FindButton(name);
		if (button != null)
			return UICamera.Click(button);
		return TapMapObject(name);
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
