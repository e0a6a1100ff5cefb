/*
 * Tweens the value of the UISlider on the same object from one value to another.
 */
using UnityEngine;

public class TweenSlider : UITweener
{
    public float from;

    public float to;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        UISlider slider = GetComponent<UISlider>();
        if (slider != null)
        {
            slider.value = Mathf.Lerp(from, to, factor);
        }
    }

    public static TweenSlider Begin(UISlider slider, float duration, float from, float to)
    {
        TweenSlider comp = Begin<TweenSlider>(slider.gameObject, duration);
        comp.from = from;
        comp.to = to;
        comp.Sample(0f, false);
        return comp;
    }
}
