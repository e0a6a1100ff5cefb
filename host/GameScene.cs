// The Unity player's part: the game's two scenes (Loading, then Start) and the Inspector settings of the
// Start scene's components, read from Resources/Settings/Scene.txt (`Component.field=value` lines; a list or an
// object as JSON), and the phone's Facebook account (`FB.Account`).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameScene
{
	static Dictionary<string, string> s_settings;

	// Reads the settings (overrides: more `Component.field=value` strings), sets the player's own ones and
	// loads the Loading scene at the end of the next frame; Loading.cs goes on to the Start scene.
	public static void Boot(IEnumerable<string> overrides)
	{
		s_settings = ReadSettings(overrides);
		Apply(typeof(Player), null, "Player");
		Apply(typeof(Facebook.Unity.FB), null, "FB");
		Player.RegisterScene("Loading", BuildLoading);
		Player.RegisterScene("Start", BuildStart);
		SceneManager.LoadScene("Loading");
	}

	static Dictionary<string, string> ReadSettings(IEnumerable<string> overrides)
	{
		var lines = new List<string>(File.ReadAllLines(Path.Combine(Player.ResourcesPath, "Settings", "Scene.txt")));
		if (overrides != null)
			lines.AddRange(overrides);
		var settings = new Dictionary<string, string>();
		foreach (string raw in lines)
		{
			string line = raw.Trim();
			int eq = line.IndexOf('=');
			if (line.Length == 0 || line.StartsWith("#") || eq < 0)
				continue;
			settings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
		}
		return settings;
	}

	static void BuildLoading()
	{
		new GameObject("Loading").AddComponent<Loading>();
	}

	// The Start scene: the two NGUI roots with their cameras and anchors, and the object that carries the
	// launcher and the game's settings. All is built inactive and woken in one go, as a loaded scene is.
	static void BuildStart()
	{
		GameObject ui = UIRootObject("NGUIRootUI", "CameraUI", 1);
		GameObject game = UIRootObject("NGUIRootGameArea", "Camera", 0);
		GameObject gameCamera = game.transform.Find("Camera").gameObject;
		gameCamera.AddComponent<UnityStandardAssets.ImageEffects.Blur>().enabled = false;
		gameCamera.AddComponent<CameraFilterPack_FX_EarthQuake>().enabled = false;
		GameObject banner = new GameObject("BannerBar");
		banner.transform.parent = ui.transform.Find("BottomAnchor");
		banner.AddComponent<UISprite>();
		banner.SetActive(false);

		GameObject main = new GameObject("Main");
		main.SetActive(false);
		Setup(main.AddComponent<GameEnviroment>());
		Setup(main.AddComponent<CloudInitializing>());
		main.AddComponent<CookyAppLaucher>();

		game.SetActive(true);
		ui.SetActive(true);
		main.SetActive(true);

		// The scene's SdkManager, to which the device's Java SDK plug-in sends its class at start.
		new GameObject("SdkManager").AddComponent<SdkManager>().SendMessage("InitAD", "host.AndroidSdk");
	}

	static GameObject UIRootObject(string name, string cameraName, float depth)
	{
		GameObject root = new GameObject(name);
		root.SetActive(false);
		Setup(root.AddComponent<UIRoot>());
		GameObject camObj = new GameObject(cameraName);
		camObj.transform.parent = root.transform;
		Camera cam = camObj.AddComponent<Camera>();
		cam.orthographic = true;
		cam.orthographicSize = 1f;
		cam.depth = depth;
		camObj.AddComponent<UICamera>();
		foreach (string side in Enum.GetNames(typeof(UIWindowManager.Anchor)))
		{
			GameObject anchor = new GameObject(side + "Anchor");
			anchor.transform.parent = root.transform;
			UIAnchor a = anchor.AddComponent<UIAnchor>();
			a.side = (UIAnchor.Side)Enum.Parse(typeof(UIAnchor.Side), side);
			a.uiCamera = cam;
		}
		return root;
	}

	static void Setup(Component c)
	{
		Apply(c.GetType(), c, c.GetType().Name);
	}

	// Sets the fields and properties named `prefix.field` in the settings.
	static void Apply(Type type, object target, string prefix)
	{
		BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
		foreach (var pair in s_settings)
		{
			if (!pair.Key.StartsWith(prefix + "."))
				continue;
			string name = pair.Key.Substring(prefix.Length + 1);
			FieldInfo field = type.GetField(name, flags);
			PropertyInfo prop = field == null ? type.GetProperty(name, flags) : null;
			Type valueType = field != null ? field.FieldType : prop != null ? prop.PropertyType : null;
			if (valueType == null)
				throw new ArgumentException("Unknown setting " + pair.Key);
			object value = valueType.IsEnum ? Enum.Parse(valueType, pair.Value)
				: valueType == typeof(string) || valueType.IsPrimitive ? Convert.ChangeType(pair.Value, valueType, System.Globalization.CultureInfo.InvariantCulture)
				: JsonConvert.DeserializeObject(pair.Value, valueType);
			if (field != null)
				field.SetValue(target, value);
			else
				prop.SetValue(target, value);
		}
	}
}
