using UnityEngine;

public class HideByChinese : MonoBehaviour {

	// Update is called once per frame
	void Update () {
		if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
		{
			gameObject.SetActive(false);
		}
	}
}
