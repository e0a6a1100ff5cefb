using UnityEngine;

public class HideByEnglish : MonoBehaviour {

	// Update is called once per frame
	void Update () {
		
		if (GameEnviroment.Instance.CurLanguage == Language.English)
		{
			gameObject.SetActive(false);
		}
	}
}
