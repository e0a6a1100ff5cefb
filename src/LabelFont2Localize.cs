/*
 * Applies a skin-dependent title style (effect, color, spacing and gradient) and a
 * language-dependent font size to the UILabel on the same GameObject. RefreshColor does the work
 * and runs from both OnEnable and Start, also in the editor, so the label is restyled whenever it
 * is re-enabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LabelFont2Localize : MonoBehaviour
{
	/// <summary>
	/// For this field and chineseFontSize, zero or a negative value leaves the label's current font
	/// size untouched.
	/// </summary>
	public int englishFontSize;

	public int chineseFontSize;

	public void RefreshColor()
	{
		UILabel label = GetComponent<UILabel>();
		// CookieBlast gets a flat color with a shadow. Every other skin gets an eight-direction
		// outline with a vertical gradient, and CandyWorld differs from the rest only by an effect
		// distance of one unit instead of two.
		if (GameEnviroment.Instance.CurSkin == SkinName.CookieBlast)
		{
			label.effectStyle = UILabel.Effect.Shadow;
			label.effectColor = LabelColor.intToColor(135732786u);
			label.effectDistance = new Vector2(2f, 2f);
			label.spacingX = 2;
			label.applyGradient = false;
			label.color = LabelColor.intToColor(1212696831u);
		}
		else if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld)
		{
			label.effectStyle = UILabel.Effect.Outline8;
			label.effectColor = new Color(0.3647059f, 0.02745098f, 0.05490196f);
			label.effectDistance = new Vector2(1f, 1f);
			label.spacingX = 2;
			label.applyGradient = true;
			label.gradientTop = new Color(1f, 0.9764706f, 0.28235295f);
			label.gradientBottom = new Color(0.99607843f, 0.7058824f, 0.11372549f);
		}
		else
		{
			label.effectStyle = UILabel.Effect.Outline8;
			label.effectColor = new Color(0.3647059f, 0.02745098f, 0.05490196f);
			label.effectDistance = new Vector2(2f, 2f);
			label.spacingX = 2;
			label.applyGradient = true;
			label.gradientTop = new Color(1f, 0.9764706f, 0.28235295f);
			label.gradientBottom = new Color(0.99607843f, 0.7058824f, 0.11372549f);
		}
		if (GameEnviroment.Instance.CurLanguage != Language.Chinese)
		{
			if (englishFontSize > 0)
			{
				label.fontSize = englishFontSize;
			}
		}
		else if (chineseFontSize > 0)
		{
			label.fontSize = chineseFontSize;
		}
	}

	private void OnEnable()
	{
		RefreshColor();
	}

	private void Start()
	{
		RefreshColor();
	}
}
