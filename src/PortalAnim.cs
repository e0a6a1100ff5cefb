/*
 * Animates four NGUI sprites on a repeating two-second cycle, each half a second ahead of the one
 * before, so they grow, drift and fade in a staggered stream. When isStartPortal is false, the
 * cycle runs backwards and the vertical offsets are mirrored.
 */
using UnityEngine;

public class PortalAnim : MonoBehaviour
{
	public UISprite portal1;

	public UISprite portal2;

	public UISprite portal3;

	public UISprite portal4;

	public bool isStartPortal;

	private float m_startTime;

	private void Start()
	{
		m_startTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Maps a time of 0 to 2 seconds to scale 0.1 to 1 and y -35 to -60. Alpha rises over the first
	/// half second and falls over the last, so time 1.75 gives alpha 0.5.
	/// </summary>
	private void Calc(float time, out float scale, out float posY, out float alpha)
	{
		scale = Mathf.Lerp(0.1f, 1f, time / 2f);
		posY = Mathf.Lerp(-35f, -60f, time / 2f);
		if (time < 0.5f)
		{
			alpha = time / 0.5f;
		}
		else if (time > 1.5f)
		{
			alpha = (2f - time) / 0.5f;
		}
		else
		{
			alpha = 1f;
		}
	}

	private void Update()
	{
		float alpha = 1f;
		float scale = 1f;
		float posY = 1f;
		float cycleTime = Time.realtimeSinceStartup - m_startTime;
		if (cycleTime > 2f)
		{
			cycleTime -= 2f;
			m_startTime += 2f;
		}
		if (!isStartPortal)
		{
			cycleTime = 2f - cycleTime;
		}
		Calc(cycleTime, out scale, out posY, out alpha);
		if (!isStartPortal)
		{
			posY = 0f - posY;
		}
		portal1.transform.localScale = new Vector3(scale, scale);
		portal1.transform.localPosition = new Vector3(0f, posY);
		portal1.alpha = alpha;
		// Each following sprite adds half a second and wraps past 2, so 1.8 gives 0.3, 0.8 and 1.3
		// for the next three.
		cycleTime += 0.5f;
		if (cycleTime > 2f)
		{
			cycleTime -= 2f;
		}
		Calc(cycleTime, out scale, out posY, out alpha);
		if (!isStartPortal)
		{
			posY = 0f - posY;
		}
		portal2.transform.localScale = new Vector3(scale, scale);
		portal2.transform.localPosition = new Vector3(0f, posY);
		portal2.alpha = alpha;
		cycleTime += 0.5f;
		if (cycleTime > 2f)
		{
			cycleTime -= 2f;
		}
		Calc(cycleTime, out scale, out posY, out alpha);
		if (!isStartPortal)
		{
			posY = 0f - posY;
		}
		portal3.transform.localScale = new Vector3(scale, scale);
		portal3.transform.localPosition = new Vector3(0f, posY);
		portal3.alpha = alpha;
		cycleTime += 0.5f;
		if (cycleTime > 2f)
		{
			cycleTime -= 2f;
		}
		Calc(cycleTime, out scale, out posY, out alpha);
		if (!isStartPortal)
		{
			posY = 0f - posY;
		}
		portal4.transform.localScale = new Vector3(scale, scale);
		portal4.transform.localPosition = new Vector3(0f, posY);
		portal4.alpha = alpha;
	}
}
