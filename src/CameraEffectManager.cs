/*
 * Runs timed full-screen camera effects from one per-frame Update call: a blur and colour-mask
 * fade, a field-of-view ease on the map camera, pooled twirl and shock-wave effects, and single
 * focus, widescreen-bar and shake effects. Each Add or Start method enables an image-effect
 * component on the game camera, sets its starting values and stamps a start time from
 * Timer.GetSysTimeSinceStartUp. Update then reads the elapsed time and interpolates the
 * component's parameters until the effect's duration runs out, and then disables it. A start time
 * above 0.1 marks an effect as running and zero marks it idle. Construct the manager once, after
 * GlobalVars.cameraGame is set, and call Update every frame.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;
public class CameraEffectManager
{
    /// <summary>
    /// Durations are in seconds. ShpereSize is both the twirl's starting radius and the start-time
    /// threshold that separates running effects from idle ones. FocusTime and the frame constants
    /// also serve in Update as widescreen sizes and as blur thresholds.
    /// </summary>
    const float ShockWaveTime = 0.7f;
    const float ShpereTime = 0.45f;
    const float ShpereSize = 0.1f;
    const float FocusTime = 0.8f;
    const float FrameEffectStartTime = 0.3f;
    const float FrameEffectEndTime = 0.2f;

    /// <summary>
    /// Twirl effects that are animating. Finished ones move to the free list and AddShpereEffect
    /// re-enables them instead of adding new components, so the camera keeps every component it was
    /// given.
    /// </summary>
    List<CustomCameraEffect> m_sphereComponents = new List<CustomCameraEffect>();
    List<CustomCameraEffect> m_freeSphereComponents = new List<CustomCameraEffect>();
    /// <summary>
    /// Shock-wave pool, which works the same way as the twirl lists.
    /// </summary>
    List<CustomCameraEffect> m_shockWavesComponents = new List<CustomCameraEffect>();
    List<CustomCameraEffect> m_freeShockWavesComponents = new List<CustomCameraEffect>();
    CustomCameraEffect m_focusEffect = new CustomCameraEffect();
    CustomCameraEffect m_frameEffect = new CustomCameraEffect();
    CustomCameraEffect m_shakeCameraEffect = new CustomCameraEffect();
    /// <summary>
    /// Field-of-view values for the map camera. Update eases the camera toward m_fovTarget, which
    /// BlurGameArea sets to one of these.
    /// </summary>
    public static float BaseFOV = 28.0f;
    public static float FocusFOV = 24.0f;
    public float m_fovTarget = 28.0f;
    /// <summary>
    /// Timing of the focus effect, set by AddForcusEffect and read by Update.
    /// </summary>
    float m_focusStartDuration = 0.0f;
    float m_focusEndDuration = 0.0f;
    float m_focusIntensity = 0.0f;
    float m_focusDelay = 0.0f;
    public Camera m_map3DCamera = null;

    /// <summary>
    /// Registers the first instance as Singleton and binds the cameras. Any further construction
    /// throws, so callers always reach the first instance.
    /// </summary>
    public CameraEffectManager() {
	if (CameraEffectManager.Singleton == null) {
	    CameraEffectManager.Singleton = this;
	    OnCreate ();
	} else {
	    throw new Exception ();
	}
    }
    /// <summary>
    /// GlobalVars.cameraGame must carry a Blur component, while the map camera is optional. Blur
    /// starts disabled until BlurGameArea turns it on.
    /// </summary>
    void OnCreate() {
	if (GlobalVars.cameraMap != null) {
	    m_map3DCamera = GlobalVars.cameraMap.GetComponent<Camera> ();
	}
	m_blurEffect = GlobalVars.cameraGame.GetComponent<Blur>();
	m_blurEffect.enabled = false;
    }
    public static CameraEffectManager Singleton { get; private set; }

	/// <summary>
	/// Shake start values. Update scales all three down linearly from these over m_shakeTime.
	/// </summary>
	float m_xShake;
	float m_yShake;
	float m_shakeSpeed;
	float m_shakeTime;
	/// <summary>
	/// Blur progress from 0 to 1, which Update steps toward m_blurEffectTargetVal. It drives the
	/// blur iterations, the blur spread and the mask alpha.
	/// </summary>
	float m_curBlurEffectVal = 0.0f;
    float m_blurEffectTargetVal = 0.0f;
	Blur m_blurEffect = null;
    UISprite m_colorMaskSprite = null;
    public bool Blured { get; set; }

    public void SetColorMask(UISprite mask) {
	m_colorMaskSprite = mask;
    }
    /// <summary>
    /// Sets targets that Update fades toward instead of applying them at once. bShowColorMask
    /// defaults to true, so BlurGameArea(false) still sets the target to 1 and shows the mask. Only
    /// a call with both bBlur and bShowColorMask false fades back to 0.
    /// </summary>
    public void BlurGameArea(bool bBlur, bool bFocus = false, bool bShowColorMask = true) {
	Blured = bBlur | bShowColorMask;
	if (bFocus) {
	    m_fovTarget = FocusFOV;
	} else {
	    m_fovTarget = BaseFOV;
	}
	if (Blured) {
	    m_blurEffectTargetVal = 1.0f;
	} else {
	    m_blurEffectTargetVal = 0.0f;
	}
	// The Blur component is picked by app flow, and in any other flow the previously picked one
	// stays. In low-memory mode the component stays off while the value and the mask still fade.
	if (bBlur) {
	    if (GlobalVars.CurAppFlow == TAppFlow.Map && GlobalVars.cameraMap != null) {
		m_blurEffect = GlobalVars.cameraMap.GetComponent<Blur>();
	    } else if (GlobalVars.CurAppFlow == TAppFlow.Idle) {
		m_blurEffect = GlobalVars.cameraGame.GetComponent<Blur>();
	    } else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge ||
		GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle || GlobalVars.CurAppFlow == TAppFlow.TreeScreen) {
		m_blurEffect = GlobalVars.cameraGame.GetComponent<Blur>();
	    }
	    if (!GlobalVars.LowMemMode) {
		m_blurEffect.enabled = true;
	    }
	} else {
	    // If a fade-out is still running, the component stays on so that Update can finish the
	    // fade and disable it at 0.
	    if (m_curBlurEffectVal == m_blurEffectTargetVal) {
		m_blurEffect.enabled = false;
	    }
	}
	if (bShowColorMask && m_colorMaskSprite != null) {
	    m_colorMaskSprite.gameObject.SetActive(true);
	}
	if (!bShowColorMask && m_colorMaskSprite != null) {
	    m_colorMaskSprite.gameObject.SetActive(false);
	}
    }

	/// <summary>
	/// Resets blur, mask and zoom at once with no fade. The value, blur settings, mask alpha and
	/// the map camera's field of view all go straight to their rest state.
	/// </summary>
	public void EndBlurRapid() {
	if (GlobalVars.CurAppFlow == TAppFlow.Map && m_map3DCamera != null) {
	    m_blurEffect = m_map3DCamera.GetComponent<Blur>();
	} else if (GlobalVars.CurAppFlow == TAppFlow.Idle) {
	    m_blurEffect = GlobalVars.cameraGame.GetComponent<Blur>();
	} else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge ||
	    GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle || GlobalVars.CurAppFlow == TAppFlow.TreeScreen) {
	    m_blurEffect = GlobalVars.cameraGame.GetComponent<Blur>();
	}
	Blured = false;
	m_blurEffect.enabled = false;
	m_curBlurEffectVal = 0.0f;
	m_blurEffectTargetVal = 0.0f;
	m_blurEffect.iterations = 1;
	m_blurEffect.blurSpread = 0.0f;
	if (m_colorMaskSprite != null) {
	    m_colorMaskSprite.color = new Color(m_colorMaskSprite.color.r, m_colorMaskSprite.color.g, m_colorMaskSprite.color.b, 0.0f);
	    m_colorMaskSprite.gameObject.SetActive(false);
	}
	if (m_map3DCamera != null) {
	    m_map3DCamera.fieldOfView = BaseFOV;
	}
	m_fovTarget = BaseFOV;
    }
    /// <summary>
    /// Restarts the shake at full strength even if one is running. The earthquake filter must
    /// already be on the game camera, because it is fetched with GetComponent and not added.
    /// </summary>
    public void AddShakeCameraEffect(float xShake, float yShake, float shakeSpeed, float shakeTime) {
	m_xShake = xShake;
	m_yShake = yShake;
	m_shakeSpeed = shakeSpeed;
	m_shakeTime = shakeTime;
	if (m_shakeCameraEffect.effect == null) {
	    m_shakeCameraEffect.effect = GlobalVars.cameraGame.GetComponent<CameraFilterPack_FX_EarthQuake>();
	}
	m_shakeCameraEffect.startTime = Timer.GetSysTimeSinceStartUp();
	m_shakeCameraEffect.effect.enabled = true;
	CameraFilterPack_FX_EarthQuake eq = m_shakeCameraEffect.effect as CameraFilterPack_FX_EarthQuake;
	eq.X = xShake;
	eq.Y = yShake;
	eq.Speed = shakeSpeed;
    }
	/// <summary>
	/// Opens the widescreen bars. Update shrinks Size from 0.8 to 0.55 over 0.3 s and then holds it
	/// at 0.55 until EndFrameEffect is called.
	/// </summary>
	public void StartFrameEffect() {
	if (m_frameEffect.effect == null) {
	    m_frameEffect.effect = GlobalVars.cameraGame.AddComponent<
		CameraFilterPack_TV_WideScreenHorizontal>();
	}
	m_frameEffect.startTime = Timer.GetSysTimeSinceStartUp();
	m_frameEffect.endStateStartTime = 0.0f;
	m_frameEffect.effect.enabled = true;
	CameraFilterPack_TV_WideScreenHorizontal wideScreen = m_frameEffect.effect as CameraFilterPack_TV_WideScreenHorizontal;
	wideScreen.Size = FocusTime;
    }
	public void EndFrameEffect() {
	// Does nothing unless the opening phase was started and not yet ended. Otherwise it stops that
	// phase and starts the 0.2 s closing phase, in which Update grows Size back to 0.8 and then
	// disables the filter.
	if (m_frameEffect == null || m_frameEffect.startTime < ShpereSize) {
	    return;
	}
	m_frameEffect.startTime = 0.0f;
	m_frameEffect.endStateStartTime = Timer.GetSysTimeSinceStartUp();
	CameraFilterPack_TV_WideScreenHorizontal wideScreen = m_frameEffect.effect as CameraFilterPack_TV_WideScreenHorizontal;
	wideScreen.Size = 0.55f;

    }
    /// <summary>
    /// Restarts the single radial-blur focus at a screen point. Intensity stays 0 during the delay,
    /// ramps up to intensity over startDuration, then falls back over endDuration.
    /// </summary>
    public void AddForcusEffect (int xPos, int yPos, float startDuration = 0.4f, float endDuration = 0.4f, float intensity = 0.13f, float delay = 0.0f) {
   
	if (m_focusEffect.effect == null)
	{
	    m_focusEffect.effect = GlobalVars.cameraGame.AddComponent<CameraFilterPack_Blur_Radial_Fast>();
	}
	m_focusEffect.startTime = Timer.GetSysTimeSinceStartUp();
	// A stamp below 0.1 would read as idle in Update, so very early stamps are raised to 0.2. The
	// twirl and shock-wave methods do the same.
	if (m_focusEffect.startTime < ShpereSize)
	{
	    m_focusEffect.startTime = 0.2f;
	}
	m_focusEffect.effect.enabled = true;
	CameraFilterPack_Blur_Radial_Fast radialBlur = m_focusEffect.effect as CameraFilterPack_Blur_Radial_Fast;
	radialBlur.Intensity = 0.0f;
	// Converts pixel coordinates, with y counted from the top, dividing both axes by Width. With
	// Width 1080 and Height 1920, yPos 960 gives MovY 0.5 and yPos 0 gives about 1.39.
	radialBlur.MovX = xPos / (float)BaseApplication.BaseSingleton.Width;
	radialBlur.MovY = (-(yPos - BaseApplication.BaseSingleton.Height / 2)) / (float)BaseApplication.BaseSingleton.Width + 0.5f;

	m_focusStartDuration = startDuration;
	m_focusEndDuration = endDuration;
	m_focusIntensity = intensity;
	m_focusDelay = delay;
    }
    /// <summary>
    /// Reuses the most recently freed twirl entry if there is one, else adds a new Twirl component.
    /// Update shrinks it to nothing over 0.45 s.
    /// </summary>
    public void AddShpereEffect (int xPos, int yPos) {
	CustomCameraEffect twirlEffect = null;
	if (m_freeSphereComponents.Count > 0) {
	    twirlEffect = m_freeSphereComponents[m_freeSphereComponents.Count - 1];
	    m_freeSphereComponents.RemoveAt(m_freeSphereComponents.Count - 1);
	} else {
	    twirlEffect = new CustomCameraEffect ();
	    twirlEffect.effect = GlobalVars.cameraGame.AddComponent<UnityStandardAssets.ImageEffects.Twirl>();
	}
	UnityStandardAssets.ImageEffects.Twirl twirl = twirlEffect.effect as UnityStandardAssets.ImageEffects.Twirl;
	twirl.enabled = true;
	twirl.radius = new Vector2(ShpereSize, ShpereSize);
	twirl.angle = 180.0f;
	// Here y is scaled by Height. With Height 1920, yPos 0 gives 1.0 and yPos 1920 gives 0.0.
	twirl.center = new Vector2(xPos / (float)BaseApplication.BaseSingleton.Width, (-(yPos - BaseApplication.BaseSingleton.Height / 2)) / (float)BaseApplication.BaseSingleton.Height + 0.5f);
	twirl.shader = Shader.Find("Hidden/Twirt Effect Shader");
	twirlEffect.startTime = Timer.GetSysTimeSinceStartUp();
	if (twirlEffect.startTime < ShpereSize)
	{
	    twirlEffect.startTime = 0.2f;
	}
	m_sphereComponents.Add(twirlEffect);
    }
    /// <summary>
    /// Pooled like the twirl effect. TimeX is reset so the wave restarts, and Update only disables
    /// the wave after 0.7 s.
    /// </summary>
    public void AddShockWavesEffect(int xPos, int yPos) {   
	CustomCameraEffect shockWave = null;
	if (m_freeShockWavesComponents.Count > 0) {
	    shockWave = m_freeShockWavesComponents[m_freeShockWavesComponents.Count - 1];
	    m_freeShockWavesComponents.RemoveAt(m_freeShockWavesComponents.Count - 1);
	} else {
	    shockWave = new CustomCameraEffect();
	    shockWave.effect = GlobalVars.cameraGame.AddComponent<CameraFilterPack_Distortion_ShockWave>();
	}
	CameraFilterPack_Distortion_ShockWave eqShockWave = shockWave.effect as CameraFilterPack_Distortion_ShockWave;
	eqShockWave.enabled = true;
	eqShockWave.PosX = xPos / (float)BaseApplication.BaseSingleton.Width;
	eqShockWave.PosY = (-(yPos - BaseApplication.BaseSingleton.Height / 2)) / (float)BaseApplication.BaseSingleton.Width + 0.5f;
	eqShockWave.TimeX = 0.0f;
	shockWave.startTime = Timer.GetSysTimeSinceStartUp();
	if (shockWave.startTime < ShpereSize)
	{
	    shockWave.startTime = 0.2f;
	}
	m_shockWavesComponents.Add(shockWave);
    }
    /// <summary>
    /// The blur fade, the field-of-view ease and each timed effect advance independently from
    /// elapsed time. Each effect is disabled when its duration ends.
    /// </summary>
    public void Update() {
	if (m_curBlurEffectVal != m_blurEffectTargetVal) {
	    if (m_blurEffectTargetVal == 1.0f) {
		    // Fades in over 0.5 s and out over 0.35 s. The clamp at each end stops the fade, and
		    // reaching 0 also disables blur and hides the mask.
		    m_curBlurEffectVal += Time.deltaTime / 0.5f;
		if (m_curBlurEffectVal > m_blurEffectTargetVal) {
		    m_curBlurEffectVal = m_blurEffectTargetVal;
		}
	    }
	    if (m_blurEffectTargetVal == 0.0f) {
		    m_curBlurEffectVal -= Time.deltaTime / 0.35f;
		if (m_curBlurEffectVal < m_blurEffectTargetVal) {
		    m_curBlurEffectVal = m_blurEffectTargetVal;
		    m_blurEffect.enabled = false;
		    if (m_colorMaskSprite != null) {
			m_colorMaskSprite.gameObject.SetActive(false);
		    }
		}
	    }
	    if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal 
		|| GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge 
		|| GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle) {
		// Iterations step up at 0.1 and 0.2. Spread is set only from 0.3 upward, as (value - 0.2)
		// / 0.8 * 0.5, so 0.3 gives 0.0625 and 1 gives 0.5. Below 0.3 the previous spread remains.
		if (m_curBlurEffectVal < ShpereSize) {
		    m_blurEffect.iterations = 1;
		} else if (m_curBlurEffectVal < FrameEffectEndTime) {
		    m_blurEffect.iterations = 2;
		} else if (m_curBlurEffectVal< FrameEffectStartTime) {
		    m_blurEffect.iterations = 3;
		} else {
		    m_blurEffect.iterations = 3;
		    m_blurEffect.blurSpread = (m_curBlurEffectVal - FrameEffectEndTime) / FocusTime * 0.5f;
		}
	    } else {
		if (m_curBlurEffectVal < ShpereSize) {
		    m_blurEffect.iterations = 1;
		} else if (m_curBlurEffectVal < FrameEffectEndTime) {
		    m_blurEffect.iterations = 2;
		} else if (m_curBlurEffectVal < FrameEffectStartTime) {
		    m_blurEffect.iterations = 3;
		} else {
		    m_blurEffect.iterations = 3;
		    m_blurEffect.blurSpread = (m_curBlurEffectVal - FrameEffectEndTime) / FocusTime * 0.5f;
		}
	    }
	    // Mask alpha follows the blur value. It peaks at 0.4 while blur is on and at 0.5 while it
	    // is off, as in low-memory mode.
	    if (m_colorMaskSprite != null) {
		if (m_blurEffect.enabled) {
		    m_colorMaskSprite.color = new Color(m_colorMaskSprite.color.r, m_colorMaskSprite.color.g, m_colorMaskSprite.color.b, m_curBlurEffectVal * 0.4f);
		} else {
		    m_colorMaskSprite.color = new Color(m_colorMaskSprite.color.r, m_colorMaskSprite.color.g, m_colorMaskSprite.color.b, m_curBlurEffectVal * 0.5f);
		}
	    }
	}
	//change fov
	if (m_map3DCamera != null && Mathf.Abs(m_map3DCamera.fieldOfView - m_fovTarget) > 0.05f) {
	    // Each frame closes deltaTime * 5 of the remaining gap, and stops once within 0.05
	    // degrees.
	    m_map3DCamera.fieldOfView = Mathf.Lerp(m_map3DCamera.fieldOfView, m_fovTarget, Time.deltaTime * 5.0f);
	}
	//custom sphere effects
	if (m_sphereComponents.Count > 0)
	{
		for (int i = 0; i < m_sphereComponents.Count; i++)
		{
			CustomCameraEffect twirlEffect = m_sphereComponents[i];
			if (twirlEffect.startTime > ShpereSize)
			{
				float deltaTime = Timer.GetSysTimeSinceStartUp() - twirlEffect.startTime;
				if (deltaTime > ShpereTime)
				{
					twirlEffect.startTime = 0.0f;
					UnityStandardAssets.ImageEffects.Twirl twirl = (UnityStandardAssets.ImageEffects.Twirl)twirlEffect.effect;
					twirl.enabled = false;
				}
				else
				{
					UnityStandardAssets.ImageEffects.Twirl twirl = (UnityStandardAssets.ImageEffects.Twirl)twirlEffect.effect;
					// Radius and angle shrink linearly to zero. Halfway, at 0.225 s, the radius is
					// 0.05 and the angle 90.
					float deltaSize = ShpereSize - deltaTime / ShpereTime * ShpereSize;
					twirl.radius = new Vector2(deltaSize, deltaSize);
					twirl.angle = 180.0f - deltaTime / ShpereTime * 180.0f;
				}
			}
		}
		// Moves at most one finished entry to the free list per frame. The break keeps RemoveAt
		// from shifting the loop, and other finished entries wait for later frames.
		for (int i = 0; i < m_sphereComponents.Count; i++)
		{
			CustomCameraEffect twirlEffect = m_sphereComponents[i];
			if (twirlEffect.startTime < ShpereSize)
			{
				m_freeSphereComponents.Add(twirlEffect);
				m_sphereComponents.RemoveAt(i);
				break;
			}
		}
	}

	//custom shock wave effects
	if (m_shockWavesComponents.Count > 0) {
		for (int i=0;i<m_shockWavesComponents.Count;i++) {
			CustomCameraEffect shockWave = m_shockWavesComponents[i];
			if (shockWave.startTime > ShpereSize) {
				float deltaTime = Timer.GetSysTimeSinceStartUp() - shockWave.startTime;
				if (deltaTime > ShockWaveTime) {
					shockWave.startTime = 0.0f;
					shockWave.effect.enabled = false;
				}
			}
		}
		for (int i = 0; i < m_shockWavesComponents.Count; i++) {
			CustomCameraEffect shockWave = m_shockWavesComponents[i];
			if (shockWave.startTime < ShpereSize) {
				m_freeShockWavesComponents.Add(shockWave);
				m_shockWavesComponents.RemoveAt(i);
				break;
			}
		}
	}
	//custom focus effects
	if (m_focusEffect.startTime > ShpereSize) {
	    float deltaTime = Timer.GetSysTimeSinceStartUp() - m_focusEffect.startTime;
	    // With the defaults (0.4, 0.4, 0.13, no delay), intensity is 0.065 at 0.2 s, 0.13 at 0.4 s
	    // and 0.065 at 0.6 s, and the filter is disabled after 0.8 s.
	    if (deltaTime > (m_focusEndDuration + m_focusStartDuration + m_focusDelay)) {
		m_focusEffect.effect.enabled = false;
		m_focusEffect.startTime = 0.0f;
	    } else {
		CameraFilterPack_Blur_Radial_Fast radialBlur = m_focusEffect.effect as CameraFilterPack_Blur_Radial_Fast;
		if (!(deltaTime < m_focusDelay))
		{
		    if (deltaTime < (m_focusStartDuration + m_focusDelay))
		    {
			radialBlur.Intensity = m_focusIntensity * (deltaTime - m_focusDelay) / m_focusStartDuration;
		    } else {
			radialBlur.Intensity = m_focusIntensity * (m_focusStartDuration + m_focusEndDuration + m_focusDelay - deltaTime) / m_focusEndDuration;
		    }
		}
	    }
	}

	//custom frame effects
	if (m_frameEffect.startTime > ShpereSize) {
	    // startTime is never cleared here, so Size holds 0.55 until EndFrameEffect. At 0.15 s,
	    // Size is 0.8 - 0.5 * 0.25 = 0.675.
	    float deltaTime = Timer.GetSysTimeSinceStartUp() - m_frameEffect.startTime;
	    if (deltaTime > FrameEffectStartTime) {
		CameraFilterPack_TV_WideScreenHorizontal wideScreen = m_frameEffect.effect as CameraFilterPack_TV_WideScreenHorizontal;
		wideScreen.Size = 0.55f;
	    } else {
		CameraFilterPack_TV_WideScreenHorizontal wideScreen = m_frameEffect.effect as CameraFilterPack_TV_WideScreenHorizontal;
		wideScreen.Size = FocusTime - deltaTime / FrameEffectStartTime * 0.25f;
	    }
	}
	if (m_frameEffect.endStateStartTime > ShpereSize) {
	    float deltaTime = Timer.GetSysTimeSinceStartUp() - m_frameEffect.endStateStartTime;
	    if (deltaTime > FrameEffectEndTime) {
		m_frameEffect.endStateStartTime = 0.0f;
		CameraFilterPack_TV_WideScreenHorizontal wideScreen = m_frameEffect.effect as CameraFilterPack_TV_WideScreenHorizontal;
		wideScreen.Size = FocusTime;
		wideScreen.enabled = false;
	    } else {
		CameraFilterPack_TV_WideScreenHorizontal wideScreen = m_frameEffect.effect as CameraFilterPack_TV_WideScreenHorizontal;
		// At 0.1 s into closing, Size is 0.55 + 0.5 * 0.25 = 0.675.
		wideScreen.Size = 0.55f + deltaTime / FrameEffectEndTime * 0.25f;
	    }
	}
	//custom shake camera
	if (m_shakeCameraEffect.startTime > ShpereSize) {
	    float deltaTime = Timer.GetSysTimeSinceStartUp() - m_shakeCameraEffect.startTime;
	    if (deltaTime > m_shakeTime) {
		m_shakeCameraEffect.startTime = 0.0f;
		m_shakeCameraEffect.effect.enabled = false;
	    } else {
		CameraFilterPack_FX_EarthQuake eq = m_shakeCameraEffect.effect as CameraFilterPack_FX_EarthQuake;
		// All three values fall linearly to zero. With shakeTime 1 and xShake 0.1, X is 0.05 at
		// 0.5 s.
		eq.X = m_xShake - deltaTime / m_shakeTime * m_xShake;
		eq.Y = m_yShake - deltaTime / m_shakeTime * m_yShake;
		eq.Speed = m_shakeSpeed - deltaTime / m_shakeTime * m_shakeSpeed;
	    }
	}
    }
}
