/*
 * After the base notification handling, the popped item is given to the UINoticeAlert window, and
 * that window is then registered with MapPopManager for display on the map, passing 5.
 */
using UnityEngine;

public class CookyNotification : NotificationManager
{
	protected override void DoPopNotification (NotificationManager.NotificationItem item)
	{
		base.DoPopNotification (item);
		UIWindowManager.Singleton.GetUIWindow<UINoticeAlert> ().SetPushItem (item);
		MapPopManager.SetPopWindowInMap (UIWindowManager.Singleton.GetUIWindow<UINoticeAlert> (), 5);
	}
}
