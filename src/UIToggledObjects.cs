/*
 * Shows or hides listed GameObjects whenever the UIToggle on the same object changes. Awake moves
 * the legacy single target into one list and subscribes Toggle to onChange. Toggle reads the
 * raising toggle's value and applies it to activate objects and its negation to deactivate
 * objects. Set does the actual activation and skips null entries.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This script, when added to a toggle, will activate or deactivate specified objects when the toggle state changes.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Toggled Objects")]
public class UIToggledObjects : MonoBehaviour
{
	public List<GameObject> activate;
	public List<GameObject> deactivate;

	[HideInInspector][SerializeField] GameObject target;
	[HideInInspector][SerializeField] bool inverse = false;

	void Awake()
	{
		if (target != null)
		{
			// As with the components version, target is used only when both lists are empty, and
			// is otherwise cleared.
			if (activate.Count == 0 && deactivate.Count == 0)
			{
				if (inverse)
				{
					deactivate.Add(target);
				}
				else
				{
					activate.Add(target);
				}
			}
			else
			{
				target = null;
			}
		}

		UIToggle toggle = GetComponent<UIToggle>();
		EventDelegate.Add(toggle.onChange, Toggle);
	}

	public void Toggle()
	{
		bool state = UIToggle.current.value;

		// The state is read first, but nothing changes while this component is disabled.
		if (enabled)
		{
			for (int i = 0; i < activate.Count; ++i)
			{
				var obj = activate[i];
				Set(obj, state);
			}
			
			for (int i = 0; i < deactivate.Count; ++i)
			{
				var obj = deactivate[i];
				Set(obj, !state);
			}
		}
	}

	void Set (GameObject go, bool state)
	{
		if (go != null)
		{
			NGUITools.SetActive(go, state);
		}
	}
}
