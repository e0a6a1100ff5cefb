using UnityEngine;


internal class CustomCameraEffect
{
    public MonoBehaviour effect;
    public float startTime;
    public float endStateStartTime;
}
