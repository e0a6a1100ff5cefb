/*
 * Popup announcing a newly unlocked pet. Each OnShow call unlocks the next normal pet through
 * PetManager and fills the labels and the image from that pet. Both buttons close the popup.
 * OnCloseWindow then raises the unlock-pet mission and refreshes achievements. If the unlocked pet
 * is the goat and a challenge is open, it also opens the challenge list. OnCloseWindow reads
 * m_pet, so it relies on OnShow having run first.
 */
using UnityEngine;

public class UIUnlockPet : UIWindow
{
	private UILabel m_msgLabel;
	private UILabel m_petType;
	private UILabel m_petType1;
	private UILabel m_petTypeDesc;
	private UISprite m_unlockItemImg;
	private PetObj m_pet;
	private TweenScale m_lockScale;

	public UIUnlockPet() : base()
	{
	}

	public override void OnCreate()
	{
		base.OnCreate();
		m_msgLabel = GetChildComponent<UILabel>("MessageLabel");
		m_unlockItemImg = GetChildComponent<UISprite>("UnlockitemImg");
		m_petType = GetChildComponent<UILabel>("PetType");
		m_lockScale = GetChildComponent<TweenScale>("LockedTip");
		m_petType1 = GetChildComponent<UILabel>("LockName");
		m_petTypeDesc = GetChildComponent<UILabel>("LockDes");
		AddChildComponentMouseClick("OKBtn", delegate
		{
			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
		});
		AddChildComponentMouseClick("CancelBtn", delegate
		{
			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
		});
	}

	public override void OnShow()
	{
		base.OnShow();
		// Unlocking happens on show, so every show of this window calls UnlockNormalPet again.
		m_pet = PetManager.Singleton.UnlockNormalPet();
		//刷新宠物挑战赛关卡数据
		if (m_pet.petData.id == PetEnum.Pet_Goat)
		{
			ChallengeManager.RefreshChallengeChance();
		}
		string skilDes;
		string skillName;
		PetManager.Singleton.GetPetSkillDescription(m_pet.petData.id, out skilDes, out skillName);
		// For the goat while no challenge is open, the message gives the configured opening stage
		// instead of the skill description.
		if (m_pet.petData.id == PetEnum.Pet_Goat && ChallengeManager.HasOpenChallenge == 0)
		{
			m_msgLabel.text = string.Format("挑战赛入场券（ {0} 关开启）", CapsConfig.Instance.OpenChallengeStageNum);
		}
		else
		{
			m_msgLabel.text = skilDes;
		}
		GetChildComponent<UILabel>("FontTxt").text = "确定";
		// The sprite name appends the numeric pet id, so an id of 3 gives "BlockBig3".
		m_unlockItemImg.spriteName = "BlockBig" + (int)m_pet.petData.id;
		// The scale is set on every show because the same sprite object is reused for each pet.
		switch (m_pet.petData.id)
		{
			case PetEnum.Pet_Bear:
				m_unlockItemImg.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
				break;
			case PetEnum.Pet_Pirate:
				m_unlockItemImg.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
				break;
			default:
				m_unlockItemImg.transform.localScale = new Vector3(1f, 1f, 1f);
				break;
		}

		// The level text is built only from constants, so it is identical for every pet.
		GetChildComponent<UILabel>("PetLevel").text = string.Format("Lv {0} {1}", 1, "小橘");
	}

	public override void OnCloseWindow()
	{
		base.OnCloseWindow();
		MissionManager.Instance.InvokeMission(MissionManager.MissionCase.UnlockPet);
		ArchivementManager.Instance.RefreshArchivement();
		if (m_pet.petData.id == PetEnum.Pet_Goat && ChallengeManager.HasOpenChallenge == 1)
		{
			LoginState.Instance.PopChallengeListUI();
		}
	}
}
