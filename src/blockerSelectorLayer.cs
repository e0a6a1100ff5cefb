/*
 * Parallax layer that shifts against baseTrans's movement, scaled by factor and capped at range.
 */
using UnityEngine;

public class blockerSelectorLayer : MonoBehaviour
{
	public float factor;

	public Transform baseTrans;

	public float basePosX;

	public float SelfPosX;

	public float range;

	private void Start()
	{
	}

	private void Update()
	{
		Vector3 localPosition = baseTrans.localPosition;
		float x = localPosition.x;
		// Example: factor 0.5, range 100, and base moved 300 gives 150, capped to 100, so x =
		// SelfPosX - 100.
		float offset = (x - basePosX) * factor;
		if (offset > range)
		{
			offset = range;
		}
		if (offset < 0f - range)
		{
			offset = 0f - range;
		}
		base.transform.LocalPositionX(SelfPosX - offset);
	}
}
