/*
 * Immediate-mode drawer for debug and editor overlays on the game area: DrawText and DrawSprite
 * show a label or sprite under an id at a pixel position (x right, y down from the parent's
 * origin; the game area's centre anchor when no parent is given) at the depth CurDepth. An item
 * that is not drawn again before the next Update is removed.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIDrawer
{
    public static UIDrawer Singleton;

    public int CurDepth;

    private readonly Dictionary<string, UIWidget> m_items = new Dictionary<string, UIWidget>();
    private readonly HashSet<string> m_drawn = new HashSet<string>();

    public UIDrawer()
    {
        Singleton = this;
    }

    public void DrawText(string id, int x, int y, string text, Transform parent = null, int fontSize = 24)
    {
        UILabel label = Get<UILabel>("Text:" + id, x, y, parent);
        label.text = text;
        label.fontSize = fontSize;
    }

    public void DrawSprite(string id, int x, int y, string spriteName, int width, int height, Transform parent = null)
    {
        UISprite sprite = Get<UISprite>("Sprite:" + id, x, y, parent);
        sprite.spriteName = spriteName;
        if (width > 0 && height > 0)
        {
            sprite.width = width;
            sprite.height = height;
        }
        else
        {
            sprite.MakePixelPerfect();
        }
    }

    private T Get<T>(string key, int x, int y, Transform parent) where T : UIWidget
    {
        UIWidget widget;
        if (!m_items.TryGetValue(key, out widget) || widget == null)
        {
            GameObject go = new GameObject(key);
            widget = go.AddComponent<T>();
            m_items[key] = widget;
        }
        if (parent == null && UIWindowManager.Singleton != null)
        {
            GameObject anchor = UIWindowManager.Singleton.GameAnchorObject[(int)UIWindowManager.Anchor.Center];
            parent = anchor != null ? anchor.transform : null;
        }
        if (widget.transform.parent != parent)
        {
            widget.transform.SetParent(parent, false);
        }
        widget.transform.localPosition = new Vector3(x, -y, 0f);
        widget.depth = CurDepth;
        widget.gameObject.SetActive(true);
        m_drawn.Add(key);
        return (T)widget;
    }

    public void Update()
    {
        List<string> stale = new List<string>();
        foreach (KeyValuePair<string, UIWidget> item in m_items)
        {
            if (!m_drawn.Contains(item.Key))
            {
                stale.Add(item.Key);
            }
        }
        foreach (string key in stale)
        {
            if (m_items[key] != null)
            {
                Object.Destroy(m_items[key].gameObject);
            }
            m_items.Remove(key);
        }
        m_drawn.Clear();
    }
}
