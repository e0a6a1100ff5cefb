/*
 * Captures the whole screen as JPEG bytes and hands them to a callback. Screenshot is a coroutine
 * that waits for the end of the frame, so rendering is finished before ReadPixels copies the
 * screen. It then frees the temporary texture.
 */
using System;
using UnityEngine;
using System.Collections;

public class GameScreenshot : MonoBehaviour
{
    
    public static GameScreenshot Instance;

    /// <summary>
    /// Instance is set in the constructor, so it refers to the most recently constructed component.
    /// </summary>
    public GameScreenshot()
    {
        Instance = this;
    }
    public IEnumerator Screenshot(Action<byte[]> callback)
    {
        Rect rect = new Rect(0, 0, Screen.width, Screen.height);
        Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        yield return new WaitForEndOfFrame();
        screenShot.ReadPixels(rect, 0, 0);//读取屏幕像素信息并存储为纹理数据，
        screenShot.Apply();
        byte[] bytes = screenShot.EncodeToJPG();
        Destroy(screenShot);
        callback(bytes);
    }
}
