// Stand-in for the Audio Toolkit's AudioController: plays nothing; keeps which music is on and what is paused.
using UnityEngine;

public class AudioController : SingletonMonoBehaviour<AudioController>
{
    public bool musicEnabled = true;

    string m_currentMusic;
    bool m_musicPaused;
    bool m_allPaused;

    public static string CurrentMusic { get { return Instance.m_currentMusic; } }
    public static bool IsMusicPaused { get { return Instance.m_musicPaused; } }
    public static bool IsAllPaused { get { return Instance.m_allPaused; } }

    public static void Play(string audioID)
    {
    }

    public static void PlayMusic(string audioID)
    {
        Instance.m_currentMusic = audioID;
        Instance.m_musicPaused = false;
    }

    public static void StopMusic(float fadeOut = 0f)
    {
        Instance.m_currentMusic = null;
        Instance.m_musicPaused = false;
    }

    public static void PauseMusic(float fadeOut = 0f) { Instance.m_musicPaused = true; }
    public static void UnpauseMusic(float fadeIn = 0f) { Instance.m_musicPaused = false; }
    public static void PauseAll(float fadeOut = 0f) { Instance.m_allPaused = true; }
    public static void UnpauseAll(float fadeIn = 0f) { Instance.m_allPaused = false; }
}
