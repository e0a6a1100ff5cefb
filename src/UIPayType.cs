using UnityEngine;

public class UIPayType : UIWindow {

	// Use this for initialization
	public override void OnCreate () {
        base.OnCreate();
	}

}
