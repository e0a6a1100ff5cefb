/*
 * Styles the UILabel on the same GameObject to match the active skin. RefreshColor reads
 * GameEnviroment.Instance.CurSkin and then this label's MyColor role, and writes fixed colors
 * built by intToColor onto the label's color, gradient and effect. It runs from Start, and
 * ExecuteInEditMode makes Start run in the editor as well, so the styled look shows while editing.
 * A skin or role with no matching case leaves the label unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LabelColor : MonoBehaviour
{
	/// <summary>
	/// Copy of the label color left by the last case that sets it. The MainBtn cases and the
	/// FishCrush BaseColor case leave it as it was.
	/// </summary>
	public Color SkinColor;

	/// <summary>
	/// Styling role of this label within the current skin; it selects the case inside each skin
	/// branch.
	/// </summary>
	public ColorEnum MyColor = default(ColorEnum);

	/// <summary>
	/// Unpacks a 32-bit value laid out as RGBA bytes, with red in the highest byte and alpha in the
	/// lowest, and scales each byte by 1/255. For example, 0xFF008080 gives red 1, green 0, and
	/// blue and alpha 128/255, about 0.502. uint.MaxValue gives opaque white.
	/// </summary>
	public static Color intToColor(uint val)
	{
		int red = (int)(val / 16777216);
		int green = (int)(val / 65536 % 256);
		int blue = (int)(val / 256 % 256);
		int alpha = (int)(val % 256);
		return new Color((float)red / 255f, (float)green / 255f, (float)blue / 255f, (float)alpha / 255f);
	}

	/// <summary>
	/// Each case overwrites only the properties it names, so anything a case skips keeps the value
	/// from an earlier call or from the prefab. A change of skin at run time needs another call.
	/// </summary>
	public void RefreshColor()
	{
		UILabel label = GetComponent<UILabel>();
		if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld)
		{
			switch (MyColor)
			{
			case ColorEnum.MainBtn:
				label.effectStyle = UILabel.Effect.Outline;
				label.applyGradient = true;
				label.gradientTop = intToColor(uint.MaxValue);
				label.gradientBottom = intToColor(4291625215u);
				label.effectColor = intToColor(1375731911u);
				break;
			case ColorEnum.BaseColor:
				label.color = intToColor(2504208639u);
				SkinColor = label.color;
				break;
			case ColorEnum.BoardText:
				label.gradientTop = intToColor(uint.MaxValue);
				label.gradientBottom = intToColor(4290248959u);
				label.applyGradient = true;
				label.effectColor = intToColor(872415420u);
				label.color = intToColor(uint.MaxValue);
				SkinColor = label.color;
				break;
			case ColorEnum.BoardText2:
				label.color = intToColor(4294106111u);
				label.applyGradient = false;
				SkinColor = label.color;
				label.effectColor = intToColor(1309873151u);
				break;
			}
		}
		else if (GameEnviroment.Instance.CurSkin == default(SkinName))
		{
			// Branch for the zero value of SkinName. Its BoardText and BoardText2 settings are the
			// same as those in the DessertCrush and FishCrush branches.
			switch (MyColor)
			{
			case ColorEnum.MainBtn:
				label.effectStyle = UILabel.Effect.None;
				label.applyGradient = false;
				break;
			case ColorEnum.BaseColor:
				label.color = intToColor(4294822655u);
				label.applyGradient = false;
				SkinColor = label.color;
				break;
			case ColorEnum.BoardText:
				label.color = intToColor(1881800959u);
				label.applyGradient = false;
				SkinColor = label.color;
				label.effectColor = intToColor(4293496575u);
				break;
			case ColorEnum.BoardText2:
				label.color = intToColor(uint.MaxValue);
				label.gradientTop = intToColor(1495335167u);
				label.gradientBottom = intToColor(1915289855u);
				label.applyGradient = true;
				SkinColor = label.color;
				label.effectColor = intToColor(4293444863u);
				break;
			}
		}
		else if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
		{
			switch (MyColor)
			{
			case ColorEnum.MainBtn:
				label.effectStyle = UILabel.Effect.None;
				label.applyGradient = false;
				break;
			case ColorEnum.BaseColor:
				label.color = intToColor(1881800959u);
				label.applyGradient = false;
				SkinColor = label.color;
				break;
			case ColorEnum.BoardText:
				label.color = intToColor(1881800959u);
				label.applyGradient = false;
				SkinColor = label.color;
				label.effectColor = intToColor(4293496575u);
				break;
			case ColorEnum.BoardText2:
				label.color = intToColor(uint.MaxValue);
				label.gradientTop = intToColor(1495335167u);
				label.gradientBottom = intToColor(1915289855u);
				label.applyGradient = true;
				SkinColor = label.color;
				label.effectColor = intToColor(4293444863u);
				break;
			}
		}
		else if (GameEnviroment.Instance.CurSkin == SkinName.FishCrush)
		{
			switch (MyColor)
			{
			case ColorEnum.MainBtn:
				label.effectStyle = UILabel.Effect.None;
				label.applyGradient = false;
				break;
			case ColorEnum.BaseColor:
				label.color = intToColor(4294822655u);
				break;
			case ColorEnum.BoardText:
				label.color = intToColor(1881800959u);
				label.applyGradient = false;
				SkinColor = label.color;
				label.effectColor = intToColor(4293496575u);
				break;
			case ColorEnum.BoardText2:
				label.color = intToColor(uint.MaxValue);
				label.gradientTop = intToColor(1495335167u);
				label.gradientBottom = intToColor(1915289855u);
				label.applyGradient = true;
				SkinColor = label.color;
				label.effectColor = intToColor(4293444863u);
				break;
			}
		}
	}

	/// <summary>
	/// Start is the only caller in this class, so the style is applied once when the component
	/// starts.
	/// </summary>
	private void Start()
	{
		RefreshColor();
	}

	private void Update()
	{
	}
}
