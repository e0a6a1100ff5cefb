// Stand-in for NGUI's UICamera: turns pointer input into OnPress/OnClick messages on the topmost box collider under a UI camera.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	static readonly List<UICamera> s_cameras = new List<UICamera>();

	GameObject m_pressed;

	// Delivers a click to an object as a tap on it would: OnPress(true), OnPress(false), OnClick.
	// Returns false when the object could not be tapped (inactive, or its collider is disabled).
	public static bool Click(GameObject go)
	{
		if (go == null || !go.activeInHierarchy)
		{
			return false;
		}
		Collider col = go.GetComponent<Collider>();
		if (col != null && !col.enabled)
		{
			return false;
		}
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		return true;
	}

	// The topmost enabled box collider under the screen point, searched in the hierarchy of each
	// enabled UICamera's root, cameras of higher depth first; null when nothing is hit.
	public static GameObject Raycast(Vector3 screenPos)
	{
		List<Camera> cameras = new List<Camera>();
		foreach (UICamera uiCamera in s_cameras)
		{
			Camera cam = uiCamera.GetComponent<Camera>();
			if (cam != null && cam.enabled)
			{
				cameras.Add(cam);
			}
		}
		cameras.Sort((a, b) => b.depth.CompareTo(a.depth));
		foreach (Camera cam in cameras)
		{
			GameObject best = null;
			int bestDepth = int.MinValue;
			Collect(cam.transform.root, cam, screenPos, ref best, ref bestDepth);
			if (best != null)
			{
				return best;
			}
		}
		return null;
	}

	static void Collect(Transform t, Camera cam, Vector3 screenPos, ref GameObject best, ref int bestDepth)
	{
		if (!t.gameObject.activeSelf)
		{
			return;
		}
		BoxCollider box = t.GetComponent<BoxCollider>();
		if (box != null && box.enabled && Contains(cam, box, screenPos))
		{
			int depth = RaycastDepth(t);
			if (depth >= bestDepth)
			{
				best = t.gameObject;
				bestDepth = depth;
			}
		}
		for (int i = 0; i < t.childCount; i++)
		{
			Collect(t.GetChild(i), cam, screenPos, ref best, ref bestDepth);
		}
	}

	static bool Contains(Camera cam, BoxCollider box, Vector3 screenPos)
	{
		Transform t = box.transform;
		float z = cam.WorldToScreenPoint(t.position).z;
		Vector3 local = t.InverseTransformPoint(cam.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, z)));
		return Mathf.Abs(local.x - box.center.x) <= box.size.x * 0.5f
			&& Mathf.Abs(local.y - box.center.y) <= box.size.y * 0.5f;
	}

	// Panel depth first, then the depth of the object's widget (or of its lowest child widget).
	static int RaycastDepth(Transform t)
	{
		UIPanel panel = t.GetComponentInParent<UIPanel>();
		int depth = panel != null ? panel.depth * 1000 : 0;
		UIWidget widget = t.GetComponent<UIWidget>();
		if (widget != null)
		{
			return depth + widget.depth;
		}
		UIWidget[] children = t.GetComponentsInChildren<UIWidget>();
		if (children.Length == 0)
		{
			return depth;
		}
		int min = int.MaxValue;
		foreach (UIWidget child in children)
		{
			min = Mathf.Min(min, child.depth);
		}
		return depth + min;
	}

	void OnEnable()
	{
		s_cameras.Add(this);
	}

	void OnDisable()
	{
		s_cameras.Remove(this);
	}

	// The first enabled UICamera reads the pointer for all of them.
	void Update()
	{
		if (s_cameras.Count == 0 || s_cameras[0] != this)
		{
			return;
		}
		if (Input.GetMouseButtonDown(0))
		{
			m_pressed = Raycast(Input.mousePosition);
			if (m_pressed != null)
			{
				m_pressed.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			}
		}
		if (Input.GetMouseButtonUp(0) && m_pressed != null)
		{
			GameObject pressed = m_pressed;
			m_pressed = null;
			pressed.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			if (Raycast(Input.mousePosition) == pressed)
			{
				pressed.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
