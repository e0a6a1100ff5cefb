/*
 * Shows a countdown of seconds (as TimeNumber formats it) with the child MeshAtlas sprites of its
 * object, one character per child from the left: digit d shows SurName + d and the colon shows
 * SurName + "Colon"; unused children are hidden.
 */
using UnityEngine;

public class TimeNumber3D : MonoBehaviour
{
    public string SurName;

    public float NumberXInterval = 0.7f;

    public void SetSecond(int seconds)
    {
        string text = TimeNumber.Format(seconds);
        for (int i = 0; i < transform.childCount; i++)
        {
            MeshAtlas sprite = transform.GetChild(i).GetComponent<MeshAtlas>();
            if (sprite == null)
            {
                continue;
            }
            bool used = i < text.Length;
            sprite.gameObject.SetActive(used);
            if (used)
            {
                sprite.spriteName = SurName + (text[i] == ':' ? "Colon" : text[i].ToString());
                sprite.LocalPositionX(i * NumberXInterval);
            }
        }
    }
}
