/*
 * Shows a countdown of seconds as h:mm:ss (or mm:ss under an hour) in the UILabel on its object.
 */
using UnityEngine;

public class TimeNumber : MonoBehaviour
{
    public void SetSecond(int seconds)
    {
        UILabel label = GetComponent<UILabel>();
        if (label != null)
        {
            label.text = Format(seconds);
        }
    }

    public static string Format(int seconds)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }
        int hours = seconds / 3600;
        int minutes = seconds % 3600 / 60;
        int secs = seconds % 60;
        return hours > 0 ? string.Format("{0}:{1:D2}:{2:D2}", hours, minutes, secs) : string.Format("{0:D2}:{1:D2}", minutes, secs);
    }
}
