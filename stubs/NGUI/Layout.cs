// Stand-in for NGUI's layout scripts (UIRoot, UIAnchor, UIScrollView, UITable): they scale, place and arrange transforms.
using UnityEngine;

// Scales the UI root so that manualHeight virtual pixels span a camera of orthographic size 1.
public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	void Start()
	{
		UpdateScale();
	}

	void Update()
	{
		UpdateScale();
	}

	void UpdateScale()
	{
		if (manualHeight > 0)
		{
			float s = 2f / Mathf.Clamp(manualHeight, minimumHeight, maximumHeight);
			transform.localScale = new Vector3(s, s, s);
		}
	}
}

// Keeps the object at one side of the camera's view.
public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Camera uiCamera;
	public Side side = Side.Center;

	void Update()
	{
		Camera cam = uiCamera != null ? uiCamera : transform.root.GetComponentInChildren<Camera>();
		if (cam == null)
		{
			return;
		}
		float x = 0.5f;
		float y = 0.5f;
		if (side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft)
		{
			x = 0f;
		}
		else if (side == Side.BottomRight || side == Side.Right || side == Side.TopRight)
		{
			x = 1f;
		}
		if (side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight)
		{
			y = 0f;
		}
		else if (side == Side.TopLeft || side == Side.Top || side == Side.TopRight)
		{
			y = 1f;
		}
		float z = cam.WorldToScreenPoint(transform.position).z;
		transform.position = cam.ViewportToWorldPoint(new Vector3(x, y, z));
	}
}

// A dragged panel; ResetPosition moves it back to where it was when it started.
public class UIScrollView : MonoBehaviour
{
	bool m_hasStart;
	Vector3 m_startPosition;
	Vector2 m_startClipOffset;

	public UIPanel panel
	{
		get { return GetComponent<UIPanel>(); }
	}

	void Start()
	{
		RememberStart();
	}

	void RememberStart()
	{
		if (!m_hasStart)
		{
			m_hasStart = true;
			m_startPosition = transform.localPosition;
			m_startClipOffset = panel != null ? panel.clipOffset : Vector2.zero;
		}
	}

	public void ResetPosition()
	{
		RememberStart();
		transform.localPosition = m_startPosition;
		if (panel != null)
		{
			panel.clipOffset = m_startClipOffset;
		}
	}
}

// Lays out its active children in rows of `columns` cells (0: one row), each cell sized by the
// widgets under the child, going down from the table's origin.
public class UITable : MonoBehaviour
{
	public int columns;
	public Vector2 padding;
	public bool repositionNow;

	void Start()
	{
		Reposition();
	}

	void LateUpdate()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	void Reposition()
	{
		float x = 0f;
		float y = 0f;
		float rowHeight = 0f;
		int column = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			Vector3 min;
			Vector3 max;
			Bounds(child, out min, out max);
			Vector3 pos = child.localPosition;
			child.localPosition = new Vector3(x + padding.x - min.x, y - padding.y - max.y, pos.z);
			x += max.x - min.x + padding.x * 2f;
			rowHeight = Mathf.Max(rowHeight, max.y - min.y + padding.y * 2f);
			if (columns > 0 && ++column >= columns)
			{
				column = 0;
				x = 0f;
				y -= rowHeight;
				rowHeight = 0f;
			}
		}
	}

	// Extent of the child's active widgets, in table space relative to the child's position.
	void Bounds(Transform child, out Vector3 min, out Vector3 max)
	{
		min = Vector3.zero;
		max = Vector3.zero;
		bool any = false;
		foreach (UIWidget widget in child.GetComponentsInChildren<UIWidget>())
		{
			Vector2 offset = PivotOffset(widget.pivot);
			for (int corner = 0; corner < 4; corner++)
			{
				float cx = ((corner & 1) - offset.x) * widget.width;
				float cy = ((corner >> 1) - offset.y) * widget.height;
				Vector3 p = transform.InverseTransformPoint(widget.transform.TransformPoint(new Vector3(cx, cy, 0f))) - child.localPosition;
				min = any ? Vector3.Min(min, p) : p;
				max = any ? Vector3.Max(max, p) : p;
				any = true;
			}
		}
	}

	// Where the pivot sits within the widget, from its bottom-left corner (0..1 in x and y).
	static Vector2 PivotOffset(UIWidget.Pivot pivot)
	{
		int i = (int)pivot;
		return new Vector2((i % 3) * 0.5f, 1f - (i / 3) * 0.5f);
	}
}
