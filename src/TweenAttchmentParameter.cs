/*
 * Carries no logic, only Inspector-set values for a panel's exit animation: timing, audio,
 * particle and depth settings, plus position, scale, alpha and rotation blocks. Each block has a
 * use flag, a UITweener.Style, a curve, a duration and a delay.
 */
using UnityEngine;

/// <summary>
/// Tween双击退出界面时的的属性
/// </summary>
public class TweenAttchmentParameter : MonoBehaviour
{
    public string attachName;
    public bool hideSelfOnPlay;
    public bool delyButShow;
    public float totalTime;
    public float callbackTime;
    public string audioName;
    public float audioTime;
    public int depth;
    public Vector2 spriteSize;
    public GameObject particle;
    public float particleTime;
    public Vector3 particlePos;
    //$--位置变化
    public bool usePos;
    /// <summary>
    /// NGUI's Style chooses Once, Loop or PingPong playback for the position tween; the scale,
    /// alpha and rotation blocks use the same choice.
    /// </summary>
    public UITweener.Style posType;
    public AnimationCurve posCure;
    public float posDuration;
    public float posDely;
    public bool posReverse;
    public Vector3 posMoveOffset;
    //$--大小缩放
    public bool useScale;
    public UITweener.Style scaleType;
    public AnimationCurve scaleCure;
    public float scaleDuration;
    public float scaleDely;
    //$--默认就是从界面真正的几何缩放
    public Vector3 scaleFrom;
    public Vector3 scaleTo;
    //$--透明变化
    public bool useAlpha;
    public UITweener.Style alphaType;
    public AnimationCurve alphaCure;
    public float alphaDuration;
    public float alphaDely;
    public float alphaFrom;
    public float alphaTo;
    //$--旋转变化
    public bool useRotation;
    public UITweener.Style rotationType;
    public AnimationCurve rotationCure;
    public float rotationDuration;
    public float rotationDely;
    //$--旋转角度，默认就是界面的角度，一般不用填
    public Vector3 rotationFrom;
    public Vector3 rotationTo;
}
