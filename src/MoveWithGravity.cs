/*
 * Eases the object's local position toward a target taken from the accelerometer, clamped to
 * ±Width horizontally and to -Down..Up vertically; at start it can widen its UISprite by that
 * range.
 */
using UnityEngine;

public class MoveWithGravity : MonoBehaviour {
    public bool bInvert;
    public float MoveSpeed = 100f;
    public float Width = 100f;
    public float Up = 100f;
    public float Down = 100f;
    public bool bScale = true;
    

	// Use this for initialization
	void Start () 
	{
        if (bScale)
        {
            UISprite spirte = GetComponent<UISprite>();
            if (spirte != null)
            {
                // Width is cast to int before doubling; height grows by Up + Down.
                spirte.width += (int)Width*2;
                spirte.height += (int)(Up + Down);
            }
        }
	}
	
	// Update is called once per frame
	void Update () 
	{
        Vector3 v = Input.acceleration;
        float speed_x = v.x * Width;
        float speed_y = v.y * Up;

        if (bInvert)
        {
            speed_x = -speed_x;
            speed_y = -speed_y;
        }

        // Example: v.x = 0.5 with Width 100 gives a target x of -50. By default the object moves
        // against the tilt, and the vertical target is scaled by Up in both directions.
        float x = Mathf.Lerp(transform.localPosition.x, -speed_x, Time.deltaTime * 10f);
        float y = Mathf.Lerp(transform.localPosition.y, -speed_y, Time.deltaTime * 10f);

        if (x > Width)
            x = Width;
        if (x < -Width)
            x = -Width;

        if (y > Up)
            y = Up;
        if (y < -Down)
            y = -Down;

        transform.localPosition = new Vector3(x, y, transform.localPosition.z);
	}
}
