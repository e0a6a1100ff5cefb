using UnityEngine;

/// <summary>
/// Pairs an image-effect component with its timing. startTime above 0.1 means running and 0 means
/// finished. endStateStartTime stamps the closing phase and is used only by the widescreen-bar
/// effect.
/// </summary>
internal class CustomCameraEffect
{
    public MonoBehaviour effect;
    public float startTime;
    public float endStateStartTime;
}
