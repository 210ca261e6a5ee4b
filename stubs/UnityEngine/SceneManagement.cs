// Stand-in for the Unity engine: scenes are builders registered by the host; loading one destroys,
// at the end of the frame, every object not kept by DontDestroyOnLoad and runs the builder again.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };

        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
    }
}
