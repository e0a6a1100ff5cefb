/*
 * Each frame, turns this object slightly about Y, pulses box's scale, cycles stairs' colour and
 * swaps cross between two sprite names.
 */
using UnityEngine;

public class MeshAtlasExampleScript : MonoBehaviour {
    public MeshAtlas box;
    public MeshAtlas floor;
    public MeshAtlas stairs;
    public MeshAtlas man;
    public MeshAtlas cross;
    float a = 1.0f;
    float r = 1.0f;
    float g = 1.0f;
    float b = 1.0f;
    float s = 1.0f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        transform.Rotate(0, 0.1f, 0);

        // Scale swings between 0.8 and 1.2.
        a = 1.0f + 0.2f * Mathf.Sin(Time.time * 4);
        box.scale = new Vector3(a, a, a);

        // Each channel ranges 0 to 2, each at its own rate.
        r = 1.0f + Mathf.Sin(Time.time * 4);
        g = 1.0f + Mathf.Sin(Time.time * 5);
        b = 1.0f + Mathf.Sin(Time.time * 6);
        stairs.color = new Color(r, g, b);
        s = Mathf.Sin(Time.time * 4);
        // At 4 rad/s the wave repeats about every 1.57 seconds, so each sprite shows for half
        // that.
        if (s > 0)
        {
            cross.spriteName = "orange_texture";
        }
        else {
            cross.spriteName = "red_texture";
        }
	
	}
}
