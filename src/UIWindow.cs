/*
 * Base of every UI window. A window is a plain object that holds its prefab instance (mUIObject);
 * UIWindowManager builds it once from Resources/UIPerfab/<prefabName>, calls OnCreate and then
 * drives it. ShowWindow activates the object, calls OnShow and plays the show effects: the
 * run-once tweens on the window's root and every ShowSimpleUIEffect below it. Each finished effect
 * reports OnShowEffectPlayOver(its object's name); when all are done the state becomes Show,
 * OnShowEffectPlayOver() runs and the show callbacks fire. HideWindow mirrors this with OnHide,
 * the effects played backwards, OnHideEffectPlayOver, deactivation and the hide callbacks.
 * Children are found by name (or a/b path) anywhere below the root.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWindow
{
    public enum WindowCamera
    {
        UICamera,
        GameCamera
    }

    public GameObject mUIObject;

    public string prefabName;

    public UIWindowStateEnum uiWindowState = UIWindowStateEnum.Hide;

    public WindowCamera CurWindowCamera = WindowCamera.UICamera;

    private Action m_showFinishFunc;
    private Action m_hideFinishFunc;
    private Action m_showWindowCallback;
    private Action m_hideWindowCallback;

    private readonly List<UITweener> m_playingTweens = new List<UITweener>();
    private int m_playingSimpleEffects;
    private int m_effectRun;

    public UIWindow()
    {
    }

    public Camera CurCamera
    {
        get { return UIWindowManager.Singleton.GetCamera(CurWindowCamera); }
    }

    public bool Visible
    {
        get { return mUIObject != null && mUIObject.activeSelf; }
    }

    public virtual UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Center;
    }

    public virtual WindowCamera GetDefaultCamera()
    {
        return WindowCamera.UICamera;
    }

    public virtual void OnCreate()
    {
    }

    public virtual void OnShow()
    {
    }

    public virtual void OnHide()
    {
    }

    public virtual void OnUpdate()
    {
    }

    public virtual void OnCloseWindow()
    {
    }

    public virtual void OnShowEffectPlayOver()
    {
    }

    public virtual void OnShowEffectPlayOver(string effectName)
    {
    }

    public virtual void OnHideEffectPlayOver()
    {
    }

    /// <summary>Runs once, after the next show has finished its effects.</summary>
    public void SetShowWindowCallback(Action callback)
    {
        m_showWindowCallback = callback;
    }

    /// <summary>Runs once, after the next hide has finished.</summary>
    public void SetHideWindowCallback(Action callback)
    {
        m_hideWindowCallback = callback;
    }

    public void ShowWindow(Action finishEffectFunc = null)
    {
        if (mUIObject == null)
        {
            return;
        }
        m_hideFinishFunc = null;
        m_showFinishFunc = finishEffectFunc;
        mUIObject.SetActive(true);
        EnableColliders(true);
        uiWindowState = UIWindowStateEnum.PlayingShowEffect;
        OnShow();
        if (uiWindowState != UIWindowStateEnum.PlayingShowEffect)
        {
            return;
        }
        if (!StartEffects(true))
        {
            FinishShow();
        }
    }

    public void HideWindow(bool bPlayEffect = true)
    {
        Hide(bPlayEffect, null);
    }

    public void HideWindow(Action finishEffectFunc)
    {
        Hide(true, finishEffectFunc);
    }

    private void Hide(bool bPlayEffect, Action finishEffectFunc)
    {
        if (mUIObject == null)
        {
            return;
        }
        m_showFinishFunc = null;
        m_hideFinishFunc = finishEffectFunc;
        if (!Visible)
        {
            uiWindowState = UIWindowStateEnum.Hide;
            RunCallbacks(ref m_hideFinishFunc, ref m_hideWindowCallback);
            return;
        }
        uiWindowState = UIWindowStateEnum.PlayingHideEffect;
        OnHide();
        if (!bPlayEffect || !StartEffects(false))
        {
            FinishHide();
        }
    }

    /// <summary>Called by UIWindowManager each frame: ends the show or hide once its effects are done.</summary>
    public void UpdateEffects()
    {
        if (uiWindowState != UIWindowStateEnum.PlayingShowEffect && uiWindowState != UIWindowStateEnum.PlayingHideEffect)
        {
            return;
        }
        for (int i = m_playingTweens.Count - 1; i >= 0; i--)
        {
            UITweener tw = m_playingTweens[i];
            if (tw == null || !tw.enabled || !tw.gameObject.activeInHierarchy)
            {
                m_playingTweens.RemoveAt(i);
                if (uiWindowState == UIWindowStateEnum.PlayingShowEffect && tw != null)
                {
                    OnShowEffectPlayOver(tw.gameObject.name);
                }
            }
        }
        if (m_playingTweens.Count == 0 && m_playingSimpleEffects <= 0)
        {
            if (uiWindowState == UIWindowStateEnum.PlayingShowEffect)
            {
                FinishShow();
            }
            else
            {
                FinishHide();
            }
        }
    }

    private bool StartEffects(bool forward)
    {
        m_playingTweens.Clear();
        m_playingSimpleEffects = 0;
        int run = ++m_effectRun;
        foreach (UITweener tw in mUIObject.GetComponents<UITweener>())
        {
            if (tw.style != UITweener.Style.Once)
            {
                continue;
            }
            if (forward)
            {
                tw.ResetToBeginning();
                tw.PlayForward();
            }
            else
            {
                tw.PlayReverse();
            }
            m_playingTweens.Add(tw);
        }
        List<ShowSimpleUIEffect> effects = new List<ShowSimpleUIEffect>();
        UIToolkits.FindComponents(mUIObject.transform, effects);
        foreach (ShowSimpleUIEffect effect in effects)
        {
            if (!effect.gameObject.activeInHierarchy)
            {
                continue;
            }
            m_playingSimpleEffects++;
            string effectName = effect.gameObject.name;
            Action done = () =>
            {
                if (run != m_effectRun)
                {
                    return;
                }
                m_playingSimpleEffects--;
                if (forward)
                {
                    OnShowEffectPlayOver(effectName);
                }
            };
            if (forward)
            {
                effect.ShowEffect(done);
            }
            else
            {
                effect.HideEffect(done);
            }
        }
        return m_playingTweens.Count > 0 || m_playingSimpleEffects > 0;
    }

    private void FinishShow()
    {
        m_effectRun++;
        m_playingTweens.Clear();
        m_playingSimpleEffects = 0;
        uiWindowState = UIWindowStateEnum.Show;
        OnShowEffectPlayOver();
        RunCallbacks(ref m_showFinishFunc, ref m_showWindowCallback);
    }

    private void FinishHide()
    {
        m_effectRun++;
        m_playingTweens.Clear();
        m_playingSimpleEffects = 0;
        OnHideEffectPlayOver();
        mUIObject.SetActive(false);
        uiWindowState = UIWindowStateEnum.Hide;
        RunCallbacks(ref m_hideFinishFunc, ref m_hideWindowCallback);
    }

    private static void RunCallbacks(ref Action finishFunc, ref Action windowCallback)
    {
        Action first = finishFunc;
        Action second = windowCallback;
        finishFunc = null;
        windowCallback = null;
        if (first != null)
        {
            first();
        }
        if (second != null)
        {
            second();
        }
    }

    public T GetChildComponent<T>(string name) where T : Component
    {
        if (mUIObject == null)
        {
            return null;
        }
        return UIToolkits.FindComponent<T>(mUIObject.transform, name);
    }

    public void AddChildComponentMouseClick(string name, EventDelegate.Callback callback)
    {
        Transform child = UIToolkits.FindChild(mUIObject.transform, name);
        if (child == null)
        {
            Debug.LogWarning("[UIWindow] " + prefabName + " has no child " + name);
            return;
        }
        UIToolkits.AddChildComponentMouseClick(child.gameObject, callback);
    }

    public void AddButtonClick(string name, EventDelegate.Callback callback)
    {
        AddChildComponentMouseClick(name, callback);
    }

    /// <summary>Lets windows destroy what they instantiated, as a MonoBehaviour would.</summary>
    protected static void Destroy(UnityEngine.Object obj)
    {
        UnityEngine.Object.Destroy(obj);
    }

    /// <summary>Turns every collider below the window on or off, so its buttons take no touches.</summary>
    public void EnableColliders(bool enable)
    {
        foreach (Collider c in mUIObject.GetComponentsInChildren<Collider>(true))
        {
            c.enabled = enable;
        }
    }
}
