/*
 * Shows at most one sprite slot at a time: SetIcon hides all five slots, then activates the first
 * non-null slot whose prefix starts the code and uses the rest of the code as the sprite name.
 */
using UnityEngine;

public class UniIcon : MonoBehaviour {
	/// <summary>
	/// Holds the last code passed to SetIcon, prefix included.
	/// </summary>
	public string iconString;

	public UISprite uiSingleIcon;
	public UISprite uiBoardIcon;
	public UISprite uiBackgroundIcon;
	public UISprite uiRiddle;
	public UISprite uiActivity;

	public void SetIcon(string str, bool makePixelPerfect = false) {
		iconString = str;

		// Hiding every slot first means that a code with no matching prefix, or whose slot is
		// unassigned, leaves nothing visible.
		if (uiSingleIcon != null)  uiSingleIcon.gameObject.SetActive(false);
		if (uiBoardIcon != null)  uiBoardIcon.gameObject.SetActive(false);
		if (uiBackgroundIcon != null)  uiBackgroundIcon.gameObject.SetActive(false);
		if (uiRiddle != null)  uiRiddle.gameObject.SetActive(false);
		if (uiActivity != null) uiActivity.gameObject.SetActive(false);

		// The substring offset equals the prefix length, so "UISingle:star" shows the sprite
		// "star".
		if (uiSingleIcon != null && str.StartsWith("UISingle:")) {
			uiSingleIcon.gameObject.SetActive(true);
			uiSingleIcon.spriteName = str.Substring(9);
			// This runs after spriteName is set, so the size comes from the new sprite.
			if (makePixelPerfect) {
				uiSingleIcon.MakePixelPerfect();
			}
			return;
		}

		if (uiBoardIcon != null && str.StartsWith("UIBoard:")) {
			uiBoardIcon.gameObject.SetActive(true);
			uiBoardIcon.spriteName = str.Substring(8);
			if (makePixelPerfect) {
				uiBoardIcon.MakePixelPerfect();
			}
			return;
		}

		if (uiBackgroundIcon != null && str.StartsWith("UIBackground:")) {
			uiBackgroundIcon.gameObject.SetActive(true);
			uiBackgroundIcon.spriteName = str.Substring(13);
			if (makePixelPerfect) {
				uiBackgroundIcon.MakePixelPerfect();
			}
			return;
		}

		if (uiRiddle != null && str.StartsWith("UIRiddle:")) {
			uiRiddle.gameObject.SetActive(true);
			uiRiddle.spriteName = str.Substring(9);
			if (makePixelPerfect) {
				uiRiddle.MakePixelPerfect();
			}
			return;
		}

		// Each branch returns, so the prefixes are checked in order and only one slot can become
		// active.
		if (uiActivity != null && str.StartsWith("UIActivity:")) {
			uiActivity.gameObject.SetActive(true);
			uiActivity.spriteName = str.Substring(11);
			if (makePixelPerfect) {
				uiActivity.MakePixelPerfect();
			}
			return;
		}
	}
}
