// Stand-in for the Unity engine: SceneManager.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Loaded at the end of the current frame.
        public static void LoadScene(int sceneBuildIndex) => EngineHost.pendingScene = sceneBuildIndex;
    }
}
