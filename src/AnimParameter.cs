using System;
using UnityEngine;

// Parameters of one FlyEffectManager fly or tween effect; zero values fall back to the effect's configuration.
public class AnimParameter
{
    public string effectName;
    public string imgName;
    public EffectSprite spriteAtlast;
    public bool justImg;
    public string audio;
    public Action callback;
    public float delay;
    public float duration;

    public Vector3 posFrom;
    public Vector3 posTo;
    public float posDely;
    public float posDuration;

    public Vector3 scaleFrom;
    public Vector3 scaleTo;
    public float scaleDely;
    public float scaleDuration;

    public Vector3 rotationFrom;
    public Vector3 rotationTo;
    public float rotationDely;
    public float roattionDuration;

    public float alphaFrom;
    public float alphaTo;
    public float alphaDely;
    public float alphaDuration;
}
