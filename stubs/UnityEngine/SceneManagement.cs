// A plain stand-in for the Unity engine's scene manager. Scenes are engine data and are not
// written here: LoadScene records the name as the active scene and prints it.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        internal static string ActiveScene;

        public static void LoadScene(string sceneName)
        {
            ActiveScene = sceneName;
            System.Console.WriteLine("LoadScene: " + sceneName);
        }

        public static Scene GetActiveScene() { return new Scene { name = ActiveScene }; }
    }
}
