// Stand-in for the MeshAtlas package's MeshAtlas (a 3-D sprite from an atlas): holds its sprite name, colour and scale; draws nothing.
using UnityEngine;

public class MeshAtlas : MonoBehaviour
{
    public string spriteName;
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;
}
