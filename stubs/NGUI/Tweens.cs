// Stand-in for NGUI's tweens (UITweener, TweenAlpha/Color/Position/Rotation/Scale, AnimationOrTween.Direction) and TypewriterEffect: they advance with Time.
using System.Collections.Generic;
using UnityEngine;

namespace AnimationOrTween
{
	public enum Direction { Reverse = -1, Forward = 1 }
}

public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop, PingPong }

	public static UITweener current;

	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	public Style style = Style.Once;
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float m_factor;
	float m_sign = 1f;
	bool m_started;
	float m_startTime;

	public AnimationOrTween.Direction direction
	{
		get { return m_sign < 0f ? AnimationOrTween.Direction.Reverse : AnimationOrTween.Direction.Forward; }
	}

	public float tweenFactor
	{
		get { return m_factor; }
		set { m_factor = Mathf.Clamp01(value); }
	}

	// Gets or adds a tween of type T on the object and restarts it forward over the given duration.
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null)
		{
			comp = go.AddComponent<T>();
		}
		comp.m_started = false;
		comp.m_factor = 0f;
		comp.m_sign = 1f;
		comp.duration = duration;
		comp.delay = 0f;
		comp.style = Style.Once;
		comp.animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
		comp.onFinished.Clear();
		comp.enabled = true;
		return comp;
	}

	protected void Update()
	{
		if (!m_started)
		{
			m_started = true;
			m_startTime = Time.time + delay;
		}
		if (Time.time < m_startTime)
		{
			return;
		}
		m_factor += duration > 0f ? m_sign * Time.deltaTime / duration : m_sign;

		if (style == Style.Loop)
		{
			if (m_factor > 1f || m_factor < 0f)
			{
				m_factor -= Mathf.Floor(m_factor);
			}
		}
		else if (style == Style.PingPong)
		{
			if (m_factor > 1f)
			{
				m_factor = Mathf.Clamp01(2f - m_factor);
				m_sign = -m_sign;
			}
			else if (m_factor < 0f)
			{
				m_factor = Mathf.Clamp01(-m_factor);
				m_sign = -m_sign;
			}
		}

		if (style == Style.Once && (m_sign > 0f ? m_factor >= 1f : m_factor <= 0f))
		{
			m_factor = Mathf.Clamp01(m_factor);
			Sample(m_factor, true);
			enabled = false;
			UITweener previous = current;
			current = this;
			try
			{
				EventDelegate.Execute(onFinished);
			}
			finally
			{
				current = previous;
			}
		}
		else
		{
			Sample(m_factor, false);
		}
	}

	public void Sample(float factor, bool isFinished)
	{
		float t = Mathf.Clamp01(factor);
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(t) : t, isFinished);
	}

	public void Play(bool forward = true)
	{
		m_sign = forward ? 1f : -1f;
		if (!enabled)
		{
			enabled = true;
			m_started = false;
		}
		Sample(m_factor, false);
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	public void ResetToBeginning()
	{
		m_started = false;
		m_factor = m_sign < 0f ? 1f : 0f;
		Sample(m_factor, false);
	}

	public void AddOnFinished(EventDelegate.Callback callback)
	{
		EventDelegate.Add(onFinished, callback);
	}

	// Applies the curve-mapped factor (0 at from, 1 at to) to the target.
	protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		UIRect rect = GetComponent<UIRect>();
		if (rect != null)
		{
			rect.alpha = Mathf.Lerp(from, to, factor);
		}
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null)
		{
			widget.color = Color.Lerp(from, to, factor);
		}
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;
	public bool worldSpace;
	public int Snap;

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, bool worldSpace)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.worldSpace = worldSpace;
		comp.from = worldSpace ? go.transform.position : go.transform.localPosition;
		comp.to = pos;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		Vector3 value = from * (1f - factor) + to * factor;
		if (worldSpace)
		{
			transform.position = value;
		}
		else
		{
			transform.localPosition = value;
		}
	}
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public static TweenRotation Begin(GameObject go, float duration, Vector3 from, Vector3 to)
	{
		TweenRotation comp = Begin<TweenRotation>(go, duration);
		comp.from = from;
		comp.to = to;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localRotation = Quaternion.Euler(from * (1f - factor) + to * factor);
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localScale = from * (1f - factor) + to * factor;
	}
}

public class TypewriterEffect : MonoBehaviour
{
	public int charsPerSecond = 20;

	string m_fullText;
	float m_shown;

	// Takes the label's current text and reveals it again from the first character.
	public void ResetToBeginning()
	{
		UILabel label = GetComponent<UILabel>();
		if (label != null)
		{
			m_fullText = label.text;
			m_shown = 0f;
			label.text = "";
		}
	}

	void Update()
	{
		UILabel label = GetComponent<UILabel>();
		if (label == null)
		{
			return;
		}
		if (m_fullText == null)
		{
			ResetToBeginning();
		}
		if (m_shown < m_fullText.Length)
		{
			m_shown += charsPerSecond * Time.deltaTime;
			label.text = m_fullText.Substring(0, Mathf.Min((int)m_shown, m_fullText.Length));
		}
	}
}
