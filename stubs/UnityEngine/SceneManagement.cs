// Stand-in for Unity's SceneManager: a scene is not written; loading one (at the end of the frame, as Unity
// does) destroys the objects not kept by DontDestroyOnLoad and runs the builder that Player.RegisterScene
// gave for that name, if any.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Lifecycle.RequestScene(sceneName); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return Lifecycle.RequestScene(sceneName); }
    }
}
