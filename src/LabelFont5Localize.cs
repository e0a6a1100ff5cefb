/*
 * For Thai only, sets the label's line spacing to 12 once at Start.
 */
using UnityEngine;

public class LabelFont5Localize : MonoBehaviour
{
	private void Start()
	{
		if (GameEnviroment.Instance.CurLanguage == Language.Thailand)
		{
			UILabel component = GetComponent<UILabel>();
			component.spacingY = 12;
		}
	}
}
