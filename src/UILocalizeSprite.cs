/*
 * Swaps the sprite's atlas and sprite name on enable to follow
 * GameEnviroment.Instance.CurLanguage, using the English pair or the Simplified Chinese pair. A
 * null atlas or an empty name keeps the current value, and any other language leaves the sprite
 * untouched. The Apply context menu entry reruns the swap from the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(UISprite))]
public class UILocalizeSprite : MonoBehaviour
{
    public UIAtlas english;
    public UIAtlas chinese;

    public string englishName;
    public string chineseName;

    private UISprite sprite;

    private void OnEnable()
    {
        if(sprite == null)
        {
            sprite = GetComponent<UISprite>();
        }
        RefreshSprite();
    }

    [ContextMenu("Apply")]
    void RefreshSprite()
    {
        if (GameEnviroment.Instance.CurLanguage == Language.English)
        {
            if(english != null)
            {
                sprite.atlas = english;
            }

            if (!string.IsNullOrEmpty(englishName))
            {
                sprite.spriteName = englishName;
            }
        }
        else if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
        {
            if(chinese != null)
            {
                sprite.atlas = chinese;
            }
            if (!string.IsNullOrEmpty(chineseName))
            {
                sprite.spriteName = chineseName;
            }
        }
    }
}
