/*
 * Helpers for the NGUI windows: find children and their components by name or a/b path (searched
 * anywhere below the given transform, depth first), hook clicks onto buttons, clone a template
 * item beside itself, screen positions of UI objects, and the window root a child belongs to.
 */
using System.Collections.Generic;
using UnityEngine;

public static class UIToolkits
{
    /// <summary>
    /// The transform named name (or reached by the path a/b) below trans, or trans itself when it
    /// bears the name; null when there is none.
    /// </summary>
    public static Transform FindChild(this Transform trans, string name)
    {
        if (trans == null)
        {
            return null;
        }
        if (name.IndexOf('/') < 0 && trans.name == name)
        {
            return trans;
        }
        Transform found = trans.Find(name);
        if (found != null)
        {
            return found;
        }
        for (int i = 0; i < trans.childCount; i++)
        {
            found = FindChild(trans.GetChild(i), name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static T FindComponent<T>(this Transform trans, string name) where T : Component
    {
        Transform child = FindChild(trans, name);
        return child != null ? child.GetComponent<T>() : null;
    }

    /// <summary>The first T on trans or below it.</summary>
    public static T FindComponent<T>(this Transform trans) where T : Component
    {
        if (trans == null)
        {
            return null;
        }
        T component = trans.GetComponent<T>();
        if (component != null)
        {
            return component;
        }
        for (int i = 0; i < trans.childCount; i++)
        {
            component = FindComponent<T>(trans.GetChild(i));
            if (component != null)
            {
                return component;
            }
        }
        return null;
    }

    /// <summary>Adds every T on trans and below it to list, depth first.</summary>
    public static void FindComponents<T>(this Transform trans, List<T> list) where T : Component
    {
        if (trans == null)
        {
            return;
        }
        list.AddRange(trans.GetComponents<T>());
        for (int i = 0; i < trans.childCount; i++)
        {
            FindComponents(trans.GetChild(i), list);
        }
    }

    /// <summary>Adds the T of every object named name on trans and below it to list.</summary>
    public static void FindComponents<T>(this Transform trans, string name, List<T> list) where T : Component
    {
        if (trans == null)
        {
            return;
        }
        if (trans.name == name)
        {
            list.AddRange(trans.GetComponents<T>());
        }
        for (int i = 0; i < trans.childCount; i++)
        {
            FindComponents(trans.GetChild(i), name, list);
        }
    }

    public static void SetActive(this Component component, bool active)
    {
        if (component != null)
        {
            component.gameObject.SetActive(active);
        }
    }

    /// <summary>Makes the clicks on go (through its UIButton) run callback, replacing any earlier one.</summary>
    public static void AddChildComponentMouseClick(this GameObject go, EventDelegate.Callback callback)
    {
        UIButton button = go.GetComponent<UIButton>();
        if (button == null)
        {
            button = go.AddComponent<UIButton>();
        }
        EventDelegate.Set(button.onClick, callback);
    }

    public static void AddChildComponentMouseClick(this Transform trans, string name, EventDelegate.Callback callback)
    {
        Transform child = FindChild(trans, name);
        if (child == null)
        {
            Debug.LogWarning("[UIToolkits] " + trans.name + " has no child " + name);
            return;
        }
        AddChildComponentMouseClick(child.gameObject, callback);
    }

    public static void AddChildComponentMouseClick(this GameObject go, string name, EventDelegate.Callback callback)
    {
        AddChildComponentMouseClick(go.transform, name, callback);
    }

    /// <summary>A copy of go under the same parent, at the same local position, rotation and scale.</summary>
    public static GameObject Instantiate(GameObject go)
    {
        GameObject clone = Object.Instantiate(go) as GameObject;
        clone.transform.SetParent(go.transform.parent, false);
        clone.transform.localPosition = go.transform.localPosition;
        clone.transform.localRotation = go.transform.localRotation;
        clone.transform.localScale = go.transform.localScale;
        return clone;
    }

    public static Vector2 GetUIObjectScreenPos(this Transform trans, Camera camera)
    {
        return GetUIObjectScreenPos(trans.position, camera);
    }

    /// <summary>The screen position of a world position seen by camera.</summary>
    public static Vector2 GetUIObjectScreenPos(Vector3 worldPos, Camera camera)
    {
        Vector3 pos = camera.WorldToScreenPoint(worldPos);
        return new Vector2(pos.x, pos.y);
    }

    /// <summary>The root of the window that trans is part of: the ancestor sitting directly on an anchor object.</summary>
    public static Transform FindWindow(Transform trans)
    {
        UIWindowManager manager = UIWindowManager.Singleton;
        while (trans != null && trans.parent != null)
        {
            if (IsAnchor(manager.UIAnchorObject, trans.parent) || IsAnchor(manager.GameAnchorObject, trans.parent))
            {
                return trans;
            }
            trans = trans.parent;
        }
        return null;
    }

    private static bool IsAnchor(GameObject[] anchors, Transform trans)
    {
        foreach (GameObject anchor in anchors)
        {
            if (anchor != null && anchor.transform == trans)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Tells the panels below go whether their widgets stay still, so NGUI can skip re-checking them.</summary>
    public static void SetStatic(GameObject go, bool isStatic)
    {
        List<UIPanel> panels = new List<UIPanel>();
        FindComponents(go.transform, panels);
        foreach (UIPanel panel in panels)
        {
            panel.widgetsAreStatic = isStatic;
        }
    }
}
