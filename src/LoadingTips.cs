/*
 * At Start, activates the label's GameObject and sets its text to a fixed literal string. Without
 * a UILabel it does nothing.
 */
using UnityEngine;

public class LoadingTips : MonoBehaviour {
    public LoadingTips()
    { }
    
    void Start()
    {
        UILabel label = GetComponent<UILabel>();
        if(label != null)
        {
            label.gameObject.SetActive(true);
            label.text = "Loading...";
        }
    }
}
