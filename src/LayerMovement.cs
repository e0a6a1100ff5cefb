/*
 * Scrolls this layer sideways by speed times UIPassOthers.SceneMoveSpeed per second. When it
 * passes EndX, it wraps back to StartX and keeps the overshoot.
 */
using UnityEngine;

public class LayerMovement : MonoBehaviour
{
	public float speed;

	public float StartX = 510f;

	public float EndX = -510f;

	private void Start()
	{
	}

	private void Update()
	{
		float x = base.transform.localPosition.x + speed * UIPassOthers.SceneMoveSpeed * Time.deltaTime;
		if (x < EndX)
		{
			// For example, with EndX at -510, a step to -515 overshoots by 5 and lands at 505.
			float overshoot = EndX - x;
			x = StartX - overshoot;
		}
		base.transform.localPosition = new Vector3(x, base.transform.localPosition.y, base.transform.localPosition.z);
	}
}
