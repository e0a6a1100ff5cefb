/*
 * Registry of the UI windows. A window is built once, on first request, from the prefab layout
 * Resources/UIPerfab/<name> (the window class name, or the name given to CreateWindow), placed
 * under the anchor object of the camera it asks for (NGUIRootUI/<Anchor>Anchor for the UI camera,
 * NGUIRootGameArea/<Anchor>Anchor for the game camera), OnCreate runs once and the window starts
 * hidden; later requests return the same window. Update drives the show/hide effects and calls
 * OnUpdate on every visible window each frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIWindowManager
{
    public enum Anchor
    {
        Top,
        Center,
        Bottom,
        BottomLeft
    }

    public static UIWindowManager Singleton;

    /// <summary>Anchor objects under NGUIRootUI, indexed by Anchor.</summary>
    public GameObject[] UIAnchorObject;

    /// <summary>Anchor objects under NGUIRootGameArea, indexed by Anchor.</summary>
    public GameObject[] GameAnchorObject;

    private readonly Dictionary<string, UIWindow> m_windows = new Dictionary<string, UIWindow>();

    private readonly List<UIWindow> m_windowList = new List<UIWindow>();

    public UIWindowManager()
    {
        Singleton = this;
        UIAnchorObject = FindAnchors("NGUIRootUI");
        GameAnchorObject = FindAnchors("NGUIRootGameArea");
    }

    /// <summary>Every window built so far, in the order they were created.</summary>
    public List<UIWindow> AllWindows
    {
        get { return m_windowList; }
    }

    private static GameObject[] FindAnchors(string root)
    {
        string[] names = System.Enum.GetNames(typeof(Anchor));
        GameObject[] anchors = new GameObject[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            anchors[i] = GameObject.Find(root + "/" + names[i] + "Anchor");
        }
        return anchors;
    }

    public Camera GetCamera(UIWindow.WindowCamera windowCamera)
    {
        string path = windowCamera == UIWindow.WindowCamera.UICamera ? "NGUIRootUI/CameraUI" : "NGUIRootGameArea/Camera";
        GameObject go = GameObject.Find(path);
        return go != null ? go.GetComponent<Camera>() : null;
    }

    public T GetUIWindow<T>() where T : UIWindow, new()
    {
        return CreateWindow<T>();
    }

    public T CreateWindow<T>() where T : UIWindow, new()
    {
        UIWindow window;
        if (m_windows.TryGetValue(typeof(T).Name, out window))
        {
            return (T)window;
        }
        T newWindow = new T();
        Build(newWindow, typeof(T).Name, newWindow.GetDefaultAnchor(), newWindow.GetDefaultCamera(), true);
        return newWindow;
    }

    /// <summary>Builds (once) a window of type T from the named prefab at the given anchor.</summary>
    public T CreateWindow<T>(string prefabName, Anchor anchor, bool bGameCamera, bool bHide = true) where T : UIWindow, new()
    {
        UIWindow window;
        if (m_windows.TryGetValue(prefabName, out window))
        {
            return (T)window;
        }
        T newWindow = new T();
        Build(newWindow, prefabName, anchor, bGameCamera ? UIWindow.WindowCamera.GameCamera : UIWindow.WindowCamera.UICamera, bHide);
        return newWindow;
    }

    public UIWindow CreateWindow(string prefabName, Anchor anchor, bool bGameCamera, bool bHide = true)
    {
        return CreateWindow<UIWindow>(prefabName, anchor, bGameCamera, bHide);
    }

    private void Build(UIWindow window, string prefabName, Anchor anchor, UIWindow.WindowCamera windowCamera, bool bHide)
    {
        window.prefabName = prefabName;
        window.CurWindowCamera = windowCamera;
        GameObject prefab = Resources.Load("UIPerfab/" + prefabName) as GameObject;
        GameObject go;
        if (prefab != null)
        {
            go = Object.Instantiate(prefab) as GameObject;
        }
        else
        {
            Debug.LogError("[UIWindowManager] no prefab UIPerfab/" + prefabName);
            go = new GameObject(prefabName);
        }
        GameObject parent = GetAnchorObject(windowCamera, anchor);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, false);
        }
        window.mUIObject = go;
        m_windows[prefabName] = window;
        m_windowList.Add(window);
        window.OnCreate();
        if (bHide)
        {
            go.SetActive(false);
            window.uiWindowState = UIWindowStateEnum.Hide;
        }
        else
        {
            window.uiWindowState = go.activeSelf ? UIWindowStateEnum.Show : UIWindowStateEnum.Hide;
        }
    }

    private GameObject GetAnchorObject(UIWindow.WindowCamera windowCamera, Anchor anchor)
    {
        GameObject[] anchors = windowCamera == UIWindow.WindowCamera.UICamera ? UIAnchorObject : GameAnchorObject;
        return anchors[(int)anchor];
    }

    /// <summary>Moves a window to the same anchor under the other camera's root.</summary>
    public void MoveWindowToCamera(UIWindow window, UIWindow.WindowCamera windowCamera)
    {
        Anchor anchor = window.GetDefaultAnchor();
        GameObject[] from = window.CurWindowCamera == UIWindow.WindowCamera.UICamera ? UIAnchorObject : GameAnchorObject;
        Transform parent = window.mUIObject.transform.parent;
        for (int i = 0; i < from.Length; i++)
        {
            if (from[i] != null && from[i].transform == parent)
            {
                anchor = (Anchor)i;
            }
        }
        window.CurWindowCamera = windowCamera;
        GameObject to = GetAnchorObject(windowCamera, anchor);
        if (to != null)
        {
            window.mUIObject.transform.SetParent(to.transform, false);
        }
    }

    public bool IsVisible<T>() where T : UIWindow
    {
        return IsVisible(typeof(T).Name);
    }

    public bool IsVisible(string prefabName)
    {
        UIWindow window;
        return m_windows.TryGetValue(prefabName, out window) && window.Visible;
    }

    public void Update()
    {
        UIWindow[] windows = m_windowList.ToArray();
        foreach (UIWindow window in windows)
        {
            window.UpdateEffects();
            if (window.Visible)
            {
                window.OnUpdate();
            }
        }
    }

    /// <summary>BaseApplication forwards Unity's OnGUI here; the windows draw through NGUI, so there is nothing to do.</summary>
    public void OnGUI()
    {
    }
}
