/*
 * The component on the scene that starts the game: it creates the app through CreateApp and lends
 * it this MonoBehaviour for coroutines, calls its Init once every scene object is awake, and then
 * passes Unity's frame and lifecycle calls on to it.
 */
using UnityEngine;

public abstract class BaseAppLauncher : MonoBehaviour
{
	protected BaseApplication m_app;

	protected abstract BaseApplication CreateApp();

	private void Awake()
	{
		m_app = CreateApp();
		m_app.mCoroutineStarter = this;
	}

	private void Start()
	{
		m_app.Init();
	}

	private void Update()
	{
		m_app.Update();
	}

	private void FixedUpdate()
	{
		m_app.FixedUpdate();
	}

	private void OnGUI()
	{
		m_app.OnGUI();
	}

	private void OnApplicationPause(bool pause)
	{
		m_app.OnApplicationPause(pause);
	}

	private void OnApplicationQuit()
	{
		m_app.OnApplicationQuit();
	}
}
