/*
 * On click, finds the window that holds this object, strips "(Clone)" from its name and passes the
 * press to FtueManager. When no window is found, it logs a message instead.
 */
using System;
using UnityEngine;

public class FtuePressReceiver : MonoBehaviour
{
    public Action OnPressFunc;

    public void OnClick()
    {
        if (base.enabled)
        {
            Transform transform = UIToolkits.FindWindow(base.gameObject.transform);
            if (transform != null)
            {
                FtueManager.Instance.OnPress(transform.name.Replace("(Clone)", string.Empty));
            }
            else
            {
                UnityEngine.Debug.Log("Ftue 没有配置在Window上!");
            }
        }
    }
}
