/*
 * Mutable record with only public fields and no methods. It bundles references to sprites,
 * tweeners, particles, transforms and a FlyAttractor with timing values and flags, so one flying
 * effect's whole state can travel as a single object.
 */
using UnityEngine;

public class FlyEffectData
{
    public UISprite sprite;
    public UISprite shadow;
    public GameObject flyingObj;
    public ParticleSystem particle;
    public string partileName;
    public EffectSprite effectSprite;
    public float effectWaitTime;
    public Vector2 curSpeed;
    /// <summary>
    /// Stored callback with no invocation in this class; it can be left null.
    /// </summary>
    public System.Action action;
    public float startTime;
    public Transform trans;
    public Transform trailing;
    public Transform arrivedEffect;
    public EffectCase effectCase;
    public TweenPosition posTweener;
    public TweenPosition curvePosTweener;
    /// <summary>
    /// Refers to a FlyAttractor, which is likewise plain data.
    /// </summary>
    public FlyAttractor attractor;
    public TweenScale shadowScaleTweener;
    public Vector3 start;
    public Vector3 end;
    public float duration;
    public float lifeTime;
    public float displayDelyTime;
    public TweenScale scaleTweener;
    public TweenAlpha alphaTweener;
    public TweenRotation rotationTweener;
    public Transform tweenAttachTrans;
    public GameObject tweenParticle;
    public string audioName;
    public float audioTime;
    public float tweenParticleTime;
    public float callbackTime;

    public float finishedTweenerLifeTime;
    public float flyTweenerLifeTime;

    public bool playingTrailing;
    public bool hideSelf;
}
