/*
 * Customizes the base map controller: it picks star sprites for stage points, with a separate set
 * for hard stages, shows or hides blocker markers by state, and plays an egg particle effect at a
 * newly opened stage. OnChangeMapArea creates the particle hidden under the current 3D map.
 * ShowStageEffect moves it to a stage and raises a flag. The next OnUpdate shows it and schedules
 * it to hide after 3 seconds. The constructor registers the object as the shared
 * MapController.Instance.
 */
using UnityEngine;
using System.Linq;

public class CookyMapController : MapController
{
	GameObject m_stageBrokeEffect;
	GameObject m_eggParticle;
	bool m_isShowStageOpenEffect;

	public CookyMapController () : base ()
	{
		// Each construction overwrites the shared static, so code reading MapController.Instance
		// reaches the most recently built controller.
		MapController.Instance = this;
		HeadYOffset = 6f;
		HeadZOffset = 4f;
		HeadXOffset = 0f;
	}

	public override void RefreshStageSprites (int stageNum, Transform stageTrans)
	{
		base.RefreshStageSprites (stageNum, stageTrans);
		MeshAtlas point = UIToolkits.FindComponent<MeshAtlas> (stageTrans, "Point");
		// Stage numbers are 1-based while StageStars is 0-based, so stage 1 reads index 0. With 2
		// stars the sprite becomes "MapPointStar2", or "MapPointStar2_hard" when any HardStages
		// entry has this StageNum.
		int star = LocalUser.Current.StageStars [stageNum - 1];
		if (CapsConfig.HardStages.Count (p => p.StageNum == stageNum) > 0) {
			point.spriteName = "MapPointStar" + star + "_hard";

		} else {
			point.spriteName = "MapPointStar" + star;
		}
	}

	protected override void PlayStageDisplayEffect (int stage)
	{
		base.PlayStageDisplayEffect (stage);
		// The sound, stage refresh and help display run through the Timer 0.5 seconds after the
		// base effect starts, not immediately.
		Timer.AddDelayFunc (0.5f, () => {
			AudioController.Play ("BoardOut");
			RefreshStage (stage);
			SetStageHelp (true);

		});
	}

	public override void OnChangeMapArea (int index)
	{
		base.OnChangeMapArea (index);
		var load = Resources.Load ("Effects/EggEffect");
		// A new instance is created on every area change and the field keeps only the latest. It
		// sits at the map's origin, hidden until ShowStageEffect and OnUpdate turn it on.
		m_eggParticle = GameObject.Instantiate (load)as GameObject;
		m_eggParticle.transform.parent = m_map3DObj.transform;
		m_eggParticle.transform.localScale = Vector3.one;
		m_eggParticle.transform.localPosition = Vector3.zero;
		m_eggParticle.SetActive (false);
	}

	public override void OpenBlock ()
	{
		base.OpenBlock ();
		BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow (true, false);
		var window = UIWindowManager.Singleton.CreateWindow<UIWindow> ("UIFlash", UIWindowManager.Anchor.Center, false, true);
		window.ShowWindow ();
	}



	protected override void RefreshCurrentBlocker (Transform blocktrans, int blockStage, BlockerState state)
	{
		base.RefreshCurrentBlocker (blocktrans, blockStage, state);
		Transform passedSilderTns = null;
		Transform availableBlockerTrans = null;
		availableBlockerTrans = UIToolkits.FindComponent<Transform> (blocktrans, "Point");
		// FindIndex gives -1 when no blocker of the current map has this stage, which yields 0
		// here. Otherwise the first blocker, at index 0, maps to "Blocker1Passed".
		int silderIndex = CapsConfig.MapBlockers [m_curMapIndex].FindIndex (p => p.Stage == blockStage) + 1;
		passedSilderTns = UIToolkits.FindComponent<Transform> (m_curMapAreaObj.transform, "Blocker" + silderIndex + "Passed");

		switch (state) {
		case BlockerState.UnReached:
			availableBlockerTrans.gameObject.SetActive (false);
			passedSilderTns.gameObject.SetActive (false); 
			break;
		case BlockerState.Passed:
			availableBlockerTrans.gameObject.SetActive (false);
			passedSilderTns.gameObject.SetActive (true);  
			// Only the Passed state also hides the whole blocker object, leaving just the passed
			// marker visible.
			blocktrans.gameObject.SetActive (false);
			break;
		case BlockerState.Available:
			passedSilderTns.gameObject.SetActive (false);
			availableBlockerTrans.gameObject.SetActive (true);  
			break;
		}

	}

	public override void ShowStageEffect (int num)
	{
		m_isShowStageOpenEffect = true;
		// If the particle has not been created yet, only the flag is set, and OnUpdate then logs
		// an error instead of showing anything.
		int miniNum = GetIndexFromStageNum (num);
		if (m_eggParticle != null) {
			m_eggParticle.transform.position = m_mapStages [miniNum].position;
		}
	}

	protected override void OnUpdate ()
	{
		// The flag is consumed once: show, schedule a hide 3 seconds later, then clear it. The
		// delayed lambda reads the field when it runs, so after an area change it hides the newer
		// instance.
		if (m_isShowStageOpenEffect) {
			if (m_eggParticle != null) {
				m_eggParticle.gameObject.SetActive (true);
				Timer.AddDelayFunc (3f, () => {
					m_eggParticle.gameObject.SetActive (false);
				});
			} else {
				Debug.LogError ("EggParticle is Null");
			}
			m_isShowStageOpenEffect = false;
		}
	}

}
