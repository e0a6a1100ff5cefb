/*
 * Toggles the enabled state of listed components whenever the UIToggle on the same object changes.
 * Awake moves the legacy single target into one list, then subscribes Toggle to the toggle's
 * onChange. Toggle reads the value of the toggle that raised the event. It enables the activate
 * entries when that value is true and the deactivate entries when it is false.
 */
using UnityEngine;

/// <summary>
/// This script, when added to a toggle, will activate or deactivate specified components when the toggle state changes.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(UIToggle))]
[AddComponentMenu("NGUI/Interaction/Toggled Components")]
public class UIToggledComponents : MonoBehaviour
{
	public System.Collections.Generic.List<MonoBehaviour> activate;
	public System.Collections.Generic.List<MonoBehaviour> deactivate;

	/// <summary>
	/// Legacy single-target fields, hidden in the inspector and read only by Awake; inverse chooses
	/// which list receives target.
	/// </summary>
	[HideInInspector][SerializeField] MonoBehaviour target;
	[HideInInspector][SerializeField] bool inverse = false;

	void Awake()
	{
		if (target != null)
		{
			// Target moves into a list only when both lists are empty; otherwise it is cleared and
			// ignored, so it is never added on top of entries already there.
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
		// While this component is disabled, toggle changes leave the listed components untouched.
		if (enabled)
		{
			for (int i = 0; i < activate.Count; ++i)
			{
				var comp = activate[i];
				comp.enabled = UIToggle.current.value;
			}

			for (int i = 0; i < deactivate.Count; ++i)
			{
				var comp = deactivate[i];
				comp.enabled = !UIToggle.current.value;
			}
		}
	}
}
