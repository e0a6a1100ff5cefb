// Stand-in for NGUI's interaction scripts (EventDelegate, buttons, toggles, progress bars, sliders, inputs): they raise their delegates.
using System;
using System.Collections.Generic;
using UnityEngine;

// Serializable so that a copied object's lists keep their callbacks.
[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	Callback m_callback;

	public EventDelegate(Callback callback)
	{
		m_callback = callback;
	}

	public void Execute()
	{
		if (m_callback != null)
		{
			m_callback();
		}
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		list.Clear();
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		foreach (EventDelegate del in list)
		{
			if (del.m_callback == callback)
			{
				return del;
			}
		}
		EventDelegate added = new EventDelegate(callback);
		list.Add(added);
		return added;
	}

	// Runs a snapshot, so callbacks may change the list they were called from.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		foreach (EventDelegate del in list.ToArray())
		{
			del.Execute();
		}
	}
}

public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Disabled }

	protected State m_state = State.Normal;
	bool m_hasDefaultColor;
	Color m_defaultColor;

	public Color defaultColor
	{
		get
		{
			if (!m_hasDefaultColor)
			{
				UIWidget widget = GetComponent<UIWidget>();
				m_defaultColor = widget != null ? widget.color : Color.white;
				m_hasDefaultColor = true;
			}
			return m_defaultColor;
		}
		set
		{
			m_defaultColor = value;
			m_hasDefaultColor = true;
			ApplyColor();
		}
	}

	public void SetState(State state, bool instant)
	{
		m_state = state;
		ApplyColor();
	}

	void ApplyColor()
	{
		Color normal = defaultColor;
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null)
		{
			widget.color = m_state == State.Disabled ? new Color(0.5f, 0.5f, 0.5f, normal.a) : normal;
		}
	}
}

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public bool pixelSnap;
	string m_normalSprite;
	bool m_disabled;

	public bool isEnabled
	{
		get
		{
			if (!enabled)
			{
				return false;
			}
			Collider col = GetComponent<Collider>();
			return col != null ? col.enabled : !m_disabled;
		}
		set
		{
			if (isEnabled == value)
			{
				return;
			}
			Collider col = GetComponent<Collider>();
			if (col != null)
			{
				col.enabled = value;
			}
			m_disabled = !value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	public string normalSprite
	{
		get
		{
			if (m_normalSprite == null)
			{
				UISprite sprite = GetComponent<UISprite>();
				return sprite != null ? sprite.spriteName : null;
			}
			return m_normalSprite;
		}
		set
		{
			m_normalSprite = value;
			UISprite sprite = GetComponent<UISprite>();
			if (sprite != null)
			{
				sprite.spriteName = value;
				if (pixelSnap)
				{
					sprite.MakePixelPerfect();
				}
			}
		}
	}

	void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onClick);
			}
			finally
			{
				current = null;
			}
		}
	}
}

public class UIToggle : MonoBehaviour
{
	static readonly List<UIToggle> s_active = new List<UIToggle>();

	public static UIToggle current;

	// Toggles sharing a non-zero group act as radio buttons.
	public int group;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool m_value;

	public bool value
	{
		get { return m_value; }
		set { Set(value, true); }
	}

	public void SetWithoutTrigger(bool state)
	{
		Set(state, false);
	}

	void Set(bool state, bool notify)
	{
		if (m_value == state)
		{
			return;
		}
		m_value = state;
		if (state && group != 0)
		{
			foreach (UIToggle other in s_active.ToArray())
			{
				if (other != this && other.group == group)
				{
					other.Set(false, notify);
				}
			}
		}
		if (notify)
		{
			UIToggle previous = current;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = previous;
			}
		}
	}

	void OnEnable()
	{
		s_active.Add(this);
	}

	void OnDisable()
	{
		s_active.Remove(this);
	}

	void OnClick()
	{
		if (enabled && !(group != 0 && m_value))
		{
			value = !m_value;
		}
	}
}

public class UIProgressBar : MonoBehaviour
{
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	float m_value = 1f;

	public float value
	{
		get { return m_value; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (m_value == v)
			{
				return;
			}
			m_value = v;
			UIProgressBar previous = current;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = previous;
			}
		}
	}
}

public class UISlider : UIProgressBar
{
}

public class UIInput : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public bool isSelected;
	string m_value = "";

	public string value
	{
		get { return m_value; }
		set
		{
			string v = value ?? "";
			if (m_value == v)
			{
				return;
			}
			m_value = v;
			EventDelegate.Execute(onChange);
		}
	}
}
