/*
 * Four seconds after Start, loads the scene named Start through a name-based Invoke.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Loading : MonoBehaviour {
    void Start () {
        Invoke("LoadScene", 4.0f);
    }

    void LoadScene()
    {
        SceneManager.LoadScene("Start");
    }
}
