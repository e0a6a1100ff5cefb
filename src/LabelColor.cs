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
		int val2 = (int)(val / 16777216);
		int val3 = (int)(val / 65536 % 256);
		int val4 = (int)(val / 256 % 256);
		int val5 = (int)(val % 256);
		return new Color((float)val2 / 255f, (float)val3 / 255f, (float)val4 / 255f, (float)val5 / 255f);
	}

	/// <summary>
	/// Each case overwrites only the properties it names, so anything a case skips keeps the value
	/// from an earlier call or from the prefab. A change of skin at run time needs another call.
	/// </summary>
	public void RefreshColor()
	{
		UILabel component = GetComponent<UILabel>();
		if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld)
		{
			switch (MyColor)
			{
			case ColorEnum.MainBtn:
				component.effectStyle = UILabel.Effect.Outline;
				component.applyGradient = true;
				component.gradientTop = intToColor(uint.MaxValue);
				component.gradientBottom = intToColor(4291625215u);
				component.effectColor = intToColor(1375731911u);
				break;
			case ColorEnum.BaseColor:
				component.color = intToColor(2504208639u);
				SkinColor = component.color;
				break;
			case ColorEnum.BoardText:
				component.gradientTop = intToColor(uint.MaxValue);
				component.gradientBottom = intToColor(4290248959u);
				component.applyGradient = true;
				component.effectColor = intToColor(872415420u);
				component.color = intToColor(uint.MaxValue);
				SkinColor = component.color;
				break;
			case ColorEnum.BoardText2:
				component.color = intToColor(4294106111u);
				component.applyGradient = false;
				SkinColor = component.color;
				component.effectColor = intToColor(1309873151u);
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
				component.effectStyle = UILabel.Effect.None;
				component.applyGradient = false;
				break;
			case ColorEnum.BaseColor:
				component.color = intToColor(4294822655u);
				component.applyGradient = false;
				SkinColor = component.color;
				break;
			case ColorEnum.BoardText:
				component.color = intToColor(1881800959u);
				component.applyGradient = false;
				SkinColor = component.color;
				component.effectColor = intToColor(4293496575u);
				break;
			case ColorEnum.BoardText2:
				component.color = intToColor(uint.MaxValue);
				component.gradientTop = intToColor(1495335167u);
				component.gradientBottom = intToColor(1915289855u);
				component.applyGradient = true;
				SkinColor = component.color;
				component.effectColor = intToColor(4293444863u);
				break;
			}
		}
		else if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
		{
			switch (MyColor)
			{
			case ColorEnum.MainBtn:
				component.effectStyle = UILabel.Effect.None;
				component.applyGradient = false;
				break;
			case ColorEnum.BaseColor:
				component.color = intToColor(1881800959u);
				component.applyGradient = false;
				SkinColor = component.color;
				break;
			case ColorEnum.BoardText:
				component.color = intToColor(1881800959u);
				component.applyGradient = false;
				SkinColor = component.color;
				component.effectColor = intToColor(4293496575u);
				break;
			case ColorEnum.BoardText2:
				component.color = intToColor(uint.MaxValue);
				component.gradientTop = intToColor(1495335167u);
				component.gradientBottom = intToColor(1915289855u);
				component.applyGradient = true;
				SkinColor = component.color;
				component.effectColor = intToColor(4293444863u);
				break;
			}
		}
		else if (GameEnviroment.Instance.CurSkin == SkinName.FishCrush)
		{
			switch (MyColor)
			{
			case ColorEnum.MainBtn:
				component.effectStyle = UILabel.Effect.None;
				component.applyGradient = false;
				break;
			case ColorEnum.BaseColor:
				component.color = intToColor(4294822655u);
				break;
			case ColorEnum.BoardText:
				component.color = intToColor(1881800959u);
				component.applyGradient = false;
				SkinColor = component.color;
				component.effectColor = intToColor(4293496575u);
				break;
			case ColorEnum.BoardText2:
				component.color = intToColor(uint.MaxValue);
				component.gradientTop = intToColor(1495335167u);
				component.gradientBottom = intToColor(1915289855u);
				component.applyGradient = true;
				SkinColor = component.color;
				component.effectColor = intToColor(4293444863u);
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
