using UnityEngine;

/// <summary>
/// Slider used to control the global sound volume.
/// </summary>

[RequireComponent(typeof(UISlider))]
[AddComponentMenu("NGUI/Interaction/Sound Volume")]
public class UISoundVolume : MonoBehaviour
{
	void Awake ()
	{
		UISlider sl = GetComponent<UISlider>();
		sl.value = NGUITools.soundVolume;
		EventDelegate.Add(sl.onChange, OnChange);
	}

void OnChange () { NGUITools.soundVolume = UIProgressBar.current.value; }
}
