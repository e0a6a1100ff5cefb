/*
 * Runs short-lived flying, floating, attracted and stand-alone particle effects on the game and UI
 * layers, building each one from pooled template copies or named tween presets. OnCreate, called
 * from the constructor, instantiates the overlay window, fly panel and curves manager, and indexes
 * their preset components by lowercased name. The Add* methods fill a FlyEffectData record, start
 * its NGUI tweeners and append it to m_effectList. Update drives motion or timed steps for each
 * record and queues finished ones; the next Update hands them to RemoveData, which resets
 * tweeners, returns objects to GameObjectPool and fires any pending callback. Stand-alone
 * particles go through m_particleMap and m_delayStartParticles, are started in Update and are
 * reclaimed by FixedUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlyEffectManager
{
	/// <summary>
	/// Live effect records that Update advances each frame. Records enter only through the Add*
	/// methods and leave only through RemoveData.
	/// </summary>
	private List<FlyEffectData> m_effectList = new List<FlyEffectData>();

	/// <summary>
	/// Fly presets keyed by lowercased curveName and filled once in OnCreate.
	/// GetFlyEffectParameters reads this map and falls back to the "default" key.
	/// </summary>
	private Dictionary<string, FlyEffectAnimationParameter> m_animCurveMaps = new Dictionary<string, FlyEffectAnimationParameter>();

	/// <summary>
	/// Attachment tween presets keyed by lowercased attachName and filled in OnCreate. Looking up a
	/// name that is not here throws.
	/// </summary>
	private Dictionary<string, TweenAttchmentParameter> m_attchmentAnimMaps = new Dictionary<string, TweenAttchmentParameter>();

	/// <summary>
	/// Hidden template cloned for sprites drawn on the game layer. Its parent is the container that
	/// every game-layer clone and every fly particle is moved under.
	/// </summary>
	private GameObject m_flyImgOnGameCamera;

	/// <summary>
	/// Hidden template cloned for sprites drawn on the UI overlay. Clones are parented next to it,
	/// under the overlay window.
	/// </summary>
	private GameObject m_flyImgOnUICamera;

	/// <summary>
	/// Camera used when AddTweenerAnim converts an attached transform to a screen position for the
	/// game-element sprite kinds.
	/// </summary>
	private Camera m_gameCamera;

	/// <summary>
	/// Camera used for the same screen-position conversion for every other sprite kind.
	/// </summary>
	private Camera m_uiCamera;

	/// <summary>
	/// Instantiated curves manager object. Its child components supply both preset maps.
	/// </summary>
	private GameObject m_curveManager;

	/// <summary>
	/// Set to true by AddFlyEffectWithAttractor and to false by AddFlyPartileWithAttractor.
	/// </summary>
	public bool NeedWaitFlyingToCheckStageFinish;

	/// <summary>
	/// Overlay window instantiated in OnCreate and parented under UI anchor 1. It holds the
	/// UI-layer fly template.
	/// </summary>
	public GameObject overlayWindow;

	/// <summary>
	/// Fly panel instantiated in OnCreate and parented under game anchor 1. It holds the game-layer
	/// fly template.
	/// </summary>
	public GameObject flyPanel;

	/// <summary>
	/// Stand-alone particles that are already playing, grouped by effect name. Entries here have
	/// startTime 0, and FixedUpdate returns the stopped ones to the pool.
	/// </summary>
	private Dictionary<string, List<DelayParticle>> m_particleMap = new Dictionary<string, List<DelayParticle>>();

	/// <summary>
	/// Stand-alone particles waiting for an absolute game-time start. Update plays each one when
	/// due and moves it into m_particleMap.
	/// </summary>
	private List<DelayParticle> m_delayStartParticles = new List<DelayParticle>();

	/// <summary>
	/// Records that finished during one Update. They are removed at the start of the next Update,
	/// so RemoveData never shrinks m_effectList while the index loop is walking it.
	/// </summary>
	private List<FlyEffectData> dataToRemoveList = new List<FlyEffectData>();

	/// <summary>
	/// Points at the first constructed manager. The setter is private, so only the constructor
	/// assigns it.
	/// </summary>
	public static FlyEffectManager Singleton
	{
		get;
		private set;
	}

	/// <summary>
	/// The first instance becomes Singleton and builds its scene objects through OnCreate. A second
	/// construction throws, so callers should go through CheckInit rather than calling new.
	/// </summary>
	public FlyEffectManager()
	{
		if (FlyEffectManager.Singleton == null)
		{
			FlyEffectManager.Singleton = this;
			this.OnCreate();
		}
		else
		{
			throw new Exception();
		}
	}

	/// <summary>
	/// The count includes records already queued for removal, because they stay in m_effectList
	/// until the next Update.
	/// </summary>
	public int GetFlyingEffectCount()
	{
		return this.m_effectList.Count;
	}

	/// <summary>
	/// Creates the manager and an EffectAnimationManager only while Singleton is null. This makes
	/// repeated calls harmless, whereas calling the constructor directly a second time throws.
	/// </summary>
	public static void CheckInit()
	{
		if (FlyEffectManager.Singleton == null)
		{
			new FlyEffectManager();
			new EffectAnimationManager();
		}
	}

	public void ReleasePartilePool()
	{
	}

	/// <summary>
	/// The name is ignored. The particle's GameObject goes straight back to GameObjectPool.
	/// </summary>
	public void AddParticleToFreeList(string name, ParticleSystem par)
	{
		GameObjectPool.Instance.FreeToPool(par.gameObject);
	}

	/// <summary>
	/// Preloads count copies of "Effects/" + name under trans at the NoRelease cache level. In
	/// low-memory mode nothing is preloaded, and GetAPartile loads the resource on demand instead.
	/// </summary>
	public void AddParticleToFreeList(string name, Transform trans, int count, bool resetScale = false)
	{
		if (GlobalVars.LowMemMode)
		{
			return;
		}
		GameObjectPool.Instance.PreLoadResource("Effects/" + name, trans, count, GameObjectPool.CacheLevel.NoRelease);
	}

	/// <summary>
	/// Returns an inactive particle instance parented under trans; callers must activate and play
	/// it themselves. When the resource was not cached before this call, every child system is
	/// stopped and its start size and speed are multiplied by Factor3D. For example, with Factor3D
	/// 2, a start size of 0.5 becomes 1.
	/// </summary>
	public ParticleSystem GetAPartile(string name, Transform trans)
	{
		GameObject gameObject = null;
		ParticleSystem particle = null;
		bool firstLoad = false;
		// The cache check has to come before InstantiateResource, because that call caches the
		// resource. Checking afterwards would never see a first load.
		if (!GameObjectPool.Instance.IsCacheResource("Effects/" + name))
		{
			firstLoad = true;
		}
		gameObject = GameObjectPool.Instance.InstantiateResource("Effects/" + name, GameObjectPool.CacheLevel.NoRelease);
		gameObject.transform.parent = trans;
		particle = gameObject.GetComponent<ParticleSystem>();
		ParticleSystem[] componentsInChildren = gameObject.GetComponentsInChildren<ParticleSystem>();
		if (firstLoad)
		{
			foreach (ParticleSystem particleSystem in componentsInChildren)
			{
				particleSystem.Stop();

				particleSystem.startSize *= BaseApplication.BaseSingleton.Factor3D;

				particleSystem.startSpeed *= BaseApplication.BaseSingleton.Factor3D;
			}
		}
		// The object is handed back deactivated, so nothing plays until the caller decides on
		// timing.
		gameObject.SetActive(false);
		return particle;
	}

	/// <summary>
	/// Uses a uniform scale of 580 × Factor3D on x and y and 1 on z. For example, Factor3D 0.01
	/// gives (5.8, 5.8, 1).
	/// </summary>
	public ParticleSystem AddPartile(string name, string audio, int x, int y, Transform trans, float delay = 0f, int layer = 1)
	{
		Vector3 scale = new Vector3(580f * BaseApplication.BaseSingleton.Factor3D, 580f * BaseApplication.BaseSingleton.Factor3D, 1f);
		return this.AddPartileWithScale(name, audio, x, y, trans, delay, layer, scale);
	}

	/// <summary>
	/// Returns null for an empty name or a failed load. Otherwise it places the particle and either
	/// plays it now (delay exactly 0) or parks it in m_delayStartParticles for Update to start
	/// later.
	/// </summary>
	public ParticleSystem AddPartileWithScale(string name, string audio, int x, int y, Transform trans, float delay, int layer, Vector3 scale)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		ParticleSystem particle = this.GetAPartile(name, trans);
		if (particle == null)
		{
			return null;
		}
		ParticleSystem.EmissionModule em = particle.emission;
		em.enabled = true;
		particle.gameObject.SetActive(true);
		// Layer 0 sits at depth -150; every other layer value gets -200.
		float z = -200f;
		if (layer == 0)
		{
			z = -150f;
		}
		// The y argument is negated. Passing y = 120 places the particle at local y -120.
		particle.transform.localPosition = new Vector3(x, -(float)y, z);

		particle.transform.localScale = scale;

		List<DelayParticle> particles;
		// Makes sure a list exists for this name. Update later appends delayed particles with the
		// map indexer, which depends on this entry already being present.
		if (!this.m_particleMap.TryGetValue(name, out particles))
		{
			particles = new List<DelayParticle>();
			this.m_particleMap.Add(name, particles);
		}
		DelayParticle delayParticle = new DelayParticle();
		delayParticle.name = name;
		delayParticle.par = particle;
		// startTime 0 marks a particle as playing, and FixedUpdate reclaims only those. A delayed
		// entry instead stores an absolute game time and keeps its audio name until Update starts
		// it.
		if (delay == 0f)
		{
			particle.gameObject.SetActive(true);
			particle.Play();
			if (!string.IsNullOrEmpty(audio))
			{
				AudioController.Play(audio);
			}
			delayParticle.startTime = 0f;
			particles.Add(delayParticle);
		}
		else
		{
			particle.gameObject.SetActive(false);
			delayParticle.startTime = Timer.GetGameTimeSinceStartUp() + delay;
			delayParticle.audio = audio;
			this.m_delayStartParticles.Add(delayParticle);
		}
		return particle;
	}

	private float lastRemoveTime = 0f;

	/// <summary>
	/// Sweeps at most once every 3 seconds of system time. Each list is walked backwards so that
	/// RemoveAt does not skip the next entry. Only entries that are playing (startTime 0) and have
	/// stopped are returned to the pool and dropped.
	/// </summary>
	public void FixedUpdate()
	{
		if (Timer.GetSysTimeSinceStartUp()-lastRemoveTime >3.0f)
		{
			lastRemoveTime = Timer.GetSysTimeSinceStartUp();
			using (Dictionary<string, List<DelayParticle>>.Enumerator enumerator = this.m_particleMap.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, List<DelayParticle>> entry = enumerator.Current;
					List<DelayParticle> particles = entry.Value;
					for (int i = particles.Count - 1; i >= 0; i--)
					{
						DelayParticle delayParticle = particles[i];
						if (delayParticle.startTime == 0f && delayParticle.par.isStopped)
						{
							GameObjectPool.Instance.FreeToPool(delayParticle.par.gameObject);
							delayParticle.par.Stop();
							delayParticle.par.gameObject.SetActive(false);
							particles.RemoveAt(i);
						}
					}

				}
			}
		}
	}

	/// <summary>
	/// Runs three passes in order. First it flushes the removals queued on the previous frame. Then
	/// it advances every live record according to its effectCase. Finally it starts any delayed
	/// stand-alone particles whose time has come.
	/// </summary>
	public void Update()
	{
		// These records were queued during the previous frame's loop. Removing them now, before
		// the loop, keeps the indices below stable.
		if (this.dataToRemoveList.Count > 0)
		{

			for (int i = 0; i < this.dataToRemoveList.Count; i++) 
			{
				this.RemoveData (this.dataToRemoveList[i]);
			}

			this.dataToRemoveList.Clear ();
		}
		if (this.m_effectList.Count > 0)
		{
			Vector2 position;
			Vector2 vector = default(Vector2);
			for (int i = 0; i < this.m_effectList.Count; i++)
			{
				FlyEffectData flyEffectData = this.m_effectList[i];
				// An attractor effect moves in two phases on real time. Until startTime +
				// startAttractWaitTime it drifts under a fading downward pull. After that, its
				// speed is damped and it accelerates toward the attractor point. Arrival is
				// detected when it rises above the attractor's y.
				if (flyEffectData.effectCase == EffectCase.Attractor)
				{
					// A positive effectWaitTime is the game-time deadline set when a particle
					// arrives. Once that deadline passes, the record is queued for removal; the
					// field is reset first so the branch does not queue it twice.
					if (flyEffectData.effectWaitTime > 0f && Timer.GetGameTimeSinceStartUp() > flyEffectData.effectWaitTime)
					{
						flyEffectData.effectWaitTime = 0f;
						this.dataToRemoveList.Add(flyEffectData);
					}
					else
					{
						position = new Vector2(flyEffectData.trans.localPosition.x, flyEffectData.trans.localPosition.y);
						if (Time.realtimeSinceStartup > flyEffectData.attractor.startTime + flyEffectData.attractor.startAttractWaitTime)
						{
							// Frame-rate-scaled damping. At deltaTime 0.02, the speed is
							// multiplied by 0.96.
							flyEffectData.curSpeed *= 1f - Time.deltaTime * 2f;
							// Strength stays 1.5 at 1500 units or more from the attractor. Closer
							// in, it is (1500 − d) / 300, which rises to 5 at the point itself.
							// For example, d = 900 gives 2.
							float attractStrength = 1.5f;
							vector = flyEffectData.attractor.attractor - position;
							if (vector.magnitude < 1500f)
							{
								attractStrength = (1500f - (flyEffectData.attractor.attractor - position).magnitude) / 300f;
							}
							// Acceleration points along the unit vector toward the attractor and
							// is scaled by strength, attractorAcc and 2 × deltaTime.
							flyEffectData.curSpeed += (flyEffectData.attractor.attractor - position).normalized * attractStrength * flyEffectData.attractor.attractorAcc * Time.deltaTime * 2f;
						}
						else
						{
							// Before attraction starts, gravity is scaled by the fraction of the
							// wait still remaining, which falls from 1 to 0. For example, with a
							// 1-second wait and 0.25 seconds elapsed, the fraction is 0.75, so the
							// push is 0.75 × gravity × 3 × deltaTime.
							flyEffectData.curSpeed -= Vector2.up * (flyEffectData.attractor.gravity * ((flyEffectData.attractor.startTime + flyEffectData.attractor.startAttractWaitTime - Time.realtimeSinceStartup) / flyEffectData.attractor.startAttractWaitTime)) * Time.deltaTime * 3f;
						}
						// Speed is capped at 600 units; the direction is kept.
						if (flyEffectData.curSpeed.magnitude > 600f)
						{
							flyEffectData.curSpeed = flyEffectData.curSpeed.normalized * 600f;
						}
						// Position advances by speed × 2 × deltaTime on x and y. z is left
						// unchanged.
						flyEffectData.trans.localPosition = new Vector3(flyEffectData.trans.localPosition.x + flyEffectData.curSpeed.x * Time.deltaTime * 2f, flyEffectData.trans.localPosition.y + flyEffectData.curSpeed.y * Time.deltaTime * 2f, flyEffectData.trans.localPosition.z);
						position = new Vector2(flyEffectData.trans.localPosition.x, flyEffectData.trans.localPosition.y);
						// Arriving above the attractor's y ends the flight. A sprite is queued for
						// removal at once. A particle stops emitting and hides, then lingers 0.8
						// seconds of game time so the removal check above can finish it.
						if (position.y > flyEffectData.attractor.attractor.y)
						{
							if (flyEffectData.effectSprite == EffectSprite.Particle)
							{
								// The zero check lets only the first crossing set the deadline, so
								// later frames do not keep pushing it back.
								if (flyEffectData.effectWaitTime == 0f)
								{
									flyEffectData.effectWaitTime = Timer.GetGameTimeSinceStartUp() + 0.8f;
									ParticleSystem.EmissionModule emissionModule = flyEffectData.particle.emission;

                                    emissionModule.enabled = false;
                                    flyEffectData.particle.gameObject.SetActive(false);
								}
							}
							else
							{
								this.dataToRemoveList.Add(flyEffectData);
							}
						}

					}
				}
				else if (flyEffectData.effectCase == EffectCase.AttractorReverse)
				{
					if (flyEffectData.effectWaitTime > 0f && Timer.GetGameTimeSinceStartUp() > flyEffectData.effectWaitTime)
					{
						flyEffectData.effectWaitTime = 0f;
						this.dataToRemoveList.Add(flyEffectData);
					}
					else
					{
						vector = new Vector2(flyEffectData.trans.localPosition.x, flyEffectData.trans.localPosition.y);
						if (Time.realtimeSinceStartup > flyEffectData.attractor.startTime + flyEffectData.attractor.startAttractWaitTime)
						{
							flyEffectData.curSpeed *= 1f - Time.deltaTime * 2f;
							float attractStrength = 1.5f;
							if ((flyEffectData.attractor.attractor - vector).magnitude < 1500f)
							{
								attractStrength = (1500f - (flyEffectData.attractor.attractor - vector).magnitude) / 300f;
							}
							flyEffectData.curSpeed += (flyEffectData.attractor.attractor - vector).normalized * attractStrength * flyEffectData.attractor.attractorAcc * Time.deltaTime * 2f;
						}
						else
						{
							flyEffectData.curSpeed -= Vector2.up * (flyEffectData.attractor.gravity * ((flyEffectData.attractor.startTime + flyEffectData.attractor.startAttractWaitTime - Time.realtimeSinceStartup) / flyEffectData.attractor.startAttractWaitTime)) * Time.deltaTime * 3f;
						}
						if (flyEffectData.curSpeed.magnitude > 600f)
						{
							flyEffectData.curSpeed = flyEffectData.curSpeed.normalized * 600f;
						}
						
						flyEffectData.trans.localPosition = new Vector3(flyEffectData.trans.localPosition.x + flyEffectData.curSpeed.x * Time.deltaTime * 2f, flyEffectData.trans.localPosition.y + flyEffectData.curSpeed.y * Time.deltaTime * 2f, flyEffectData.trans.localPosition.z);
						vector = new Vector2(flyEffectData.trans.localPosition.x, flyEffectData.trans.localPosition.y);
						// This mirrors the upward arrival test above. Particles stop emitting and
						// wait 0.8 seconds; sprites are queued at once.
						if (vector.y < flyEffectData.attractor.attractor.y)
						{
							if (flyEffectData.effectSprite == EffectSprite.Particle)
							{
								if (flyEffectData.effectWaitTime == 0f)
								{
									flyEffectData.effectWaitTime = Timer.GetGameTimeSinceStartUp() + 0.8f;
									ParticleSystem.EmissionModule emissionModule = flyEffectData.particle.emission;
                                    
									emissionModule.enabled = false;
									flyEffectData.particle.gameObject.SetActive(false);
								}
							}
							else
							{
								this.dataToRemoveList.Add(flyEffectData);
							}
						}

					}
				}
				else if (flyEffectData.effectCase == EffectCase.Straight)
				{
					// UI-overlay sprite kinds run on system time and all others on game time. This
					// must match the clock used when startTime was stored: AddFloatEffect uses
					// system time with UISingleSpriteOnUI, and AddFlyPartile uses game time with
					// Particle.
					float now = (flyEffectData.effectSprite != EffectSprite.UIBoardSpriteOnUI && flyEffectData.effectSprite != EffectSprite.UISingleSpriteOnUI) ? Timer.GetGameTimeSinceStartUp() : Timer.GetSysTimeSinceStartUp();
					if (now > flyEffectData.startTime)
					{
						// A particle that was added with a start delay is switched on and played
						// on the first frame after startTime.
						if (flyEffectData.particle != null && !flyEffectData.particle.gameObject.activeSelf)
						{
							flyEffectData.particle.gameObject.SetActive(true);
							flyEffectData.particle.Play();
						}
						// Removal comes after startTime + lifeTime + effectWaitTime. For
						// AddFlyPartile with duration 1 and lifeTime 0, lifeTime becomes 1 and the
						// wait is 0.3, so the record is removed 1.3 seconds after it starts.
						if (now > flyEffectData.startTime + flyEffectData.lifeTime + flyEffectData.effectWaitTime)
						{
							this.dataToRemoveList.Add(flyEffectData);
						}
						else
						{
							// The blend factor is elapsed / duration. Vector3.Lerp clamps it to
							// 0..1, so the effect rests at end between duration and removal. The
							// sprite's alpha falls as 1 minus the same ratio.
							flyEffectData.trans.localPosition = Vector3.Lerp(flyEffectData.start, flyEffectData.end, (now - flyEffectData.startTime) / flyEffectData.duration);
							if (flyEffectData.sprite != null)
							{
								flyEffectData.sprite.alpha = 1f - (now - flyEffectData.startTime) / flyEffectData.duration;
							}
						}
					}
				}
				else if (flyEffectData.effectCase == EffectCase.TweenerFly)
				{
					// Only one step runs per frame, in priority order: removal, showing after the
					// display delay, audio, then the callback and tail handling. Because of this,
					// audio cannot fire until the display step has cleared displayDelyTime.
					float now = (flyEffectData.effectSprite != EffectSprite.UIBoardSpriteOnUI && flyEffectData.effectSprite != EffectSprite.UISingleSpriteOnUI) ? Timer.GetGameTimeSinceStartUp() : Timer.GetSysTimeSinceStartUp();
					if (now > flyEffectData.startTime)
					{
						if (now > flyEffectData.startTime + flyEffectData.lifeTime + flyEffectData.effectWaitTime)
						{
							this.dataToRemoveList.Add(flyEffectData);
						}
						else if (flyEffectData.displayDelyTime > 0f && now > flyEffectData.startTime + flyEffectData.displayDelyTime)
						{
							flyEffectData.displayDelyTime = 0f;
							flyEffectData.trans.gameObject.SetActive(true);
						}
						else if (flyEffectData.audioTime > 0f && now > flyEffectData.startTime + flyEffectData.audioTime)
						{
							if (!string.IsNullOrEmpty(flyEffectData.audioName))
							{
								AudioController.Play(flyEffectData.audioName);
								flyEffectData.audioName = null;
							}
							flyEffectData.audioTime = 0f;
						}
						else if (flyEffectData.callbackTime > 0f && now > flyEffectData.startTime + flyEffectData.callbackTime)
						{
							if (flyEffectData.action != null)
							{
								flyEffectData.action();
								flyEffectData.action = null;
								flyEffectData.shadow.gameObject.SetActive(false);
							}
							if (flyEffectData.trailing != null && flyEffectData.playingTrailing && flyEffectData.finishedTweenerLifeTime > 0f)
							{
								List<ParticleSystem> trailingParticles = new List<ParticleSystem>();
								UIToolkits.FindComponents<ParticleSystem>(flyEffectData.trailing, trailingParticles);
								foreach (ParticleSystem particle in trailingParticles)
								{
									ParticleSystem.EmissionModule emission = particle.emission;
									emission.enabled = false;
								}
								flyEffectData.playingTrailing = false;
							}
							// Both branches yield the value of lifeTime.
							float lifeTime = (flyEffectData.callbackTime != flyEffectData.lifeTime) ? flyEffectData.lifeTime : flyEffectData.callbackTime;
							// Once lifeTime plus the finished-stage length has passed, every
							// sprite is hidden. If a wait period follows, the particles under
							// trans also stop emitting so they can fade out. Zeroing callbackTime
							// and finishedTweenerLifeTime closes this branch; removal still waits
							// until lifeTime + effectWaitTime.
							if (now > flyEffectData.startTime + lifeTime + flyEffectData.finishedTweenerLifeTime)
							{
								List<UISprite> sprites = new List<UISprite>();
								UIToolkits.FindComponents<UISprite>(flyEffectData.trans, sprites);
								foreach (UISprite sprite in sprites)
								{
									sprite.enabled = false;
								}
								if (flyEffectData.effectWaitTime > 0f)
								{
									List<ParticleSystem> particles = new List<ParticleSystem>();
									UIToolkits.FindComponents<ParticleSystem>(flyEffectData.trans, particles);
									foreach (ParticleSystem particle in particles)
									{
										ParticleSystem.EmissionModule emission = particle.emission;
										emission.enabled = false;
									}
								}
								flyEffectData.callbackTime = 0f;
								flyEffectData.finishedTweenerLifeTime = 0f;
							}
						}
					}
				}
				else if (flyEffectData.effectCase == EffectCase.TweenerAttach)
				{
					// Attachment tweens use the same removal, show and audio steps as TweenerFly.
					// They add a timed tween-particle step, two callback variants and the handling
					// that hides the original object.
					float now = (flyEffectData.effectSprite != EffectSprite.UIBoardSpriteOnUI && flyEffectData.effectSprite != EffectSprite.UISingleSpriteOnUI) ? Timer.GetGameTimeSinceStartUp() : Timer.GetSysTimeSinceStartUp();
					if (now > flyEffectData.startTime)
					{
						if (now > flyEffectData.startTime + flyEffectData.lifeTime + flyEffectData.effectWaitTime)
						{
							this.dataToRemoveList.Add(flyEffectData);
						}
						else if (flyEffectData.displayDelyTime > 0f && now > flyEffectData.startTime + flyEffectData.displayDelyTime)
						{
							flyEffectData.displayDelyTime = 0f;
							flyEffectData.trans.gameObject.SetActive(true);
							// When the copy becomes visible, the original object it was copied
							// from is hidden if its preset asks for that.
							if (flyEffectData.tweenAttachTrans != null && flyEffectData.hideSelf && flyEffectData.tweenAttachTrans.gameObject.activeSelf)
							{
								flyEffectData.tweenAttachTrans.gameObject.SetActive(false);
							}
						}
						else if (flyEffectData.audioTime > 0f && now > flyEffectData.startTime + flyEffectData.audioTime)
						{
							if (!string.IsNullOrEmpty(flyEffectData.audioName))
							{
								AudioController.Play(flyEffectData.audioName);
								flyEffectData.audioName = null;
							}
							flyEffectData.audioTime = 0f;
						}
						else if (flyEffectData.tweenParticleTime > 0f && flyEffectData.tweenParticle != null && now > flyEffectData.startTime + flyEffectData.tweenParticleTime && !flyEffectData.tweenParticle.gameObject.activeSelf)
						{
							flyEffectData.tweenParticle.gameObject.SetActive(true);
							Debug.Log("tweenParticle:" + now + " tween:" + (flyEffectData.startTime + flyEffectData.tweenParticleTime));
						}
						else if (flyEffectData.callbackTime > 0f && flyEffectData.action != null && now > flyEffectData.startTime + flyEffectData.callbackTime)
						{
							flyEffectData.callbackTime = -1f;
							flyEffectData.action();
							flyEffectData.action = null;
							if (flyEffectData.effectWaitTime > 0f)
							{
								List<ParticleSystem> particles = new List<ParticleSystem>();
								UIToolkits.FindComponents<ParticleSystem>(flyEffectData.trans, particles);
								foreach (ParticleSystem particle in particles)
								{
									ParticleSystem.EmissionModule emission = particle.emission;
									emission.enabled = false;
								}
							}
						}
						else if (flyEffectData.callbackTime == 0f && flyEffectData.effectWaitTime > 0f && now > flyEffectData.startTime + flyEffectData.lifeTime)
						{
							flyEffectData.callbackTime = -1f;
							if (flyEffectData.action != null)
							{
								flyEffectData.action();
								flyEffectData.action = null;
							}
							List<ParticleSystem> particles = new List<ParticleSystem>();
							UIToolkits.FindComponents<ParticleSystem>(flyEffectData.trans, particles);
							foreach (ParticleSystem particle in particles)
							{
								ParticleSystem.EmissionModule emission = particle.emission;
								emission.enabled = false;
							}
						}
						else if (flyEffectData.displayDelyTime == 0f && now < flyEffectData.startTime + flyEffectData.lifeTime)
						{
							if (flyEffectData.tweenAttachTrans != null && flyEffectData.hideSelf && flyEffectData.tweenAttachTrans.gameObject.activeSelf)
							{
								flyEffectData.tweenAttachTrans.gameObject.SetActive(false);
							}
						}
					}
				}
			}
		}
		// Walked backwards because due entries are removed in place. When an entry starts,
		// startTime becomes 0 so FixedUpdate will later treat it as playing and reclaim it. It
		// then moves into its name's list in m_particleMap.
		for (int i = this.m_delayStartParticles.Count - 1; i >= 0; i--)
		{
			DelayParticle delayParticle = this.m_delayStartParticles[i];
			if (Timer.GetGameTimeSinceStartUp() > delayParticle.startTime)
			{
				delayParticle.par.gameObject.SetActive(true);
				delayParticle.par.Play();
				delayParticle.startTime = 0f;
				if (!string.IsNullOrEmpty(delayParticle.audio))
				{
					AudioController.Play(delayParticle.audio);
				}
				this.m_delayStartParticles.RemoveAt(i);
				this.m_particleMap[delayParticle.name].Add(delayParticle);
			}
		}
	}

	/// <summary>
	/// Tears a record down in a fixed order. Tweeners are emptied and reset to neutral values so
	/// pooled copies start clean. The particle or transform is released. The record leaves
	/// m_effectList. The original attached object is shown again. The pending callback runs.
	/// Attached trail, arrival and tween particles are pooled. Finally the transform is pooled or
	/// destroyed.
	/// </summary>
	private void RemoveData(FlyEffectData data)
	{
		// startTime 0 means the record no longer has a start time.
		data.startTime = 0f;
		bool freeTrans = false;
		if (data.scaleTweener != null)
		{
			// onFinished is cleared so a finished-stage handler cannot run on the next user of
			// this pooled object. Scale and alpha are reset to 1, and position and rotation to
			// zero.
			data.scaleTweener.onFinished.Clear();
			data.scaleTweener.enabled = false;
			data.scaleTweener.from = Vector3.one;
			data.scaleTweener.to = Vector3.one;
		}
		if (data.posTweener != null)
		{
			data.posTweener.onFinished.Clear();
			data.posTweener.enabled = false;
			data.posTweener.from = Vector3.zero;
			data.posTweener.to = Vector3.zero;
		}
		if (data.alphaTweener != null)
		{
			data.alphaTweener.onFinished.Clear();
			data.alphaTweener.enabled = false;
			data.alphaTweener.from = 1f;
			data.alphaTweener.to = 1f;
		}
		if (data.rotationTweener != null)
		{
			data.rotationTweener.onFinished.Clear();
			data.rotationTweener.enabled = false;
			data.rotationTweener.from = Vector3.zero;
			data.rotationTweener.to = Vector3.zero;
		}

		if (data.curvePosTweener != null)
		{
			data.curvePosTweener.onFinished.Clear();
			data.curvePosTweener.enabled = false;
			data.curvePosTweener.from = Vector3.zero;
			data.curvePosTweener.to = Vector3.zero;
		}

		if (data.shadowScaleTweener != null)
		{
			data.shadowScaleTweener.onFinished.Clear();
			data.shadowScaleTweener.enabled = false;
			data.shadowScaleTweener.from = Vector3.one;
			data.shadowScaleTweener.to = Vector3.one;
		}
		// For particle records, trans is the particle's own transform, so freeing the particle
		// covers it. The separate transform release happens only for records without a particle.
		if (data.particle != null)
		{
			data.particle.Stop();
			data.particle.gameObject.SetActive(false);
			GameObjectPool.Instance.FreeToPool(data.particle.gameObject);
			data.particle = null;
		}
		else if (data.trans != null)
		{
			freeTrans = true;
		}
		for (int i = 0; i < this.m_effectList.Count; i++)
		{
			if (this.m_effectList[i] == data)
			{
				this.m_effectList.RemoveAt(i);
			}
		}
		// The hideSelf option may have hidden the original object. It is re-shown here whatever
		// step the record had reached.
		if (data.tweenAttachTrans != null)
		{
			if (data.tweenAttachTrans.gameObject.activeSelf == false)
			{
				data.tweenAttachTrans.gameObject.SetActive(true);
			}
			data.tweenAttachTrans = null;
		}
		// The callback is cleared before it is invoked. If the callback starts or ends effects, it
		// still runs only once for this record.
		if (data.action != null)
		{
			Action callback = data.action;
			data.action = null;
			callback();
		}
		// Trail and arrival objects were parented under the sprite, so they go back to the pool
		// before the host transform is released.
		if (data.trailing != null)
		{
			GameObjectPool.Instance.FreeToPool(data.trailing);
		}
		if (data.arrivedEffect != null)
		{
			GameObjectPool.Instance.FreeToPool(data.arrivedEffect);
		}
		data.effectWaitTime = 0f;
		if (data.tweenParticle != null)
		{
			GameObjectPool.Instance.FreeToPool(data.tweenParticle);
			data.tweenParticle = null;
		}
		// Copies that came from GameObjectPool are returned to it. Copies made with
		// UIToolkits.Instantiate, such as AddTweenerAnim's clone of the attached object, are not
		// pool objects, so they are destroyed.
		if (freeTrans)
		{
			if(GameObjectPool.Instance.IsCacheObject(data.trans.gameObject))
			{
				GameObjectPool.Instance.FreeToPool(data.trans.gameObject);
			}
			else
			{
				UnityEngine.Object.Destroy(data.trans.gameObject);
			}
		}
	}

	/// <summary>
	/// Needs UIWindowManager.Singleton with at least two entries in each anchor array, plus scene
	/// objects named NGUIRootGameArea and NGUIRootUI. Both fly templates are found by the child
	/// name "FlyObj" and then hidden, so only their clones are ever seen.
	/// </summary>
	public void OnCreate()
	{
		this.overlayWindow = (UnityEngine.Object.Instantiate(Resources.Load("StartObjects/OverLayWindow")) as GameObject);
		this.overlayWindow.transform.parent = UIWindowManager.Singleton.UIAnchorObject[1].transform;
		this.overlayWindow.name = "OverLayWindow";
		this.overlayWindow.transform.localPosition = Vector3.zero;
		this.overlayWindow.transform.localScale = Vector3.one;
		this.flyPanel = (UnityEngine.Object.Instantiate(Resources.Load("StartObjects/FlyPanel")) as GameObject);
		this.flyPanel.transform.parent = UIWindowManager.Singleton.GameAnchorObject[1].transform;
		this.flyPanel.name = "FlyPanel";
		this.flyPanel.transform.localPosition = Vector3.zero;
		this.flyPanel.transform.localScale = Vector3.one;
		this.m_curveManager = (UnityEngine.Object.Instantiate(Resources.Load("StartObjects/CurvesManager")) as GameObject);
		this.m_flyImgOnGameCamera = UIToolkits.FindComponent<Transform>(this.flyPanel.transform, "FlyObj").gameObject;
		this.m_flyImgOnGameCamera.SetActive(false);
		this.m_flyImgOnUICamera = UIToolkits.FindComponent<Transform>(this.overlayWindow.transform, "FlyObj").gameObject;
		this.m_flyImgOnUICamera.gameObject.SetActive(false);
		this.m_gameCamera = UIToolkits.FindComponent<Camera>(GameObject.Find("NGUIRootGameArea").transform, "Camera");
		this.m_uiCamera = UIToolkits.FindComponent<Camera>(GameObject.Find("NGUIRootUI").transform, "CameraUI");
		List<FlyEffectAnimationParameter> curveParameters = new List<FlyEffectAnimationParameter>();
		UIToolkits.FindComponents<FlyEffectAnimationParameter>(this.m_curveManager.transform, curveParameters);
		// Names are lowercased so lookups ignore case. An empty name is logged and still stored.
		// For duplicate names, the first preset stays and each later one is only logged.
		foreach (FlyEffectAnimationParameter curveParameter in curveParameters)
		{
			if (string.IsNullOrEmpty(curveParameter.curveName))
			{
				Debug.LogError("物件 CurvesManager/AnimationCurves 中有动画的CurveName未设定!");
			}
			if (!this.m_animCurveMaps.ContainsKey(curveParameter.curveName.ToLower()))
			{
				this.m_animCurveMaps.Add(curveParameter.curveName.ToLower(), curveParameter);
			}
			else
			{
				Debug.LogError("物件 CurvesManager/AnimationCurves 中有重复的动画配置! " + curveParameter.curveName);
			}
		}
		List<TweenAttchmentParameter> attachmentParameters = new List<TweenAttchmentParameter>();
		UIToolkits.FindComponents<TweenAttchmentParameter>(this.m_curveManager.transform, attachmentParameters);
		foreach (TweenAttchmentParameter attachmentParameter in attachmentParameters)
		{
			if (string.IsNullOrEmpty(attachmentParameter.attachName))
			{
				Debug.LogError("物件 CurvesManager/AttachmentCurves 中有动画的attachName未设定!");
			}
			if (!this.m_attchmentAnimMaps.ContainsKey(attachmentParameter.attachName.ToLower()))
			{
				this.m_attchmentAnimMaps.Add(attachmentParameter.attachName.ToLower(), attachmentParameter);
			}
			else
			{
				Debug.LogError("物件 CurvesManager/AttachmentCurves 中有重复的动画配置! " + attachmentParameter.attachName);
			}
		}
	}

	/// <summary>
	/// Warms the pool. It takes num copies of the game-layer template and sets them up, then frees
	/// them all after the loop. The FlyEffectData records built here are not kept; only the pooled
	/// objects remain.
	/// </summary>
	public void AddFreeFlySprite(int num, Transform parent)
	{
		List<GameObject> created = new List<GameObject>();
		for (int i = 0; i < num; i++)
		{
			FlyEffectData flyEffectData = new FlyEffectData();
			GameObject gameObject = GameObjectPool.Instance.Instantiate(this.m_flyImgOnGameCamera, GameObjectPool.CacheLevel.Cache5min);
			gameObject.transform.parent = this.m_flyImgOnGameCamera.transform.parent;
			gameObject.transform.localScale = Vector3.one;
			gameObject.transform.localPosition = Vector3.zero;
			flyEffectData.trans = gameObject.transform;
			flyEffectData.sprite = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UISingle");
			flyEffectData.posTweener = gameObject.GetComponent<TweenPosition>();
			flyEffectData.curvePosTweener = flyEffectData.sprite.GetComponent<TweenPosition>();
			flyEffectData.scaleTweener = flyEffectData.sprite.GetComponent<TweenScale>();
			flyEffectData.alphaTweener = flyEffectData.sprite.GetComponent<TweenAlpha>();
			flyEffectData.rotationTweener = flyEffectData.sprite.GetComponent<TweenRotation>();
			flyEffectData.effectSprite = EffectSprite.GameElemSprite;
			created.Add(gameObject);
		}
		foreach (GameObject gameObject in created)
		{
			GameObjectPool.Instance.FreeToPool(gameObject);
		}
	}
	/// <summary>
	/// Non-particle kinds clone a template. The game-element kinds and UISIngleSprite use the
	/// game-layer template; every other kind uses the UI template. All children are switched off
	/// and only the chosen sprite is reactivated. Particle kinds load through GetAPartile instead.
	/// The parent argument is used only in that particle path, and the result is then moved under
	/// the game-layer container.
	/// </summary>
	private FlyEffectData GetFreeFlyEffect(EffectSprite flyCase, string name, Transform parent)
	{
		FlyEffectData flyEffectData = new FlyEffectData();
		if (flyCase != EffectSprite.Particle)
		{
			GameObject gameObject;
			switch (flyCase)
			{
			case EffectSprite.GameElemSprite:
			case EffectSprite.GameElemSprite1:
				gameObject = GameObjectPool.Instance.Instantiate(this.m_flyImgOnGameCamera, GameObjectPool.CacheLevel.Cache5min);
				gameObject.transform.parent = this.m_flyImgOnGameCamera.transform.parent;
				break;
			case EffectSprite.UISIngleSprite:
				gameObject = GameObjectPool.Instance.Instantiate(this.m_flyImgOnGameCamera, GameObjectPool.CacheLevel.Cache5min);
				gameObject.transform.parent = this.m_flyImgOnGameCamera.transform.parent;
				break;
			case EffectSprite.UISingleSpriteOnUI:
				gameObject = GameObjectPool.Instance.Instantiate(this.m_flyImgOnUICamera, GameObjectPool.CacheLevel.Cache5min);
				gameObject.transform.parent = this.m_flyImgOnUICamera.transform.parent;
				break;
			case EffectSprite.UIBoardSpriteOnUI:
				gameObject = GameObjectPool.Instance.Instantiate(this.m_flyImgOnUICamera, GameObjectPool.CacheLevel.Cache5min);
				gameObject.transform.parent = this.m_flyImgOnUICamera.transform.parent;
				break;
			case EffectSprite.UIRiddleSprite:
				gameObject = GameObjectPool.Instance.Instantiate(this.m_flyImgOnUICamera, GameObjectPool.CacheLevel.Cache5min);
				gameObject.transform.parent = this.m_flyImgOnUICamera.transform.parent;
				break;
			case EffectSprite.UIActivitySpriteOnUI:
				gameObject = GameObjectPool.Instance.Instantiate(this.m_flyImgOnUICamera, GameObjectPool.CacheLevel.Cache5min);
				gameObject.transform.parent = this.m_flyImgOnUICamera.transform.parent;
				break;
			default:
				gameObject = GameObjectPool.Instance.Instantiate(this.m_flyImgOnUICamera, GameObjectPool.CacheLevel.Cache5min);
				gameObject.transform.parent = this.m_flyImgOnUICamera.transform.parent;
				break;
			}
			gameObject.transform.localScale = Vector3.one;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localEulerAngles = Vector3.zero;
			// GetComponentsInChildren includes the root transform, so the root is deactivated too.
			// It is turned back on a few lines below, once the sprite and shadow are chosen.
			Transform[] componentsInChildren = gameObject.GetComponentsInChildren<Transform>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				Transform child = componentsInChildren[i];
				child.gameObject.SetActive(false);
			}
			// Each kind picks a named sprite child and shadow child. The Riddle and Activity kinds
			// reuse the board shadow.
			if (flyCase == EffectSprite.GameElemSprite || flyCase == EffectSprite.UISIngleSprite || flyCase == EffectSprite.UISingleSpriteOnUI)
			{
				flyEffectData.sprite = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UISingle");
				flyEffectData.shadow = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UISingleShadow");
			}
			if (flyCase == EffectSprite.UIBoardSpriteOnUI)
			{
				flyEffectData.sprite = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UIBoard");
				flyEffectData.shadow = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UIBoardShadow");
			}
			if (flyCase == EffectSprite.GameElemSprite1)
			{
				flyEffectData.sprite = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UIGameElement");
				flyEffectData.shadow = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UIGameElementShadow");
			}
			if (flyCase == EffectSprite.UIRiddleSprite)
			{
				flyEffectData.sprite = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UIRiddle");
				flyEffectData.shadow = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UIBoardShadow");
			}
			if (flyCase == EffectSprite.UIActivitySpriteOnUI)
			{
				flyEffectData.sprite = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UIActivity");
				flyEffectData.shadow = UI_Extensions.FindChild<UISprite>(gameObject.transform, "UIBoardShadow");
			}
			flyEffectData.sprite.gameObject.SetActive(true);
			flyEffectData.shadow.gameObject.SetActive(false);
			flyEffectData.trans = gameObject.transform;
			flyEffectData.trans.gameObject.SetActive(true);
			flyEffectData.posTweener = gameObject.GetComponent<TweenPosition>();
			flyEffectData.curvePosTweener = flyEffectData.sprite.GetComponent<TweenPosition>();
			flyEffectData.scaleTweener = flyEffectData.sprite.GetComponent<TweenScale>();
			flyEffectData.alphaTweener = flyEffectData.sprite.GetComponent<TweenAlpha>();
			flyEffectData.rotationTweener = flyEffectData.sprite.GetComponent<TweenRotation>();
			flyEffectData.shadowScaleTweener = flyEffectData.shadow.GetComponent<TweenScale>();
			// Pooled copies may keep a looping or ping-pong style from an earlier use. These four
			// tweeners are forced to run once; the shadow scale tweener keeps whatever style it
			// has.
			flyEffectData.posTweener.style = UITweener.Style.Once;
			flyEffectData.curvePosTweener.style = UITweener.Style.Once;
			flyEffectData.scaleTweener.style = UITweener.Style.Once;
			flyEffectData.alphaTweener.style = UITweener.Style.Once;
			flyEffectData.rotationTweener.style = UITweener.Style.Once;
			flyEffectData.sprite.spriteName = name;
			// The curve offset, rotation and scale left on the sprite by a previous flight are
			// zeroed.
			flyEffectData.curvePosTweener.transform.localPosition = Vector3.zero;
			flyEffectData.sprite.transform.localEulerAngles = Vector3.zero;
			flyEffectData.sprite.transform.localPosition = Vector3.zero;
			flyEffectData.sprite.transform.localScale = Vector3.one;
		}
		else if (flyCase == EffectSprite.Particle)
		{
			// The particle comes back inactive from GetAPartile. Each caller activates it.
			flyEffectData.particle = this.GetAPartile(name, parent);
			flyEffectData.trans = flyEffectData.particle.transform;
			flyEffectData.partileName = name;
			flyEffectData.trans.parent = this.m_flyImgOnGameCamera.transform.parent;
			flyEffectData.trans.localScale = Vector3.one;
		}
		flyEffectData.effectSprite = flyCase;
		return flyEffectData;
	}
	/// <summary>
	/// Places the sprite at startPos with a uniform x–y scale, and takes its initial speed from the
	/// attractor. Update then steers it until arrival, and the callback fires in RemoveData.
	/// </summary>
	public void AddFlyEffectWithAttractor(FlyAttractor attractor, EffectSprite flyEffectCase, string name, Vector2 startPos, Action action, float scale = 1f)
	{
		FlyEffectData freeFlyEffect = this.GetFreeFlyEffect(flyEffectCase, name, null);
		freeFlyEffect.trans.gameObject.SetActive(true);
		freeFlyEffect.sprite.gameObject.SetActive(true);
		freeFlyEffect.sprite.enabled = true;
		freeFlyEffect.sprite.MakePixelPerfect();
		freeFlyEffect.trans.localPosition = new Vector3(startPos.x, startPos.y, 0f);
		freeFlyEffect.trans.localScale = new Vector3(scale, scale, 1f);
		freeFlyEffect.attractor = attractor;
		freeFlyEffect.curSpeed = attractor.startSpeed;
		freeFlyEffect.action = action;
		freeFlyEffect.effectCase = EffectCase.Attractor;
		this.m_effectList.Add(freeFlyEffect);
		this.NeedWaitFlyingToCheckStageFinish = true;
	}
	public void AddFlyEffectWithAttractor(FlyAttractor attractor, string name, Vector2 startPos, Action action, float scale = 1f)
	{
		this.AddFlyEffectWithAttractor(attractor, EffectSprite.GameElemSprite, name, startPos, action, scale);
	}
	/// <summary>
	/// The particle variant scales x and y by 580 × Factor3D and z by 200. It stops emitting on
	/// arrival and is removed after the 0.8-second linger.
	/// </summary>
	public void AddFlyPartileWithAttractor(FlyAttractor attractor, string name, Vector2 startPos, Action action)
	{
		FlyEffectData freeFlyEffect = this.GetFreeFlyEffect(EffectSprite.Particle, name, null);
		freeFlyEffect.particle.gameObject.SetActive(true);
		ParticleSystem.EmissionModule emissionModule = freeFlyEffect.particle.emission;
		emissionModule.enabled = true;
		freeFlyEffect.particle.transform.localScale = new Vector3(580f * BaseApplication.BaseSingleton.Factor3D, 580f * BaseApplication.BaseSingleton.Factor3D, 200f);
		freeFlyEffect.particle.transform.localPosition = new Vector3(startPos.x, startPos.y, 0f);
		freeFlyEffect.attractor = attractor;
		freeFlyEffect.curSpeed = attractor.startSpeed;
		freeFlyEffect.action = action;
		freeFlyEffect.effectCase = EffectCase.Attractor;
		this.m_effectList.Add(freeFlyEffect);
		this.NeedWaitFlyingToCheckStageFinish = false;
	}
	/// <summary>
	/// Rises 100 units over 0.5 seconds of system time while its alpha fades from 1 toward 0.
	/// lifeTime equals duration and no wait is set, so it is removed as soon as the rise ends.
	/// </summary>
	public void AddFloatEffect(string spriteName, Vector2 pos)
	{
		FlyEffectData freeFlyEffect = this.GetFreeFlyEffect(EffectSprite.UISingleSpriteOnUI, spriteName, null);
		freeFlyEffect.sprite.MakePixelPerfect();
		freeFlyEffect.sprite.gameObject.SetActive(true);
		freeFlyEffect.start = pos;
		freeFlyEffect.end = new Vector2(pos.x, pos.y + 100f);
		freeFlyEffect.effectSprite = EffectSprite.UISingleSpriteOnUI;
		freeFlyEffect.startTime = Timer.GetSysTimeSinceStartUp();
		freeFlyEffect.effectCase = EffectCase.Straight;
		freeFlyEffect.duration = 0.5f;
		freeFlyEffect.lifeTime = 0.5f;
		freeFlyEffect.attractor = null;
		this.m_effectList.Add(freeFlyEffect);
	}
	/// <summary>
	/// Wraps the name, optional delay and callback into an AnimParameter for the main
	/// AddTweenerAnim.
	/// </summary>
	public Transform AddTweenerAnim(string attachName, Transform attachTrans, float delay = 0f, Action callback = null)
	{
		AnimParameter animParameter = new AnimParameter();
		animParameter.effectName = attachName;
		animParameter.callback = callback;
		animParameter.delay = delay;
		return this.AddTweenerAnim(animParameter, attachTrans);
	}
	/// <summary>
	/// Same as the overload above, with a delay of 0.
	/// </summary>
	public Transform AddTweenerAnim(string attachName, Transform attachTrans, Action callback = null)
	{
		AnimParameter animParameter = new AnimParameter();
		animParameter.effectName = attachName;
		animParameter.callback = callback;
		animParameter.delay = 0f;
		return this.AddTweenerAnim(animParameter, attachTrans);
	}

	/// <summary>
	/// Looks the name up case-insensitively and throws when no preset is registered under it.
	/// </summary>
	private TweenAttchmentParameter GetTweenerAttachmentParameter(string attachName)
	{
		if (this.m_attchmentAnimMaps.ContainsKey(attachName.ToLower()))
		{
			return this.m_attchmentAnimMaps[attachName.ToLower()];
		}
		throw new Exception("not found attach anim " + attachName);
	}

	/// <summary>
	/// Plays an attachment preset in one of two modes. Without justImg, attachTrans itself is
	/// cloned, so it must not be null. With justImg, a pooled sprite is placed at attachTrans's
	/// world position, or at pars.posFrom when there is none. Nonzero pars values override the
	/// preset. The record runs as TweenerAttach on system time, and its transform is returned.
	/// </summary>
	public Transform AddTweenerAnim(AnimParameter pars, Transform attachTrans)
	{
		TweenAttchmentParameter tweenerAttachmentParameter = this.GetTweenerAttachmentParameter(pars.effectName);
		if (tweenerAttachmentParameter == null)
		{
			return null;
		}
		if (tweenerAttachmentParameter.hideSelfOnPlay && attachTrans != null)
		{
			attachTrans.gameObject.SetActive(false);
		}
		// fromPos and toPos are the base position; the position tween adds its offsets to it.
		Vector3 fromPos = Vector3.zero;
		Vector3 toPos = Vector3.zero;
		FlyEffectData flyEffectData = null;
		if (!pars.justImg)
		{
			flyEffectData = new FlyEffectData();
			GameObject gameObject = null;
			// The clone keeps the original's layout. Its ShowSimpleUIEffect component is removed,
			// and any of the four tweeners or a UIWidget it lacks are added.
			gameObject = UIToolkits.Instantiate(attachTrans.gameObject);
			ShowSimpleUIEffect simpleEffect = gameObject.GetComponent<ShowSimpleUIEffect>();
			if (simpleEffect != null)
			{
				UnityEngine.Object.Destroy(simpleEffect);
			}
			fromPos = attachTrans.localPosition;
			toPos = attachTrans.localPosition;
			flyEffectData.tweenAttachTrans = attachTrans;
			flyEffectData.posTweener = gameObject.GetComponent<TweenPosition>();
			if (flyEffectData.posTweener == null)
			{
				flyEffectData.posTweener = gameObject.AddComponent<TweenPosition>();
			}
			flyEffectData.scaleTweener = gameObject.GetComponent<TweenScale>();
			if (flyEffectData.scaleTweener == null)
			{
				flyEffectData.scaleTweener = gameObject.AddComponent<TweenScale>();
			}
			flyEffectData.alphaTweener = gameObject.GetComponent<TweenAlpha>();
			if (flyEffectData.alphaTweener == null)
			{
				flyEffectData.alphaTweener = gameObject.AddComponent<TweenAlpha>();
			}
			flyEffectData.rotationTweener = gameObject.GetComponent<TweenRotation>();
			if (flyEffectData.rotationTweener == null)
			{
				flyEffectData.rotationTweener = gameObject.AddComponent<TweenRotation>();
			}
			flyEffectData.trans = gameObject.transform;
			if (gameObject.GetComponent<UIWidget>() == null)
			{
				gameObject.AddComponent<UIWidget>();
			}
			// Buttons on the clone are disabled so the moving copy does not respond to clicks.
			List<UIButton> buttons = new List<UIButton>();
			UIToolkits.FindComponents<UIButton>(gameObject.transform, buttons);
			foreach (UIButton button in buttons)
			{
				button.enabled = false;
			}
			// Each widget found gets the preset depth plus its index in search order. For example,
			// with preset depth 10, widgets at depth 2 and 5 become 12 and 16.
			if (tweenerAttachmentParameter.depth > 0)
			{
				List<UIWidget> widgets = new List<UIWidget>();
				UIToolkits.FindComponents<UIWidget>(flyEffectData.trans, widgets);
				for (int i = 0; i < widgets.Count; i++)
				{
					widgets[i].depth += tweenerAttachmentParameter.depth;
                    widgets[i].depth += i;
				}
			}
		}
		else
		{
			Vector3 worldPos = Vector3.zero;
			flyEffectData = this.GetFreeFlyEffect(pars.spriteAtlast, pars.imgName, null);
			if (attachTrans != null)
			{
				// The screen position is computed with the camera that draws this sprite kind and
				// becomes the position tween's base. The transform itself is placed at
				// attachTrans's world position.
				if (flyEffectData.effectSprite == EffectSprite.GameElemSprite || flyEffectData.effectSprite == EffectSprite.UISIngleSprite || flyEffectData.effectSprite == EffectSprite.GameElemSprite1)
				{
					fromPos = UIToolkits.GetUIObjectScreenPos(attachTrans, this.m_gameCamera);
					toPos = UIToolkits.GetUIObjectScreenPos(attachTrans, this.m_gameCamera);
				}
				else
				{
					fromPos = UIToolkits.GetUIObjectScreenPos(attachTrans, this.m_uiCamera);
					toPos = UIToolkits.GetUIObjectScreenPos(attachTrans, this.m_uiCamera);
				}
				worldPos = attachTrans.position;
			}
			else
			{
				fromPos = pars.posFrom;
				toPos = pars.posFrom;
				worldPos = fromPos;
			}
			flyEffectData.sprite.spriteName = pars.imgName;
			flyEffectData.sprite.gameObject.SetActive(true);
			flyEffectData.sprite.enabled = true;
			flyEffectData.sprite.alpha = 1f;
			flyEffectData.trans.position = worldPos;
			// A nonzero preset size fixes the sprite's width and height; otherwise the sprite
			// takes its native size.
			if (tweenerAttachmentParameter.spriteSize != Vector2.zero)
			{
				flyEffectData.sprite.width = (int)tweenerAttachmentParameter.spriteSize.x;
				flyEffectData.sprite.height = (int)tweenerAttachmentParameter.spriteSize.y;
			}
			else
			{
				flyEffectData.sprite.MakePixelPerfect();
			}
		}
		flyEffectData.hideSelf = tweenerAttachmentParameter.hideSelfOnPlay;
		// The tweeners follow the game time scale. All four start disabled, and each one the
		// preset uses is restarted below.
		flyEffectData.posTweener.ignoreTimeScale = false;
		flyEffectData.scaleTweener.ignoreTimeScale = false;
		flyEffectData.alphaTweener.ignoreTimeScale = false;
		flyEffectData.rotationTweener.ignoreTimeScale = false;
		flyEffectData.posTweener.enabled = false;
		flyEffectData.scaleTweener.enabled = false;
		flyEffectData.alphaTweener.enabled = false;
		flyEffectData.rotationTweener.enabled = false;
		float maxDuration = 0f;
		float maxDelay = 0f;
		flyEffectData.action = pars.callback;
		// The preset's particle comes from the pool with emission re-enabled when it is a cached
		// object. It is parented under the sprite or the clone and stays hidden until
		// tweenParticleTime. The wait is capped at 1 second: totalTime 2.5 gives 1, and 0.4 gives
		// 0.4.
		if (tweenerAttachmentParameter.particle != null)
		{
			GameObject particleObj = GameObjectPool.Instance.Instantiate(tweenerAttachmentParameter.particle, GameObjectPool.CacheLevel.Cache5min);
			if (GameObjectPool.Instance.IsCacheObject(particleObj))
			{
				List<ParticleSystem> particles = new List<ParticleSystem>();
				UIToolkits.FindComponents<ParticleSystem>(particleObj.transform, particles);
				foreach (ParticleSystem particle in particles)
				{
					ParticleSystem.EmissionModule emission = particle.emission;
					emission.enabled = true;
				}
			}
			if (pars.justImg)
			{
				particleObj.transform.parent = flyEffectData.sprite.transform;
			}
			else
			{
				particleObj.transform.parent = flyEffectData.trans;
			}
			particleObj.transform.localScale = Vector3.one;
			particleObj.transform.localPosition = tweenerAttachmentParameter.particlePos;
			flyEffectData.tweenParticle = particleObj;
			flyEffectData.tweenParticle.gameObject.SetActive(false);
			flyEffectData.tweenParticleTime = tweenerAttachmentParameter.particleTime;
			if (tweenerAttachmentParameter.totalTime > 1f)
			{
				flyEffectData.effectWaitTime = 1f;
			}
			else
			{
				flyEffectData.effectWaitTime = tweenerAttachmentParameter.totalTime;
			}
		}
		if (tweenerAttachmentParameter.useAlpha)
		{
			// A pars value of 0 means "use the preset", so an explicit 0 cannot override.
			// maxDuration and maxDelay track the largest values across all tweens in use.
			maxDuration = ((pars.alphaDuration != 0f) ? Mathf.Max(maxDuration, pars.alphaDuration) : Mathf.Max(maxDuration, tweenerAttachmentParameter.alphaDuration));
			maxDelay = ((pars.alphaDely != 0f) ? Mathf.Max(maxDelay, pars.alphaDely) : Mathf.Max(maxDelay, tweenerAttachmentParameter.alphaDely));
			flyEffectData.alphaTweener.style = tweenerAttachmentParameter.alphaType;
			if (pars.alphaFrom == 0f)
			{
				flyEffectData.alphaTweener.from = tweenerAttachmentParameter.alphaFrom;
			}
			else
			{
				flyEffectData.alphaTweener.from = pars.alphaFrom;
			}
			if (pars.alphaTo == 0f)
			{
				flyEffectData.alphaTweener.to = tweenerAttachmentParameter.alphaTo;
			}
			else
			{
				flyEffectData.alphaTweener.to = pars.alphaTo;
			}
			if (pars.alphaDuration == 0f)
			{
				flyEffectData.alphaTweener.duration = tweenerAttachmentParameter.alphaDuration;
			}
			else
			{
				flyEffectData.alphaTweener.duration = pars.alphaDuration;
			}
			if (pars.alphaDely == 0f)
			{
				flyEffectData.alphaTweener.delay = tweenerAttachmentParameter.alphaDely;
			}
			else
			{
				flyEffectData.alphaTweener.delay = pars.alphaDely;
			}
			flyEffectData.alphaTweener.animationCurve = tweenerAttachmentParameter.alphaCure;
			flyEffectData.alphaTweener.ResetToBeginning();
			flyEffectData.alphaTweener.PlayForward();
		}
		if (tweenerAttachmentParameter.usePos)
		{
			maxDuration = ((pars.posDuration != 0f) ? Mathf.Max(maxDuration, pars.posDuration) : Mathf.Max(maxDuration, tweenerAttachmentParameter.posDuration));
			maxDelay = ((pars.posDely != 0f) ? Mathf.Max(maxDelay, pars.posDely) : Mathf.Max(maxDelay, tweenerAttachmentParameter.posDely));
			flyEffectData.posTweener.style = tweenerAttachmentParameter.posType;
			// With posReverse, the tween starts offset from the base and returns to it; otherwise
			// it starts at the base and moves to the offset. For example, base (100,0,0) with
			// offset (0,50,0) in reverse runs from (100,50,0) to (100,0,0).
			if (tweenerAttachmentParameter.posReverse)
			{
				if (pars.posFrom == Vector3.zero)
				{
					flyEffectData.posTweener.from = new Vector3(fromPos.x + tweenerAttachmentParameter.posMoveOffset.x, fromPos.y + tweenerAttachmentParameter.posMoveOffset.y, fromPos.z + tweenerAttachmentParameter.posMoveOffset.z);
				}
				else
				{
					flyEffectData.posTweener.from = new Vector3(fromPos.x + pars.posFrom.x, fromPos.y + pars.posFrom.y, fromPos.z + pars.posFrom.z);
				}
				flyEffectData.posTweener.to = toPos;
			}
			else
			{
				flyEffectData.posTweener.from = fromPos;
				if (pars.posTo == Vector3.zero)
				{
					flyEffectData.posTweener.to = new Vector3(toPos.x + tweenerAttachmentParameter.posMoveOffset.x, toPos.y + tweenerAttachmentParameter.posMoveOffset.y, toPos.z + tweenerAttachmentParameter.posMoveOffset.z);
				}
				else
				{
					flyEffectData.posTweener.to = new Vector3(toPos.x + pars.posTo.x, toPos.y + pars.posTo.y, toPos.z + pars.posTo.z);
				}
			}
			if (pars.posDuration == 0f)
			{
				flyEffectData.posTweener.duration = tweenerAttachmentParameter.posDuration;
			}
			else
			{
				flyEffectData.posTweener.duration = pars.posDuration;
			}
			if (pars.posDely == 0f)
			{
				flyEffectData.posTweener.delay = tweenerAttachmentParameter.posDely;
			}
			else
			{
				flyEffectData.posTweener.delay = pars.posDely;
			}
			flyEffectData.posTweener.animationCurve = tweenerAttachmentParameter.posCure;
			flyEffectData.posTweener.ResetToBeginning();
			flyEffectData.posTweener.PlayForward();
		}
		if (tweenerAttachmentParameter.useScale)
		{
			// Scale values are multiplied per axis by the attached object's local scale. For
			// example, scaleFrom (0.5,0.5,1) on a base of (2,2,1) gives (1,1,1).
			Vector3 baseScale = Vector3.one;
			if (attachTrans != null)
			{
				baseScale = attachTrans.localScale;
			}
			maxDuration = ((pars.scaleDuration != 0f) ? Mathf.Max(maxDuration, pars.scaleDuration) : Mathf.Max(maxDuration, tweenerAttachmentParameter.scaleDuration));
			maxDelay = ((pars.scaleDely != 0f) ? Mathf.Max(maxDelay, pars.scaleDely) : Mathf.Max(maxDelay, tweenerAttachmentParameter.scaleDely));
			flyEffectData.scaleTweener.style = tweenerAttachmentParameter.scaleType;
			if (pars.scaleFrom != Vector3.zero)
			{
				flyEffectData.scaleTweener.from = new Vector3(pars.scaleFrom.x * baseScale.x, pars.scaleFrom.y * baseScale.y, pars.scaleFrom.z * baseScale.z);
			}
			else
			{
				flyEffectData.scaleTweener.from = new Vector3(tweenerAttachmentParameter.scaleFrom.x * baseScale.x, tweenerAttachmentParameter.scaleFrom.y * baseScale.y, tweenerAttachmentParameter.scaleFrom.z * baseScale.z);
			}
			if (pars.scaleTo != Vector3.zero)
			{
				flyEffectData.scaleTweener.to = new Vector3(pars.scaleTo.x * baseScale.x, pars.scaleTo.y * baseScale.y, pars.scaleTo.z * baseScale.z);
			}
			else
			{
				flyEffectData.scaleTweener.to = new Vector3(tweenerAttachmentParameter.scaleTo.x * baseScale.x, tweenerAttachmentParameter.scaleTo.y * baseScale.y, tweenerAttachmentParameter.scaleTo.z * baseScale.z);
			}
			// Unlike the alpha and position blocks, duration and delay here use the pars value
			// only when it is positive.
			if (pars.scaleDuration > 0f)
			{
				flyEffectData.scaleTweener.duration = pars.scaleDuration;
			}
			else
			{
				flyEffectData.scaleTweener.duration = tweenerAttachmentParameter.scaleDuration;
			}
			if (pars.scaleDely > 0f)
			{
				flyEffectData.scaleTweener.delay = pars.scaleDely;
			}
			else
			{
				flyEffectData.scaleTweener.delay = tweenerAttachmentParameter.scaleDely;
			}
			flyEffectData.scaleTweener.animationCurve = tweenerAttachmentParameter.scaleCure;
			flyEffectData.scaleTweener.ResetToBeginning();
			flyEffectData.scaleTweener.PlayForward();
		}
		if (tweenerAttachmentParameter.useRotation)
		{
			maxDuration = ((pars.roattionDuration != 0f) ? Mathf.Max(maxDuration, pars.roattionDuration) : Mathf.Max(maxDuration, tweenerAttachmentParameter.rotationDuration));
			maxDelay = ((pars.rotationDely != 0f) ? Mathf.Max(maxDelay, pars.rotationDely) : Mathf.Max(maxDelay, tweenerAttachmentParameter.rotationDely));
			flyEffectData.rotationTweener.style = tweenerAttachmentParameter.rotationType;
			// Rotation endpoints are offsets added to the transform's current local Euler angles.
			if (pars.rotationFrom != Vector3.zero)
			{
				flyEffectData.rotationTweener.from = new Vector3(pars.rotationFrom.x + flyEffectData.trans.localEulerAngles.x, pars.rotationFrom.y + flyEffectData.trans.localEulerAngles.y, pars.rotationFrom.z + flyEffectData.trans.localEulerAngles.z);
			}
			else
			{
				flyEffectData.rotationTweener.from = new Vector3(tweenerAttachmentParameter.rotationFrom.x + flyEffectData.trans.localEulerAngles.x, tweenerAttachmentParameter.rotationFrom.y + flyEffectData.trans.localEulerAngles.y, tweenerAttachmentParameter.rotationFrom.z + flyEffectData.trans.localEulerAngles.z);
			}
			if (pars.rotationTo != Vector3.zero)
			{
				flyEffectData.rotationTweener.to = new Vector3(pars.rotationTo.x + flyEffectData.trans.localEulerAngles.x, pars.rotationTo.y + flyEffectData.trans.localEulerAngles.y, pars.rotationTo.z + flyEffectData.trans.localEulerAngles.z);
			}
			else
			{
				flyEffectData.rotationTweener.to = new Vector3(tweenerAttachmentParameter.rotationTo.x + flyEffectData.trans.localEulerAngles.x, tweenerAttachmentParameter.rotationTo.y + flyEffectData.trans.localEulerAngles.y, tweenerAttachmentParameter.rotationTo.z + flyEffectData.trans.localEulerAngles.z);
			}
			if (pars.roattionDuration > 0f)
			{
				flyEffectData.rotationTweener.duration = pars.roattionDuration;
			}
			else
			{
				flyEffectData.rotationTweener.duration = tweenerAttachmentParameter.rotationDuration;
			}
			if (pars.rotationDely > 0f)
			{
				flyEffectData.rotationTweener.delay = pars.rotationDely;
			}
			else
			{
				flyEffectData.rotationTweener.delay = tweenerAttachmentParameter.rotationDely;
			}
			flyEffectData.rotationTweener.animationCurve = tweenerAttachmentParameter.rotationCure;
			flyEffectData.rotationTweener.ResetToBeginning();
			flyEffectData.rotationTweener.PlayForward();
		}
		// System time is used, and effectSprite is set to a UI kind, so that Update also reads
		// system time for this record.
		flyEffectData.startTime = Timer.GetSysTimeSinceStartUp();
		flyEffectData.displayDelyTime = pars.delay;
		flyEffectData.effectSprite = EffectSprite.UISingleSpriteOnUI;
		// pars.duration wins; otherwise the preset's totalTime; otherwise maxDelay + maxDuration.
		// pars.delay is added in each case. For example, alpha 0.3 with delay 0.1 and position 0.5
		// with delay 0 give 0.1 + 0.5 = 0.6, plus a pars.delay of 0.2 makes 0.8.
		if (pars.duration == 0f)
		{
			if (tweenerAttachmentParameter.totalTime > 0f)
			{
				flyEffectData.lifeTime = tweenerAttachmentParameter.totalTime + pars.delay;
			}
			else
			{
				flyEffectData.lifeTime = maxDelay + maxDuration + pars.delay;
			}
		}
		else
		{
			flyEffectData.lifeTime = pars.duration + pars.delay;
		}
		flyEffectData.effectCase = EffectCase.TweenerAttach;
		// The effect is visible at once only when there is no display delay; otherwise Update
		// shows it later.
		flyEffectData.trans.gameObject.SetActive(flyEffectData.displayDelyTime == 0f);
		flyEffectData.attractor = null;
		// A preset callback time is shifted by the display delay. Without one, the callback is due
		// at lifeTime.
		if (tweenerAttachmentParameter.callbackTime > 0f)
		{
			flyEffectData.callbackTime = tweenerAttachmentParameter.callbackTime + pars.delay;
		}
		else
		{
			flyEffectData.callbackTime = flyEffectData.lifeTime;
		}
		this.m_effectList.Add(flyEffectData);
		// delyButShow makes both the copy and the original visible immediately, ignoring the
		// display delay and hideSelf.
		if (tweenerAttachmentParameter.delyButShow)
		{
			flyEffectData.trans.gameObject.gameObject.SetActive(true);
			if (attachTrans != null)
			{
				attachTrans.gameObject.SetActive(true);
			}
		}
		return flyEffectData.trans;
	}
	/// <summary>
	/// Image-only variant: a pooled sprite of the given kind and image plays the named attachment
	/// preset.
	/// </summary>
	public void AddTweenerImgAnim(EffectSprite flyCase, string imgName, string attachName, Transform attachTrans, float dely = 0f, Action callback = null)
	{
		AnimParameter animParameter = new AnimParameter();
		animParameter.justImg = true;
		animParameter.spriteAtlast = flyCase;
		animParameter.imgName = imgName;
		animParameter.effectName = attachName;
		animParameter.delay = dely;
		animParameter.callback = callback;
		this.AddTweenerAnim(animParameter, attachTrans);
	}
	/// <summary>
	/// Uses the "default" fly preset and returns AddFlyEffect's callback time.
	/// </summary>
	public float AddFlyEffect(EffectSprite flyCase, string flyImgName, Vector3 from, Vector3 to, float duration = 0f, float startDelay = 0f, Action callback = null)
	{
		AnimParameter animParameter = new AnimParameter();
		animParameter.effectName = "default";
		animParameter.imgName = flyImgName;
		animParameter.spriteAtlast = flyCase;
		animParameter.posFrom = from;
		animParameter.posTo = to;
		animParameter.duration = duration;
		animParameter.delay = startDelay;
		animParameter.callback = callback;
		return this.AddFlyEffect(animParameter);
	}
	/// <summary>
	/// Same as the overload above, but with a named fly preset.
	/// </summary>
	public float AddFlyEffect(EffectSprite flyCase, string flyImgName, string effectName, Vector3 from, Vector3 to, float duration = 0f, float startDelay = 0f, Action callback = null)
	{
		AnimParameter animParameter = new AnimParameter();
		animParameter.effectName = effectName;
		animParameter.imgName = flyImgName;
		animParameter.spriteAtlast = flyCase;
		animParameter.posFrom = from;
		animParameter.posTo = to;
		animParameter.duration = duration;
		animParameter.delay = startDelay;
		animParameter.callback = callback;
		return this.AddFlyEffect(animParameter);
	}
	/// <summary>
	/// The audio value is placed on the parameters; AddFlyEffect takes its sound from the preset.
	/// </summary>
	public float AddFlyEffect(EffectSprite flyCase, string flyImgName, string effectName, string audio, Vector3 from, Vector3 to, float duration = 0f, float startDelay = 0f, Action callback = null)
	{
		AnimParameter animParameter = new AnimParameter();
		animParameter.effectName = effectName;
		animParameter.imgName = flyImgName;
		animParameter.spriteAtlast = flyCase;
		animParameter.posFrom = from;
		animParameter.posTo = to;
		animParameter.duration = duration;
		animParameter.delay = startDelay;
		animParameter.callback = callback;
		animParameter.audio = audio;
		return this.AddFlyEffect(animParameter);
	}
	/// <summary>
	/// Unknown names fall back to the "default" preset. If no preset was registered under
	/// "default", the dictionary indexer throws KeyNotFoundException.
	/// </summary>
	private FlyEffectAnimationParameter GetFlyEffectParameters(string parameterName)
	{
		if (this.m_animCurveMaps.ContainsKey(parameterName.ToLower()))
		{
			return this.m_animCurveMaps[parameterName.ToLower()];
		}
		return this.m_animCurveMaps["default"];
	}
	/// <summary>
	/// Flies a sprite from posFrom to posTo using a fly preset, and returns the seconds after start
	/// at which the callback is due. A useMoving preset drives the pooled sprite's own tweeners and
	/// an optional finished stage. Any other preset instantiates its movingObj prefab and retargets
	/// the position tweens inside it.
	/// </summary>
	public float AddFlyEffect(AnimParameter paras)
	{
		FlyEffectData data = this.GetFreeFlyEffect(paras.spriteAtlast, paras.imgName, null);
		FlyEffectAnimationParameter flyEffectParameters = this.GetFlyEffectParameters(paras.effectName);
		if (flyEffectParameters == null)
		{
			return -1f;
		}
		// Zero duration or delay falls back to the preset's values.
		float flyDuration = paras.duration;
		float startDelay = paras.delay;
		if (paras.duration == 0f)
		{
			flyDuration = flyEffectParameters.flyDuration;
		}
		if (startDelay == 0f)
		{
			startDelay = flyEffectParameters.flyDely;
		}
		// For example, a preset flight of 0.6 seconds and a 0.2-second delay give a base lifeTime
		// of 0.8. A finished stage may extend it further below.
		float lifeTime = flyDuration + startDelay;
		data.displayDelyTime = startDelay;
		data.trans.localPosition = paras.posFrom;
		data.flyTweenerLifeTime = flyEffectParameters.flyDuration;
		if (flyEffectParameters.useMoving)
		{
			data.sprite.gameObject.SetActive(true);
			data.sprite.alpha = 1f;
			data.sprite.enabled = true;
			if (flyEffectParameters.flySize == Vector2.zero)
			{
				data.sprite.MakePixelPerfect();
			}
			else
			{
				data.sprite.width = (int)flyEffectParameters.flySize.x;
				data.sprite.height = (int)flyEffectParameters.flySize.y;
			}
			// Depth comes from lifeTime × 30, truncated. A lifeTime of 0.8 gives 24, so longer
			// effects get a higher depth.
			int depth = (int)(lifeTime * 30f);
			if (data.sprite.depth != depth)
			{
				data.sprite.depth = depth;
			}
			data.finishedTweenerLifeTime = 0f;
			data.sprite.spriteName = paras.imgName;
			data.posTweener.from = paras.posFrom;
			data.posTweener.to = paras.posTo;
			data.posTweener.duration = flyDuration;
			data.posTweener.animationCurve = flyEffectParameters.movingPos;
			data.posTweener.onFinished.Clear();
			// UpDown adds the preset's offset on the sprite's own tweener on top of the straight
			// path. XY splits the motion: the outer tweener moves x only and the inner one moves
			// y. For example, from (0,0) to (200,300) the outer goes to (200,0,0) and the inner to
			// (0,300,0).
			if (flyEffectParameters.withCurveFly)
			{
				data.curvePosTweener.transform.localPosition = Vector3.zero;
				data.curvePosTweener.duration = flyDuration;
				data.curvePosTweener.animationCurve = flyEffectParameters.curvePos;
				if (flyEffectParameters.curveFlyCase == CurveFlyCase.UpDown)
				{
					data.curvePosTweener.from = Vector3.zero;
					data.curvePosTweener.to = flyEffectParameters.curvePosTo;
				}
				else if (flyEffectParameters.curveFlyCase == CurveFlyCase.XY)
				{
					data.posTweener.to = new Vector3(paras.posTo.x, paras.posFrom.y, 0f);
					data.curvePosTweener.from = Vector3.zero;
					data.curvePosTweener.to = new Vector3(0f, paras.posTo.y - paras.posFrom.y, 0f);
				}
			}
			// The trail is parented under the sprite so it follows the curve. The wait after the
			// flight is the trail duration, or 1 second when that is 0; RemoveData later returns
			// the trail to the pool.
			if (flyEffectParameters.trailing != null)
			{
				GameObject gameObject = GameObjectPool.Instance.Instantiate(flyEffectParameters.trailing, GameObjectPool.CacheLevel.Cache5min);
				if (GameObjectPool.Instance.IsCacheObject(gameObject))
				{
					List<ParticleSystem> trailingParticles = new List<ParticleSystem>();
					UIToolkits.FindComponents<ParticleSystem>(gameObject.transform, trailingParticles);
					foreach (ParticleSystem particle in trailingParticles)
					{
						ParticleSystem.EmissionModule emission = particle.emission;
						emission.enabled = true;
					}
				}
				gameObject.transform.parent = data.sprite.transform;
				gameObject.transform.localScale = Vector3.one;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.name = "trailing";
				gameObject.gameObject.SetActive(true);
				if (flyEffectParameters.trailingDuration == 0f)
				{
					data.effectWaitTime = 1f;
				}
				else
				{
					data.effectWaitTime = flyEffectParameters.trailingDuration;
				}
				data.trailing = gameObject.transform;
				data.playingTrailing = true;
			}
			if (flyEffectParameters.useMovingScale)
			{
				// Duration priority: pars value, then the preset's moving-scale duration, then the
				// fly duration. From and to fall back to the preset when pars gives zero.
				if (paras.scaleDuration == 0f)
				{
					if (flyEffectParameters.movingScaleDuration == 0f)
					{
						data.scaleTweener.duration = flyEffectParameters.flyDuration;
					}
					else
					{
						data.scaleTweener.duration = flyEffectParameters.movingScaleDuration;
					}
				}
				else
				{
					data.scaleTweener.duration = paras.scaleDuration;
				}
				data.scaleTweener.animationCurve = flyEffectParameters.movingScale;
				if (paras.scaleFrom == Vector3.zero)
				{
					data.scaleTweener.from = flyEffectParameters.movingScaleFrom;
				}
				else
				{
					data.scaleTweener.from = paras.scaleFrom;
				}
				if (paras.scaleTo == Vector3.zero)
				{
					data.scaleTweener.to = flyEffectParameters.movingScaleTo;
				}
				else
				{
					data.scaleTweener.to = paras.scaleTo;
				}
				data.scaleTweener.style = flyEffectParameters.movingScaleType;
				AnimationOrTween.Direction direction = data.scaleTweener.direction;
				direction = AnimationOrTween.Direction.Forward;
				data.scaleTweener.ResetToBeginning();
				data.scaleTweener.PlayForward();
				data.scaleTweener.enabled = true;
			}
			if (flyEffectParameters.useMovingRatation)
			{
				// Same fallback chain as scale, applied to rotation.
				if (paras.roattionDuration == 0f)
				{
					if (flyEffectParameters.movingRotationDuration == 0f)
					{
						data.rotationTweener.duration = flyEffectParameters.flyDuration;
					}
					else
					{
						data.rotationTweener.duration = flyEffectParameters.movingRotationDuration;
					}
				}
				else
				{
					data.rotationTweener.duration = paras.roattionDuration;
				}
				data.rotationTweener.animationCurve = flyEffectParameters.movingRatation;
				if (paras.rotationFrom == Vector3.zero)
				{
					data.rotationTweener.from = flyEffectParameters.movingRotationFrom;
				}
				else
				{
					data.rotationTweener.from = paras.rotationFrom;
				}
				if (paras.rotationTo == Vector3.zero)
				{
					data.rotationTweener.to = flyEffectParameters.movingRotationTo;
				}
				else
				{
					data.rotationTweener.to = paras.rotationTo;
				}
				data.rotationTweener.style = flyEffectParameters.movingRotationType;
				AnimationOrTween.Direction direction2 = data.rotationTweener.direction;
				direction2 = AnimationOrTween.Direction.Forward;
				data.rotationTweener.ResetToBeginning();
				data.rotationTweener.PlayForward();
				data.rotationTweener.enabled = true;
			}
			if (flyEffectParameters.useMovingAlpha)
			{
				// Same fallback chain, applied to alpha; a pars alpha of 0 means "use the preset".
				if (paras.alphaDuration == 0f)
				{
					if (flyEffectParameters.movingAlphaDuration == 0f)
					{
						data.alphaTweener.duration = flyEffectParameters.flyDuration;
					}
					else
					{
						data.alphaTweener.duration = flyEffectParameters.movingAlphaDuration;
					}
				}
				else
				{
					data.alphaTweener.duration = paras.alphaDuration;
				}
				data.alphaTweener.animationCurve = flyEffectParameters.movingAlpha;
				if (paras.alphaFrom == 0f)
				{
					data.alphaTweener.from = flyEffectParameters.movingAlphaFrom;
				}
				else
				{
					data.alphaTweener.from = paras.alphaFrom;
				}
				if (paras.alphaTo == 0f)
				{
					data.alphaTweener.to = flyEffectParameters.movingAlphaTo;
				}
				else
				{
					data.alphaTweener.to = paras.alphaTo;
				}
				data.alphaTweener.style = flyEffectParameters.movingAlphaType;
				AnimationOrTween.Direction direction3 = data.alphaTweener.direction;
				direction3 = AnimationOrTween.Direction.Forward;
				data.alphaTweener.ResetToBeginning();
				data.alphaTweener.PlayForward();
				data.alphaTweener.enabled = true;
			}
			float finishedDuration = 0f;
			float finishedDelay = 0f;
			// A finished stage extends lifeTime by the largest finished delay plus the largest
			// finished duration, taken separately. For example, a delay of 0.1 and durations of
			// 0.3 and 0.2 add 0.4.
			if (flyEffectParameters.useFinishedScale || flyEffectParameters.useFinishedAlpha || flyEffectParameters.useFinishedRotation || flyEffectParameters.arrivedEffect != null)
			{
				finishedDuration = Math.Max(flyEffectParameters.finishedAlphaDuration, flyEffectParameters.finishedScaleDuration);
				finishedDuration = Math.Max(finishedDuration, flyEffectParameters.finishedRotationDuration);
				finishedDuration = Math.Max(finishedDuration, flyEffectParameters.finishedRotationDuration);
				finishedDelay = Math.Max(flyEffectParameters.finishedAlphaDely, flyEffectParameters.finishedScaleDely);
				finishedDelay = Math.Max(finishedDelay, flyEffectParameters.finishedRotationDely);
				lifeTime += finishedDelay + finishedDuration;
				if (flyEffectParameters.arrivedEffect != null)
				{
					// The wait after the flight covers at least the arrival effect's duration.
					data.effectWaitTime = Math.Max(flyEffectParameters.arrivedDuration, data.effectWaitTime);
				}
				data.finishedTweenerLifeTime = finishedDuration;
				// EventDelegate.Set replaces any earlier handlers. When the position tween ends,
				// the handler switches the three tweeners to Once, spawns the arrival effect under
				// the sprite, and restarts the tweeners with their finished curves.
				EventDelegate.Set(data.posTweener.onFinished, delegate {
					data.rotationTweener.style = UITweener.Style.Once;
					data.scaleTweener.style = UITweener.Style.Once;
					data.alphaTweener.style = UITweener.Style.Once;
					if (flyEffectParameters.arrivedEffect != null)
					{
						GameObject arrivedObj = GameObjectPool.Instance.Instantiate(flyEffectParameters.arrivedEffect, GameObjectPool.CacheLevel.Cache5min);
						if (GameObjectPool.Instance.IsCacheObject(arrivedObj))
						{
							List<ParticleSystem> arrivedParticles = new List<ParticleSystem>();
							UIToolkits.FindComponents<ParticleSystem>(arrivedObj.transform, arrivedParticles);
							foreach (ParticleSystem particle in arrivedParticles)
							{
								ParticleSystem.EmissionModule emission = particle.emission;
								emission.enabled = true;
							}
						}
						arrivedObj.transform.parent = data.sprite.transform;
						arrivedObj.transform.localScale = Vector3.one;
						arrivedObj.transform.localPosition = Vector3.zero;
						arrivedObj.name = "arrived";
						arrivedObj.gameObject.SetActive(true);
						data.arrivedEffect = arrivedObj.transform;
					}
					if (flyEffectParameters.useFinishedRotation)
					{
						data.rotationTweener.animationCurve = flyEffectParameters.finishedRotation;
						data.rotationTweener.from = flyEffectParameters.finishedRotationFrom;
						data.rotationTweener.to = flyEffectParameters.finishedRotationTo;
						data.rotationTweener.duration = flyEffectParameters.finishedRotationDuration;
						data.rotationTweener.delay = flyEffectParameters.finishedRotationDely;
						AnimationOrTween.Direction direction4 = data.rotationTweener.direction;
						direction4 = AnimationOrTween.Direction.Forward;
						data.rotationTweener.ResetToBeginning();
						data.rotationTweener.PlayForward();
						data.rotationTweener.enabled = true;
					}
					if (flyEffectParameters.useFinishedScale)
					{
						data.scaleTweener.animationCurve = flyEffectParameters.finishedScale;
						data.scaleTweener.from = flyEffectParameters.finishedScaleFrom;
						data.scaleTweener.to = flyEffectParameters.finishedScaleTo;
						data.scaleTweener.duration = flyEffectParameters.finishedScaleDuration;
						data.scaleTweener.delay = flyEffectParameters.finishedScaleDely;
						AnimationOrTween.Direction direction5 = data.scaleTweener.direction;
						direction5 = AnimationOrTween.Direction.Forward;
						data.scaleTweener.ResetToBeginning();
						data.scaleTweener.PlayForward();
						data.scaleTweener.enabled = true;
					}
					if (flyEffectParameters.useFinishedAlpha)
					{
						data.alphaTweener.animationCurve = flyEffectParameters.finishedAlpha;
						data.alphaTweener.from = flyEffectParameters.finishedAlphaFrom;
						data.alphaTweener.to = flyEffectParameters.finishedAlphaTo;
						data.alphaTweener.duration = flyEffectParameters.finishedAlphaDuration;
						data.alphaTweener.delay = flyEffectParameters.finishedAlphaDely;
						AnimationOrTween.Direction direction6 = data.alphaTweener.direction;
						direction6 = AnimationOrTween.Direction.Forward;
						data.alphaTweener.ResetToBeginning();
						data.alphaTweener.PlayForward();
						data.alphaTweener.enabled = true;
					}
				});
			}
			// The position tween starts only after its onFinished handler is in place.
			AnimationOrTween.Direction direction7 = data.posTweener.direction;
			direction7 = AnimationOrTween.Direction.Forward;
			data.posTweener.ResetToBeginning();
			data.posTweener.PlayForward();
			data.posTweener.enabled = true;
			if (flyEffectParameters.withCurveFly)
			{
				AnimationOrTween.Direction direction8 = data.curvePosTweener.direction;
				direction8 = AnimationOrTween.Direction.Forward;
				data.curvePosTweener.ResetToBeginning();
				data.curvePosTweener.PlayForward();
				data.curvePosTweener.enabled = true;
			}
			// The shadow copies the scale tweener's settings as they are at this moment, so it
			// grows and shrinks in step with the sprite during the flight.
			if (!string.IsNullOrEmpty(flyEffectParameters.shadowImg))
			{
				data.shadow.gameObject.SetActive(true);
				data.shadow.enabled = true;
				data.shadow.spriteName = flyEffectParameters.shadowImg;
				if (flyEffectParameters.shadowSize != Vector2.zero)
				{
					data.shadow.width = (int)flyEffectParameters.shadowSize.x;
					data.shadow.height = (int)flyEffectParameters.shadowSize.y;
				}
				else
				{
					data.shadow.width = data.sprite.width;
					data.shadow.height = data.sprite.height;
				}
				data.shadow.transform.localPosition = Vector3.zero;
				data.shadow.transform.localPosition = flyEffectParameters.shadowOffSet;
				data.shadowScaleTweener.from = data.scaleTweener.from;
				data.shadowScaleTweener.to = data.scaleTweener.to;
				data.shadowScaleTweener.animationCurve = data.scaleTweener.animationCurve;
				data.shadowScaleTweener.duration = data.scaleTweener.duration;
				AnimationOrTween.Direction direction9 = data.shadowScaleTweener.direction;
				direction9 = AnimationOrTween.Direction.Forward;
				data.shadowScaleTweener.ResetToBeginning();
				data.shadowScaleTweener.PlayForward();
			}
		}
		else
		{
			// A preset without useMoving must have useMovingObj set and a movingObj prefab, or
			// this throws. The prefab must have a sprite child named MoveItem and a TweenPosition
			// on its first child.
			if (!flyEffectParameters.useMovingObj)
			{
				throw new Exception(flyEffectParameters.curveName + "没有勾选任何位移动画!");
			}
			if (!(flyEffectParameters.movingObj != null))
			{
				throw new Exception(flyEffectParameters.curveName + "没有挂载任何位移动画资源!");
			}
			data.trans.localPosition = Vector3.zero;
			data.sprite.gameObject.SetActive(false);
			GameObject movingObj = UIToolkits.Instantiate(flyEffectParameters.movingObj);
			movingObj.transform.parent = data.trans;
			movingObj.transform.localScale = Vector3.one;
			movingObj.transform.localPosition = Vector3.zero;
			movingObj.name = "movingObj";
			movingObj.gameObject.SetActive(true);
			ReplayTweener replayTweener = movingObj.GetComponent<ReplayTweener>();
			if (replayTweener == null)
			{
				replayTweener = movingObj.AddComponent<ReplayTweener>();
			}
			replayTweener.enabled = true;
			TweenPosition tweenPosition = null;
			UISprite moveItem = UIToolkits.FindComponent<UISprite>(movingObj.transform, "MoveItem");
			if (moveItem == null)
			{
				throw new Exception(flyEffectParameters.movingObj.name + "找不到 MoveItem!");
			}
			tweenPosition = movingObj.transform.GetChild(0).GetComponent<TweenPosition>();
			if (tweenPosition == null)
			{
				throw new Exception(flyEffectParameters.movingObj.name + " 请保证 transform.GetChild(0) 可以获取到位移物件!");
			}
			tweenPosition.transform.localPosition = paras.posFrom;
			tweenPosition.from = paras.posFrom;
			// The first child's name decides which axes it moves. A child named Move-X or Move-Y
			// drives one axis and looks for a sibling tweener under itself for the other.
			if (tweenPosition.name == "Move-XY")
			{
				tweenPosition.to = paras.posTo;
			}
			else if (tweenPosition.name == "Move-X")
			{
				tweenPosition.to = new Vector3(paras.posTo.x, 0f, 0f);
				TweenPosition moveY = UI_Extensions.FindChild<TweenPosition>(tweenPosition.transform, "Move-Y");
				if (moveY != null)
				{
					moveY.from = Vector3.zero;
					moveY.to = new Vector3(0f, paras.posTo.y, 0f);
				}
			}
			else if (tweenPosition.name == "Move-Y")
			{
				tweenPosition.to = new Vector3(0f, paras.posTo.y, 0f);
				TweenPosition moveX = UI_Extensions.FindChild<TweenPosition>(tweenPosition.transform, "Move-X");
				if (moveX != null)
				{
					moveX.from = Vector3.zero;
					moveX.to = new Vector3(paras.posTo.x, 0f, 0f);
				}
			}
			// An optional Target child is moved to the destination point.
			Transform target = UIToolkits.FindComponent<Transform>(movingObj.transform, "Target");
			if (target != null)
			{
				target.localPosition = paras.posTo;
			}
			moveItem.spriteName = paras.imgName;
			moveItem.enabled = true;
		}
		// Common to both modes: sprite kind, callback and the preset's audio timing.
		data.effectSprite = paras.spriteAtlast;
		data.action = paras.callback;
		data.audioTime = flyEffectParameters.audioTime;
		data.audioName = flyEffectParameters.audioName;
		// UI-overlay kinds use system time and the rest use game time, matching the clock Update
		// picks for TweenerFly.
		if (paras.spriteAtlast == EffectSprite.UISingleSpriteOnUI || paras.spriteAtlast == EffectSprite.UIBoardSpriteOnUI)
		{
			data.startTime = Timer.GetSysTimeSinceStartUp();
		}
		else
		{
			data.startTime = Timer.GetGameTimeSinceStartUp();
		}
		data.effectCase = EffectCase.TweenerFly;
		data.lifeTime = lifeTime;
		// A preset callback time is shifted by the display delay. Otherwise the callback is due at
		// the end of lifeTime, which includes any finished stage.
		if (flyEffectParameters.callbackTime > 0f)
		{
			data.callbackTime = flyEffectParameters.callbackTime + data.displayDelyTime;
		}
		else
		{
			data.callbackTime = lifeTime;
		}
		data.attractor = null;
		this.m_effectList.Add(data);
		// The effect stays hidden until Update's display step when there is a start delay.
		data.trans.gameObject.SetActive(data.displayDelyTime == 0f);
		return data.callbackTime;
	}

	/// <summary>
	/// Runs position, scale and alpha tweens directly with one shared duration and delay. lifeTime
	/// equals duration measured from startTime, and displayDelyTime stays 0, so the sprite is shown
	/// immediately.
	/// </summary>
	public void AddFlyEffectWithScale(EffectSprite flyCase, string name, Vector2 posFrom, Vector2 posTo, Vector2 scaleFrom, Vector2 scaleTo, float fromAlhpa, float toAlpha, float duration, float startDelay = 0f, Action callback = null)
	{
		FlyEffectData freeFlyEffect = this.GetFreeFlyEffect(flyCase, name, null);
		freeFlyEffect.sprite.gameObject.SetActive(true);
		freeFlyEffect.sprite.MakePixelPerfect();
		freeFlyEffect.posTweener.from = posFrom;
		freeFlyEffect.posTweener.to = posTo;
		freeFlyEffect.posTweener.duration = duration;
		freeFlyEffect.posTweener.delay = startDelay;
		freeFlyEffect.posTweener.ResetToBeginning();
		freeFlyEffect.posTweener.PlayForward();
		freeFlyEffect.scaleTweener.from = scaleFrom;
		freeFlyEffect.scaleTweener.to = scaleTo;
		freeFlyEffect.scaleTweener.duration = duration;
		freeFlyEffect.scaleTweener.ResetToBeginning();
		freeFlyEffect.scaleTweener.delay = startDelay;
		freeFlyEffect.scaleTweener.PlayForward();
		freeFlyEffect.alphaTweener.duration = duration;
		freeFlyEffect.alphaTweener.from = fromAlhpa;
		freeFlyEffect.alphaTweener.to = toAlpha;
		freeFlyEffect.alphaTweener.delay = startDelay;
		freeFlyEffect.alphaTweener.ResetToBeginning();
		freeFlyEffect.alphaTweener.PlayForward();
		freeFlyEffect.effectSprite = flyCase;
		freeFlyEffect.action = callback;
		freeFlyEffect.duration = duration;
		if (flyCase == EffectSprite.UISingleSpriteOnUI || flyCase == EffectSprite.UIBoardSpriteOnUI)
		{
			freeFlyEffect.startTime = Timer.GetSysTimeSinceStartUp();
		}
		else
		{
			freeFlyEffect.startTime = Timer.GetGameTimeSinceStartUp();
		}
		freeFlyEffect.effectCase = EffectCase.TweenerFly;
		freeFlyEffect.lifeTime = duration;
		freeFlyEffect.attractor = null;
		this.m_effectList.Add(freeFlyEffect);
	}
	/// <summary>
	/// Moves a particle in a straight line on game time. With no delay it plays at once; otherwise
	/// Update switches it on after startTime. A lifeTime of 0 means duration. Audio plays
	/// immediately whatever the delay, and removal waits an extra 0.3 seconds.
	/// </summary>
	public void AddFlyPartile(string name, Vector3 from, Vector3 to, float duration, Transform parant, float startDelay = 0f, float lifeTime = 0f, string audio = "")
	{
		FlyEffectData freeFlyEffect = this.GetFreeFlyEffect(EffectSprite.Particle, name, parant);
		if (startDelay == 0f)
		{
			freeFlyEffect.particle.gameObject.SetActive(true);
			freeFlyEffect.particle.Play();
		}
		if (lifeTime == 0f)
		{
			lifeTime = duration;
		}
		if (!string.IsNullOrEmpty(audio))
		{
			AudioController.Play(audio);
		}
		freeFlyEffect.duration = duration;
		freeFlyEffect.startTime = Timer.GetGameTimeSinceStartUp() + startDelay;
		freeFlyEffect.start = from;
		freeFlyEffect.end = to;
		freeFlyEffect.lifeTime = lifeTime;
		freeFlyEffect.effectWaitTime = 0.3f;
		freeFlyEffect.effectCase = EffectCase.Straight;
		this.m_effectList.Add(freeFlyEffect);
	}
	/// <summary>
	/// Returns the direction from to toward from in degrees, plus 90. For example, from (0,1) to
	/// (0,0) gives 90 + 90 = 180, from (1,0) gives 0 + 90 = 90, and from (-1,0) hits the dy = 0, dx
	/// &lt; 0 case and gives 180 + 90 = 270.
	/// </summary>
	public float angle_360(Vector3 from, Vector3 to)
	{
		float dx = from.x - to.x;
		float dy = from.y - to.y;
		float distance = Mathf.Sqrt(Mathf.Pow(dx, 2f) + Mathf.Pow(dy, 2f));
		float cos = dx / distance;
		float radians = Mathf.Acos(cos);
		// 180 / (π / r) equals r × 180 / π. When r is 0 the inner division is infinite and the
		// result is 0. Identical points give NaN, which is turned into 0 below.
		float degrees = 180f / (Mathf.PI / radians);
		if (float.IsNaN(degrees))
		{
			degrees = 0f;
		}
		// Acos only yields 0 to 180 degrees, so a negative dy flips the sign to reach the lower
		// half.
		if (dy < 0f)
		{
			degrees = -degrees;
		}
		else if (dy == 0f && dx < 0f)
		{
			degrees = 180f;
		}
		return degrees + 90f;
	}
}
