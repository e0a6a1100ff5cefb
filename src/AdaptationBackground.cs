/*
 * Scales this object uniformly once at startup so its background fills the screen. The reference
 * size comes from a UISprite, else a UITexture, else the 640x1136 defaults. In wide mode, or when
 * the art is taller than 1140, it fits the screen width; otherwise it fits the screen height.
 */
using UnityEngine;

public class AdaptationBackground : MonoBehaviour
{
    private int width = 640;
    private int height = 1136;
    private void Start()
    {
        UISprite sprite = GetComponent<UISprite>();
        if(sprite != null)
        {
            width = sprite.width;
            height = sprite.height;
        }
        else
        {
            UITexture texture = GetComponent<UITexture>();
            if(texture != null)
            {
                width = texture.width;
                height = texture.height;
            }
        }
        if (BaseApplication.BaseSingleton.IsWideMode)
        {
            float scale = BaseApplication.BaseSingleton.Width * 1.0f / width;
            transform.localScale = Vector3.one * scale;
        }
        else
        {
            if (height > 1140)
            {
                float scale = BaseApplication.BaseSingleton.Width * 1.0f / width;
                transform.localScale = Vector3.one * scale;
            }
            else
            {
                // Example: a 640x1136 sprite on a screen whose Height is 1334 gets scale 1334 /
                // 1136 ≈ 1.174 on all three axes, so the width grows to about 751.
                float scale = BaseApplication.BaseSingleton.Height * 1.0f / height;
                transform.localScale = Vector3.one * scale;
            }
            
        }
    }

   
}
