/*
 * LabelStyleData holds one complete set of UILabel style values and copies all of them onto a
 * label. LabelLocalizeStyle keeps one set for English and one for Chinese, and each time it is
 * enabled, also in the editor, it applies the set that matches
 * GameEnviroment.Instance.CurLanguage. Other languages leave the label as it is.
 */
using System;
using UnityEngine;

[Serializable]
public class LabelStyleData
{
	public int fontSize;

	public Color color;

	public UILabel.Effect effectStyle;

	public Color effectColor;

	public Vector2 effectDistance;

	public int spacingX;

	public bool applyGradient;

	public Color gradientTop;

	public Color gradientBottom;

	public void SetLabelStyle(ref UILabel label)
	{
		label.fontSize = fontSize;
		label.color = color;
		label.effectStyle = effectStyle;
		label.effectColor = effectColor;
		label.effectDistance = effectDistance;
		label.spacingX = spacingX;
		label.applyGradient = applyGradient;
		label.gradientTop = gradientTop;
		label.gradientBottom = gradientBottom;
	}
}
[ExecuteInEditMode]
[RequireComponent(typeof(UILabel))]
public class LabelLocalizeStyle : MonoBehaviour
{
	public LabelStyleData english;

	public LabelStyleData chinese;

	private UILabel label;

	private void OnEnable()
	{
		if (label == null)
		{
			label = GetComponent<UILabel>();
		}
		RefreshStyle();
	}

	private void RefreshStyle()
	{
		if (GameEnviroment.Instance.CurLanguage == Language.English)
		{
			// A fontSize of zero marks the set as unfilled, so such a set is never applied.
			if (english.fontSize != 0)
			{
				english.SetLabelStyle(ref label);
			}
		}
		else if (GameEnviroment.Instance.CurLanguage == Language.Chinese && chinese.fontSize != 0)
		{
			chinese.SetLabelStyle(ref label);
		}
	}
}
