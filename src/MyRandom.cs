/*
 * Keeps a separate sequence on top of Unity's global Random: each draw loads m_seed into
 * Random.seed, draws, then reads Random.seed back.
 */
using UnityEngine;

public class MyRandom
{
    int m_seed;

	public MyRandom ()
	{
        // Starts from whatever the global seed currently is.
        m_seed = Random.seed;
    }

    public MyRandom(int aSeed)
    {
        // This also resets the global generator.
        Random.seed = aSeed;
        m_seed = aSeed;
    }

    public int GetSeed()
    { return m_seed; }

    public void SetSeed(int seed)
    {
        m_seed = seed;
    }

    public float Next(float min, float max)
    { Random.seed = m_seed; float val = Random.Range(min, max); m_seed = Random.seed; return val; }

    /// <summary>
    /// Returns 0..9999, because the integer Range excludes its max.
    /// </summary>
    public int Next()
    { Random.seed = m_seed; int val = Random.Range(0, 10000); m_seed = Random.seed; return val; }

    public int Next(int aMin, int aMax)
    { Random.seed = m_seed; int val = Random.Range(aMin, aMax); m_seed = Random.seed; return val; }

	public int Range(int aMin,int aMax)
	{
		Random.seed = m_seed;
		int val = Random.Range (aMin,aMax);
		m_seed = Random.seed;
		return val;
	}
}
