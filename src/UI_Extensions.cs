/*
 * Extension helpers: a child's component by name or a/b path, and setting one axis of a local
 * position or scale.
 */
using UnityEngine;

public static class UI_Extensions
{
    public static T FindChild<T>(this Transform trans, string name) where T : Component
    {
        return UIToolkits.FindComponent<T>(trans, name);
    }

    public static void LocalPositionX(this Component component, float x)
    {
        Vector3 pos = component.transform.localPosition;
        component.transform.localPosition = new Vector3(x, pos.y, pos.z);
    }

    public static void LocalPositionY(this Component component, float y)
    {
        Vector3 pos = component.transform.localPosition;
        component.transform.localPosition = new Vector3(pos.x, y, pos.z);
    }

    public static void LocalPositionZ(this Component component, float z)
    {
        Vector3 pos = component.transform.localPosition;
        component.transform.localPosition = new Vector3(pos.x, pos.y, z);
    }

    public static void LocalScaleX(this Component component, float x)
    {
        Vector3 scale = component.transform.localScale;
        component.transform.localScale = new Vector3(x, scale.y, scale.z);
    }

    public static void LocalPositionX(this GameObject go, float x)
    {
        LocalPositionX(go.transform, x);
    }

    public static void LocalPositionY(this GameObject go, float y)
    {
        LocalPositionY(go.transform, y);
    }
}
