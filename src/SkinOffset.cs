/*
 * Keeps a per-skin local position: in the editor outside play mode the first enable copies the
 * current position into all three slots, and otherwise each enable moves the object to the slot
 * whose name matches the current skin, with z set to 0.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SkinOffset : MonoBehaviour
{
	private bool bInited;
	public string[] SkinsName = new string[3];
	public float[] xOffSet = new float[3];
	public float[] yOffSet = new float[3];

	/// <summary>
	/// Unity calls OnEnable before Start, so the first enable still sees the serialized names.
	/// </summary>
	void Start()
	{
		SkinsName[0] = "CookieCrush";
		SkinsName[1] = "CandyWorld";
		SkinsName[2] = "CookieBlast";
		SkinsName[2] = "FishCrush";
		
	}


	void OnEnable()
	{
		if (!bInited && !Application.isPlaying)
		{
			for (int i = 0; i < 3; i++)
			{
				xOffSet[i] = transform.localPosition.x;
				yOffSet[i] = transform.localPosition.y;
			}

			bInited = true;
		}
		else
		{
			for (int i = 0; i < 3; i++)
			{
				if (SkinsName[i] == GameEnviroment.Instance.CurSkin.ToString())
				{
					transform.localPosition = new Vector3(xOffSet[i], yOffSet[i], 0);
				}

			}
		}
	}

	void Update()
	{

	}
}
