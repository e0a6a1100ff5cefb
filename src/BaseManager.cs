/*
 * Keeps one registered instance per concrete subclass so that ReloadAll can reload them all
 * together.
 */
using System.Collections.Generic;

public abstract class BaseManager
{
	private static List<BaseManager> m_managers = new List<BaseManager>();

	public BaseManager()
	{
		// A later instance of an already registered type is left out, so only the first one is
		// reloaded.
		if (!m_managers.Exists((BaseManager p) => p.GetType() == GetType()))
		{
			m_managers.Add(this);
		}
	}

	public abstract void Reload();

	public static void ReloadAll()
	{
		for (int i = 0; i < m_managers.Count; i++)
		{
			m_managers[i].Reload();
		}
	}
}
