// Stand-in for the Camera Filter Pack image effects used on the game camera: each holds its settings; nothing is rendered.
using UnityEngine;

public class CameraFilterPack_Blur_Radial_Fast : MonoBehaviour
{
    public float Intensity = 0.125f;
    public float MovX = 0.5f;
    public float MovY = 0.5f;
}

public class CameraFilterPack_Distortion_ShockWave : MonoBehaviour
{
    public float TimeX = 1f;
    public float PosX = 0.5f;
    public float PosY = 0.5f;
}

public class CameraFilterPack_FX_EarthQuake : MonoBehaviour
{
    public float Speed = 15f;
    public float X = 0.008f;
    public float Y = 0.008f;
}

public class CameraFilterPack_TV_WideScreenHorizontal : MonoBehaviour
{
    public float Size = 0.55f;
}
