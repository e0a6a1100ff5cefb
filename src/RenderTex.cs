/*
 * Captures one camera frame into a temporary render texture and hands it to a callback. Start
 * picks the atlas shader according to render texture support and, when supported, hides the
 * capture rig. Clip shows the rig, waits a frame and points the camera at a fresh texture.
 * OnPostRender then detaches the texture, calls back and hides the rig again.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class RenderTex : MonoBehaviour
{
    public RenderTexture Screen;
    public UIAtlas atlas;
    Camera m_camera;
    Action m_cb;
    bool m_isClip;

    protected void Start()
    {
        // Without render texture support m_camera stays unset, so Clip relies on IsSuppoort having
        // been true.
        if (!IsSuppoort())
        {
            atlas.replacement.spriteMaterial.shader = Shader.Find("LandeTro/GameZoneCommon");
        }
        else
        {
            atlas.replacement.spriteMaterial.shader = Shader.Find("LandeTro/GameZoneClip");
            m_camera = transform.GetComponent<Camera>();

            transform.parent.gameObject.SetActive(false);
        }
    }

    public static bool IsSuppoort()
    {
        return SystemInfo.supportsRenderTextures;
    }

    public void Clip(Action cb)
    {
        transform.parent.gameObject.SetActive(true);
        StartCoroutine(_Clip(cb));
    }

    IEnumerator _Clip(Action cb)
    {
        yield return 0;

        if (Screen != null)
        {
            // Frees the previous capture so repeated clips don't pile up temporary textures;
            // Screen keeps the newest frame for the callback.
            RenderTexture.ReleaseTemporary(Screen);
        }
        Screen = RenderTexture.GetTemporary(
            BaseApplication.BaseSingleton.Width, BaseApplication.BaseSingleton.Height, 0, RenderTextureFormat.ARGB32);

        m_isClip = true;
        m_cb = cb;
        m_camera.targetTexture = Screen;
    }

    public void Update()
    {
    }

    void OnDestroy()
    {
        if (Screen != null)
        {
            RenderTexture.ReleaseTemporary(Screen);
            Screen = null;
        }
    }

    public void OnPostRender()
    {
        if (m_isClip)
        {            
            m_isClip = false;
            m_camera.targetTexture = null;
            m_cb();

            transform.parent.gameObject.SetActive(false);
        }
    }

    void ScreenShot()
    {
        var tex = new Texture2D(BaseApplication.BaseSingleton.Width, BaseApplication.BaseSingleton.Height);
        RenderTexture.active = Screen;
        tex.ReadPixels(new Rect(0, 0, BaseApplication.BaseSingleton.Width, BaseApplication.BaseSingleton.Height), 0, 0);
        tex.Apply();

        RenderTexture.active = null;
        byte[] bytes = tex.EncodeToPNG();
        string path = Application.dataPath + "/Screenshot.png";
        File.WriteAllBytes(path, bytes);
        Destroy(tex);
    }
}
