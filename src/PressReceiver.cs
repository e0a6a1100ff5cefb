/*
 * Forwards NGUI press-down and click events to callbacks; releases and unassigned callbacks are
 * ignored.
 */
using System;
using UnityEngine;

public class PressReceiver : MonoBehaviour
{
	public Action OnPressFunc;

	public Action OnClickFunc;

	public void OnPress(bool isPressed)
	{
		if (OnPressFunc != null && isPressed)
		{
			OnPressFunc();
		}
	}

	public void OnClick()
	{
		if (OnClickFunc != null)
		{
			OnClickFunc();
		}
	}
}
