using Newtonsoft.Json;
using UnityEngine;
using System;
using Object = UnityEngine.Object;
using Ionic.Zlib;

/// <summary>
/// 飞行设置数据描述
/// </summary>
public class FlyEffectAnimationParameter : MonoBehaviour
{
    /// <summary>
    /// 图标贴图名字
    /// </summary>
    public string curveName;

    /// <summary>
    /// 飞行时的音效
    /// </summary>
    public string audioName;

    /// <summary>
    /// 音效播放时间
    /// </summary>
    public float audioTime;

    /// <summary>
    /// 飞行前的延迟时间
    /// </summary>
    public float flyDely;

    /// <summary>
    /// 飞行持续时间
    /// </summary>
    public float flyDuration;

    /// <summary>
    /// 飞行动画结束后，飞行物体结束时间
    /// </summary>
    public float callbackTime;

    /// <summary>
    /// 是否移动飞行对象
    /// </summary>
    public bool useMovingObj;

    /// <summary>
    /// 飞行对象
    /// </summary>
    public GameObject movingObj;

    /// <summary>
    /// 飞行对象设置
    /// </summary>
    public bool useMoving;

    /// <summary>
    /// 飞行运动曲线
    /// </summary>
    public AnimationCurve movingPos;

    /// <summary>
    /// 飞行物体大小
    /// </summary>
    public Vector2 flySize;

    /// <summary>
    /// 阴影图片
    /// </summary>
    public string shadowImg;

    /// <summary>
    /// 阴影大小
    /// </summary>
    public Vector2 shadowSize;

    /// <summary>
    /// 阴影位置偏移
    /// </summary>
    public Vector3 shadowOffSet;

    /// <summary>
    /// 是否采用曲线飞行
    /// </summary>
    public bool withCurveFly;

    /// <summary>
    /// 曲线飞行案例
    /// 1. 从起始位置飞行到目标
    /// 2. 从目标位置飞行到起始位置
    /// 3. 从自定义位置飞行到自定义位置
    /// 4. 从起始位置到结束位置再回头飞到起始位置
    /// </summary>
    public CurveFlyCase curveFlyCase;

    /// <summary>
    /// 飞行曲线
    /// </summary>
    public AnimationCurve curvePos;

    /// <summary>
    /// 飞行开始位置
    /// </summary>
    public Vector3 curvePosFrom;

    /// <summary>
    /// 飞行结束位置
    /// </summary>
    public Vector3 curvePosTo;

    /// <summary>
    /// 拖尾特效
    /// </summary>
    public GameObject trailing;

    /// <summary>
    /// 拖尾持续时间
    /// </summary>
    public float trailingDuration;

    /// <summary>
    /// 飞行物体到达终点特效
    /// </summary>
    public GameObject arrivedEffect;

    /// <summary>
    /// 到达终点特效持续时间
    /// </summary>
    public float arrivedDuration;


    /// <summary>
    /// 飞行过程物体是否缩放
    /// </summary>
    public bool useMovingScale;

    /// <summary>
    /// 缩放动画曲线
    /// </summary>
    public AnimationCurve movingScale;

    /// <summary>
    /// 缩放持续时间
    /// </summary>
    public float movingScaleDuration;

    /// <summary>
    /// 缩放设置
    /// </summary>
    public UITweener.Style movingScaleType;

    /// <summary>
    /// 缩放开始值
    /// </summary>
    public Vector3 movingScaleFrom;

    /// <summary>
    /// 缩放终值
    /// </summary>
    public Vector3 movingScaleTo;

    /// <summary>
    /// 飞行过程物体是否旋转
    /// </summary>
    public bool useMovingRatation;

    /// <summary>
    /// 旋转动画
    /// </summary>
    public AnimationCurve movingRatation;

    /// <summary>
    /// 旋转持续时间
    /// </summary>
    public float movingRotationDuration;

    /// <summary>
    /// 旋转类型
    /// </summary>
    public UITweener.Style movingRotationType;

    /// <summary>
    /// 旋转开始值
    /// </summary>
    public Vector3 movingRotationFrom;

    /// <summary>
    /// 旋转终值
    /// </summary>
    public Vector3 movingRotationTo;

    /// <summary>
    /// 飞行物体是否使用透明度动画 
    /// </summary>
    public bool useMovingAlpha;

    /// <summary>
    /// 透明度动画曲线
    /// </summary>
    public AnimationCurve movingAlpha;

    /// <summary>
    /// 透明度动画持续时间
    /// </summary>
    public float movingAlphaDuration;

    /// <summary>
    /// 透明度动画：增减
    /// </summary>
    public UITweener.Style movingAlphaType;

    /// <summary>
    /// 透明度动画开始值
    /// </summary>
    public float movingAlphaFrom;

    /// <summary>
    /// 透明度动画终值
    /// </summary>
    public float movingAlphaTo;

    /// <summary>
    /// 飞行结束后物体是否使用缩放动画
    /// </summary>
    public bool useFinishedScale;

    /// <summary>
    /// 缩放动画曲线
    /// </summary>
    public AnimationCurve finishedScale;

    /// <summary>
    /// 缩放动画起始值
    /// </summary>
    public Vector3 finishedScaleFrom;

    /// <summary>
    /// 缩放动画终值
    /// </summary>
    public Vector3 finishedScaleTo;

    /// <summary>
    /// 缩放动画持续时间
    /// </summary>
    public float finishedScaleDuration;

    /// <summary>
    /// 缩放动画延迟播放时间
    /// </summary>
    public float finishedScaleDely;

    /// <summary>
    /// 飞行结束后物体是否使用透明度动画 
    /// </summary>
    public bool useFinishedAlpha;

    /// <summary>
    /// 透明度动画曲线
    /// </summary>
    public AnimationCurve finishedAlpha;

    /// <summary>
    /// 透明度动画开始值
    /// </summary>
    public float finishedAlphaFrom;

    /// <summary>
    /// 透明度动画终值
    /// </summary>
    public float finishedAlphaTo;

    /// <summary>
    /// 透明度动画持续时间
    /// </summary>
    public float finishedAlphaDuration;

    /// <summary>
    /// 透明度动画延迟播放时间
    /// </summary>
    public float finishedAlphaDely;

    /// <summary>
    /// 飞行结束后物体是否使用旋转动画
    /// </summary>
    public bool useFinishedRotation;

    /// <summary>
    /// 旋转动画曲线
    /// </summary>
    public AnimationCurve finishedRotation;

    /// <summary>
    /// 旋转动画开始值
    /// </summary>
    public Vector3 finishedRotationFrom;

    /// <summary>
    /// 旋转动画终值
    /// </summary>
    public Vector3 finishedRotationTo;

    /// <summary>
    /// 旋转动画持续时间
    /// </summary>
    public float finishedRotationDuration;

    /// <summary>
    /// 旋转动画延迟时间
    /// </summary>
    public float finishedRotationDely;
}
