/*
 * Saves and restores the settings of an NGUI tweener so a tutorial animation can be put back to
 * its configured values. CopyTweener must be called before ReloadTweener. Otherwise the reload
 * writes default values, such as a null curve and zero duration. Only one tweener's values are
 * held at a time: alpha uses two floats, while scale, position and rotation share one Vector3
 * pair.
 */
using UnityEngine;

public class FtueAnim : MonoBehaviour
{
    public UITweener anim;
    public Vector3 originalScale;
    public Vector3 originalPos;
    public Vector3 originalEulerAngles;
    public float originalAlpha;
    private AnimationCurve m_animationCurve;
    private UITweener.Style m_style;
    private Vector3 m_from;
    private Vector3 m_to;
    private float m_fromv;
    private float m_tov;
    private float m_duration;
    private float m_delay;

    /// <summary>
    /// Null is ignored. The shared curve, style, duration and delay are stored for every tweener
    /// type.
    /// </summary>
    public void CopyTweener(UITweener tweener)
    {
        if (tweener != null)
        {
            this.m_animationCurve = tweener.animationCurve;
            this.m_style = tweener.style;
            this.m_duration = tweener.duration;
            this.m_delay = tweener.delay;
            // Only the first matching type is stored. Other tweener kinds keep just the shared
            // settings, and any earlier from/to values are left unchanged.
            if (tweener is TweenAlpha)
            {
                this.m_fromv = ((TweenAlpha)tweener).from;
                this.m_tov = ((TweenAlpha)tweener).to;
            }
            else if (tweener is TweenScale)
            {
                this.m_from = ((TweenScale)tweener).from;
                this.m_to = ((TweenScale)tweener).to;
            }
            else if (tweener is TweenPosition)
            {
                this.m_from = ((TweenPosition)tweener).from;
                this.m_to = ((TweenPosition)tweener).to;
            }
            else if (tweener is TweenRotation)
            {
                this.m_from = ((TweenRotation)tweener).from;
                this.m_to = ((TweenRotation)tweener).to;
            }
        }
    }

    /// <summary>
    /// Writes the stored values back. Loading into a different tween type than the copied one
    /// applies whatever from/to pair was last stored.
    /// </summary>
    public void ReloadTweener(UITweener tweener)
    {
        if (tweener != null)
        {
            tweener.animationCurve = this.m_animationCurve;
            tweener.style = this.m_style;
            tweener.duration = this.m_duration;
            tweener.delay = this.m_delay;
            // Alpha reads the float pair, and the other three types all read the same Vector3
            // pair.
            if (tweener is TweenAlpha)
            {
                ((TweenAlpha)tweener).from = this.m_fromv;
                ((TweenAlpha)tweener).to = this.m_tov;
            }
            else if (tweener is TweenScale)
            {
                ((TweenScale)tweener).from = this.m_from;
                ((TweenScale)tweener).to = this.m_to;
            }
            else if (tweener is TweenPosition)
            {
                ((TweenPosition)tweener).from = this.m_from;
                ((TweenPosition)tweener).to = this.m_to;
            }
            else if (tweener is TweenRotation)
            {
                ((TweenRotation)tweener).from = this.m_from;
                ((TweenRotation)tweener).to = this.m_to;
            }
        }
    }
}
