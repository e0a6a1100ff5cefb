/*
 * For Thai only, restyles the UILabel once at Start with an outline, a gradient, size 42 and no
 * letter spacing, and moves it 8 units down.
 */
using UnityEngine;

public class LabelFont3Localize : MonoBehaviour
{
	private void Start()
	{
		if (GameEnviroment.Instance.CurLanguage == Language.Thailand)
		{
			UILabel component = GetComponent<UILabel>();
			component.effectStyle = UILabel.Effect.Outline;
			component.fontSize = 42;
			component.spacingX = 0;
			((Component)component).transform.localPosition = new Vector3(((Component)component).transform.localPosition.x, ((Component)component).transform.localPosition.y - 8f, ((Component)component).transform.localPosition.z);
			component.effectColor = new Color(0.2f, 0.149f, 0.07f);
			component.gradientTop = new Color(1f, 1f, 1f);
			component.gradientBottom = new Color(0.854f, 0.66f, 0.27f);
			component.applyGradient = true;
		}
	}
}
